/*
 * Flies the camera with the axis input, plus A and E for up and down, at a fixed speed along its
 * own local axes.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public float speed = 5f;

    void Start()
    {
    }

    void Update()
    {
        float zaxis = 0f;
        if (Input.GetKey(KeyCode.A)) zaxis = 1;
        else if (Input.GetKey(KeyCode.E)) zaxis = -1;

        var verticalArrowsMovement = new Vector3(Input.GetAxis("Horizontal"), zaxis, Input.GetAxis("Vertical"));
        // Normalizing makes diagonal input no faster than straight input.
        verticalArrowsMovement.Normalize();

        transform.Translate(verticalArrowsMovement * Time.deltaTime * speed);
    }
}
