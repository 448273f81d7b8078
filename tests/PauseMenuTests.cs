/*
 * Covers the pause menu in the offline Hub, an offline race and online play: which of the map,
 * character and resume buttons show, which is selected first, and what each one does. OpenPause
 * presses Pause on the PauseMenu's own PlayerInput and waits 0.3 s for it to open. Choose then
 * selects a button and submits it.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class PauseMenuTests : GameTest
{
    internal static PauseMenu OpenPause()
    {
        PauseMenu vPause = Find<PauseMenu>();
        vPause.GetComponent<PlayerInput>().Press("Pause");
        Run(0.3f);
        return vPause;
    }

    [Fact]
    public void PauseOpensAndTheHubMasterLoadsARaceFromTheMapMenu()
    {
        EnterHub();
        // The Hub's master sees the map-select hint until the menu opens.
        Assert.True(Find<PauseMenu>().mapSelectHint.activeSelf);
        PauseMenu vPause = OpenPause();
        Assert.True(SonicManager.instance.isPaused);
        Assert.True(vPause.pauseMenu.activeSelf);
        Assert.False(vPause.mapSelectHint.activeSelf);
        // The background darkens to alpha 0.8, checked to three decimals.
        Assert.Equal(0.8f, vPause.background.color.a, 3);
        Assert.Same(vPause.pauseMenuInitButton01.gameObject, Selected);

        Submit();
        // Button 01 opens the map menu after about half a second. Focus moves to the map menu's
        // first button, which loads GreenHill.
        Run(0.55f);
        Assert.False(vPause.pauseMenu.activeSelf);
        Assert.True(vPause.mapMenu.activeSelf);
        Assert.Same(vPause.mapMenuInitButton.gameObject, Selected);

        Submit();
        RunUntil(() => Scene == "GreenHill", 3f);
    }

    [Fact]
    public void InAnOfflineRaceEveryButtonShowsAndACharacterChangeSwapsThePlayerAndCloses()
    {
        SonicController vOld = EnterRace();
        PauseMenu vPause = Find<PauseMenu>();
        Assert.False(vPause.mapSelectHint.activeSelf);
        // No button for Red exists, so one is made that calls LoadCharacter(1). The assertion
        // below shows that 1 selects Red.
        Button vRed = Scenes.MakeButton("Character1", vPause.characterMenu.transform, () => vPause.LoadCharacter(1));

        OpenPause();
        Assert.True(vPause.pauseMenuInitButton01.gameObject.activeSelf);
        Assert.True(vPause.pauseMenuInitButton02.gameObject.activeSelf);
        // In a race, focus starts on button 03 rather than on the map button that the Hub selects.
        Assert.Same(vPause.pauseMenuInitButton03.gameObject, Selected);

        Choose(vPause.pauseMenuInitButton02, 0.55f);
        Assert.True(vPause.characterMenu.activeSelf);
        Assert.Same(vPause.characterMenuInitButton.gameObject, Selected);

        // Picking a character swaps the local player, closes every layer of the menu and unpauses
        // the game.
        Choose(vRed, 0.3f);
        Assert.Equal(PlayerSettings.CharacterSelected.Red, PlayerSettings.characterSelected);
        Assert.NotSame(vOld.gameObject, SonicController.LocalPlayerInstance);
        Assert.False(vPause.characterMenu.activeSelf);
        Assert.False(vPause.pauseMenu.activeSelf);
        Assert.False(vPause.background.gameObject.activeSelf);
        Assert.False(SonicManager.instance.isPaused);
    }

    [Fact]
    public void ResumeClosesThePauseMenuAndQuitGoesBackToTheStartMenu()
    {
        EnterHub();
        PauseMenu vPause = OpenPause();
        Choose(vPause.pauseMenuInitButton03, 0.3f);
        Assert.False(vPause.pauseMenu.activeSelf);
        Assert.False(vPause.background.gameObject.activeSelf);
        // Resuming with button 03 closes the menu and brings the hint back.
        Assert.True(vPause.mapSelectHint.activeSelf);
        Assert.False(SonicManager.instance.isPaused);

        OpenPause();
        // Quit is reached through a button, so the menu's own submit path is used.
        Choose(Scenes.MakeButton("Quit", vPause.pauseMenu.transform, vPause.Quit));
        RunUntil(() => Scene == "Launcher", 1f);
        Assert.False(PhotonNetwork.IsConnected);
        Assert.True(SonicController.LocalPlayerInstance == null);
    }

    [Fact]
    public void OnlineOnlyTheHubMasterGetsTheMapButtonAndHint()
    {
        EnterOnlineHub(false);
        PauseMenu vPause = Find<PauseMenu>();
        // This client joined another client's room, so it is not master: there is no hint and no
        // map button, focus starts on 02, and resuming does not bring the hint back.
        Assert.False(vPause.mapSelectHint.activeSelf);
        OpenPause();
        Assert.False(vPause.pauseMenuInitButton01.gameObject.activeSelf);
        Assert.Same(vPause.pauseMenuInitButton02.gameObject, Selected);
        Choose(vPause.pauseMenuInitButton03, 0.3f);
        Assert.False(vPause.mapSelectHint.activeSelf);
    }

    [Fact]
    public void AnOnlineRaceHidesTheMapAndCharacterButtons()
    {
        EnterOnlineHub(true);
        SonicManager.instance.LoadRace("GreenHill");
        RunUntil(() => Scene == "GreenHill" && SonicManager.instance != null);
        Engine.Step();

        PauseMenu vPause = OpenPause();
        // An online race hides both the map and character buttons, leaving resume (03) selected.
        Assert.False(vPause.pauseMenuInitButton01.gameObject.activeSelf);
        Assert.False(vPause.pauseMenuInitButton02.gameObject.activeSelf);
        Assert.Same(vPause.pauseMenuInitButton03.gameObject, Selected);
    }
}
