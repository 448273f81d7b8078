/*
 * Plays two one-shot sound events with no position through FMOD's runtime manager, one event per
 * method.
 */
using UnityEngine;

public class StartMenuSounds : MonoBehaviour
{
    public void PlayFirstWoosh()
    {
        FMODUnity.RuntimeManager.PlayOneShot("event:/UX/smallshoowhs_1");
    }

    public void PlaySecondWoosh()
    {
        FMODUnity.RuntimeManager.PlayOneShot("event:/UX/smallshoowhs_2");

    }
}
