/*
 * Runs the startup sequence: it loads the FMOD master banks, plays a splash video, then fades a
 * loading screen in and out before loading the Launcher scene. The video is skipped if it isn't
 * prepared within two seconds. The UI submit action can cut short both the video and the bank
 * wait. Saved music and sound volumes are applied to their buses just before the fade-out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using FMOD.Studio;
using FMODUnity;

public class Loading : MonoBehaviour
{
    public GameObject splashVideo;
    public VideoPlayer videoPlayer;
    public CanvasGroup canvasGroup;
    /// <summary>
    /// Default volumes, used and saved when no stored value exists.
    /// </summary>
    private float _musicVolume = 0.75f;
    private float _soundVolume = 0.75f;
    private Bus _musicBus;
    private Bus _soundBus;

    void Awake()
    {
        RuntimeManager.LoadBank("Master", true);
        RuntimeManager.LoadBank("Master.strings", true);

        StartCoroutine(SplashVideo());
    }

    IEnumerator SplashVideo()
    {
        splashVideo.SetActive(true);

        float vEllapsed = 0;
        bool vShowVideo = true;

        // Gives the video up to 2 seconds to prepare; past that, it is not shown at all.
        while (videoPlayer.isPrepared == false)
        {
            vEllapsed += Time.deltaTime;

            if (vEllapsed > 2.0f)
            {
                vShowVideo = false;
                break;
            }

            yield return null;
        }

        if (vShowVideo == true)
        {
            while (videoPlayer.isPlaying == true)
            {
                if (EventSystem.current.GetComponent<InputSystemUIInputModule>().submit.action.triggered == true)
                {
                    break;
                }

                yield return null;
            }
        }

        splashVideo.SetActive(false);

        StartCoroutine(LoadingBanks());
    }

    IEnumerator LoadingBanks()
    {
        yield return null;

        canvasGroup.gameObject.SetActive(true);

        float vEllasped = 0;
        float vDuration = 0.5f;

        while (vEllasped < vDuration)
        {
            vEllasped += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(0, 1, vEllasped / vDuration);

            yield return null;
        }

        canvasGroup.alpha = 1;

        vEllasped = 0;
        vDuration = 5;

        // Waits until the banks are loaded and at least five seconds have passed. If the banks
        // load in 1 s, the screen still stays for 5 s. Submit leaves early, even while banks are
        // still loading.
        while (RuntimeManager.HasBanksLoaded == false || vEllasped < vDuration)
        {
            vEllasped += Time.deltaTime;

            if (EventSystem.current.GetComponent<InputSystemUIInputModule>().submit.action.triggered == true)
            {
                break;
            }

            yield return null;
        }

        SetVolume();

        vEllasped = 0;
        vDuration = 0.5f;

        while (vEllasped < vDuration)
        {
            vEllasped += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(1, 0, vEllasped / vDuration);

            yield return null;
        }

        canvasGroup.alpha = 0;

        SceneManager.LoadScene("Launcher");
    }

    private void SetVolume()
    {
        _musicBus = RuntimeManager.GetBus("Bus:/Music_Group");
        _soundBus = RuntimeManager.GetBus("Bus:/FX_group");

        // Stored values win; otherwise the 0.75 defaults are written to PlayerPrefs so later reads
        // find them.
        if (PlayerPrefs.HasKey("music_volume"))
        {
            _musicVolume = PlayerPrefs.GetFloat("music_volume");
        }
        else
        {
            PlayerPrefs.SetFloat("music_volume", _musicVolume);
        }

        if (PlayerPrefs.HasKey("sound_volume"))
        {
            _soundVolume = PlayerPrefs.GetFloat("sound_volume");
        }
        else
        {
            PlayerPrefs.SetFloat("sound_volume", _soundVolume);
        }

        _musicBus.setVolume(_musicVolume);
        _soundBus.setVolume(_soundVolume);
    }
}
