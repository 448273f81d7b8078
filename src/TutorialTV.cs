/*
 * Puts the tutorial texture on material slot 3 of the screen, and hides screens flagged isRestart
 * unless Photon is in offline mode.
 */
using Photon.Pun;
using UnityEngine;

public class TutorialTV : MonoBehaviour
{
    public bool isRestart;
    public Renderer meshRenderer;
    public Texture tutorialTexture;

    private void Start()
    {
        meshRenderer.materials[3].mainTexture = tutorialTexture;

        if (isRestart && !PhotonNetwork.OfflineMode)
        {
            gameObject.SetActive(false);
        }
    }
}
