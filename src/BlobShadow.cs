/*
 * Projects a shadow object onto whatever surface lies below this object after each frame's
 * movement, tilting it to the ground's slope, and hides it when no surface in the chosen layers is
 * within range.
 */
using UnityEngine;

public class BlobShadow : MonoBehaviour
{
    public GameObject shadow;

    [Space]
    public LayerMask shadowLayers;

    public float shadowDistanceMax = 20;

    void LateUpdate()
    {
        RaycastHit hit;

        bool raycast = Physics.Raycast(transform.position, -transform.up, out hit, shadowDistanceMax, shadowLayers);

        if (raycast)
        {
            if (shadow.activeSelf == false) shadow.SetActive(true);

            // Lifted a thousandth of a unit so the shadow doesn't sit at exactly the ground's
            // depth.
            shadow.transform.position = hit.point + Vector3.up * 0.001f;
            shadow.transform.rotation = Quaternion.FromToRotation(transform.up, hit.normal) * transform.rotation; // aligned to ground angle
        }
        else
        {
            if (shadow.activeSelf == true) shadow.SetActive(false);
        }
    }
}
