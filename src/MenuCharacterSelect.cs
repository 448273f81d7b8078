/*
 * Shows the character-select object while this component is enabled, and glides the camera at a
 * fixed speed toward a spot in front of the chosen character.
 */
using UnityEngine;

public class MenuCharacterSelect : MonoBehaviour
{
    public GameObject characterSelect;
    [Space]
    public Transform cameraTransform;
    public float cameraSpeed = 1;

    /// <summary>
    /// Starting target before any character is picked.
    /// </summary>
    Vector3 _wantedCameraPos = new Vector3(-3, 1, -1.8f);

    private void OnEnable()
    {
        if (characterSelect != null) characterSelect.SetActive(true);
    }

    private void OnDisable()
    {
        if (characterSelect != null) characterSelect.SetActive(false);
    }

    public void SetCameraPosition(int pCharacterIndex)
    {
        // Index 0 to 3 puts the camera at x -3, -1, 1 or 3; any other index leaves the target
        // unchanged.
        switch (pCharacterIndex)
        {
            case 0:
                _wantedCameraPos = new Vector3(-3, 1.25f, -2f);
                break;
            case 1:
                _wantedCameraPos = new Vector3(-1, 1.25f, -2f);
                break;
            case 2:
                _wantedCameraPos = new Vector3(1, 1.25f, -2f);
                break;
            case 3:
                _wantedCameraPos = new Vector3(3, 1.25f, -2f);
                break;
        }
    }

    void Update()
    {
        if (cameraTransform != null)
        {
            // MoveTowards moves at most cameraSpeed units per second, so at speed 1 a 2-unit move
            // takes two seconds.
            cameraTransform.localPosition = Vector3.MoveTowards(cameraTransform.localPosition, _wantedCameraPos, cameraSpeed * Time.deltaTime);
        }
    }
}
