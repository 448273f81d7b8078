/*
 * Covers the Loading scene's start-up, from the FMOD banks and the splash clip through to the
 * Launcher, including sound volumes read from PlayerPrefs and set on the FMOD buses.
 */
using FMODUnity;
using UnityEngine;
using Xunit;

public class LoadingTests : GameTest
{
    [Fact]
    public void BanksLoadTheSplashPlaysThenTheLauncherLoadsWithSavedVolumes()
    {
        Load("Loading");
        Loading vLoading = Find<Loading>();
        Assert.True(RuntimeManager.HasBanksLoaded);
        Assert.True(vLoading.splashVideo.activeSelf);

        // The 3 s clip plays out, the canvas fades in, and the screen holds at least 5 s.
        Run(3.2f);
        Assert.False(vLoading.splashVideo.activeSelf);
        Run(1f);
        Assert.Equal(1f, vLoading.canvasGroup.alpha);
        Run(3f);
        Assert.Equal("Loading", Scene);

        // At 3.2 + 1 + 3 = 7.2 s the scene is still Loading, and the Launcher must follow within 3
        // more seconds.
        RunUntil(() => Scene == "Launcher", 3f);
        // With no saved value, 0.75 is written to PlayerPrefs and set on both buses.
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("music_volume"));
        Assert.Equal(0.75f, RuntimeManager.GetVolume("Bus:/Music_Group"));
        Assert.Equal(0.75f, RuntimeManager.GetVolume("Bus:/FX_group"));
    }

    [Fact]
    public void WithNoClipTheSplashIsSkippedAfterTwoSecondsAndSubmitSkipsTheWait()
    {
        PlayerPrefs.SetFloat("sound_volume", 0.2f);
        // The handler runs as the scene loads, before any frame, so Loading starts with no clip.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (pScene, pMode) =>
        {
            if (pScene.name == "Loading") Find<Loading>().videoPlayer.clipLength = 0f;
        };
        Load("Loading");
        Run(1.9f);
        Assert.True(Find<Loading>().splashVideo.activeSelf);
        Run(0.2f);
        Assert.False(Find<Loading>().splashVideo.activeSelf);

        Run(1f);
        // A Submit after the splash cuts the rest of the wait.
        Submit();
        RunUntil(() => Scene == "Launcher", 1f);
        Assert.Equal(0.2f, RuntimeManager.GetVolume("Bus:/FX_group"));
    }
}
