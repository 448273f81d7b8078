/*
 * Exercises smaller UI pieces: the pause menu's character buttons, the tutorial slideshow,
 * tutorial screens in the hub, the map menu's host buttons with ControllerRefocus, the start
 * menu's sound events and raycast filter, and the chat channel selector with the app id checker.
 * Look gives an OnSelectButton the background and outline that its selection colors and shows.
 * Played lists the FMOD events played so far, in order, and the tests read the last entries or the
 * entry after a given event.
 */
using System.Collections.Generic;
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class WidgetTests : GameTest
{
    private static void Choose(Button pButton) => Choose(pButton, 0.55f);

    private static List<string> Played => RuntimeManager.played;

    private static T Look<T>(GameObject pObject) where T : OnSelectButton
    {
        T vButton = pObject.AddComponent<T>();
        vButton.backgroundImage = pObject.AddComponent<Image>();
        vButton.outline = Scenes.Make("Outline", pObject.transform);
        return vButton;
    }

    [Fact]
    public void CharacterButtonsLightUpTurnTheCameraAndSayTheirVoiceLine()
    {
        EnterHub();
        PauseMenu vPause = Find<PauseMenu>();
        MenuCharacterSelect vSelect = vPause.characterMenu.AddComponent<MenuCharacterSelect>();
        vSelect.characterSelect = Scenes.Make("Lineup", null, false);
        vSelect.cameraTransform = Scenes.Make("LineupCamera").transform;
        vSelect.cameraSpeed = 10f;
        // The pause menu's existing first character button becomes blue; red is added as a second
        // button that calls LoadCharacter(1).
        OnCharacterSelectButton vBlue = Look<OnCharacterSelectButton>(vPause.characterMenuInitButton.gameObject);
        vBlue.characterEvent = "";
        Button vRedButton = Scenes.MakeButton("Character1", vPause.characterMenu.transform, () => vPause.LoadCharacter(1));
        OnCharacterSelectButton vRed = Look<OnCharacterSelectButton>(vRedButton.gameObject);
        vRed.characterEvent = "event:/Voice/Red";
        vBlue.menuCharacterSelect = vRed.menuCharacterSelect = vSelect;

        PauseMenuTests.OpenPause();
        // Choosing the second pause button opens the character menu. This shows the lineup, gives
        // blue its selected color and plays the hover sound.
        Choose(vPause.pauseMenuInitButton02);
        Assert.True(vSelect.characterSelect.activeSelf);
        Assert.Equal(vBlue.selectedColor, vBlue.backgroundImage.color);
        Assert.Equal("event:/UX/menu hover", Played[Played.Count - 1]);
        Run(1f);
        // After 1 s at cameraSpeed 10, the camera sits at blue's spot (-3, 1.25, -2).
        Assert.Equal(new Vector3(-3f, 1.25f, -2f), vSelect.cameraTransform.localPosition);

        vRedButton.Select();
        // Moving the selection to red returns blue to its normal color; a second later the camera
        // is at red's x of -1.
        Assert.Equal(vBlue.normalColor, vBlue.backgroundImage.color);
        Run(1f);
        Assert.Equal(-1f, vSelect.cameraTransform.localPosition.x, 3);

        Submit();
        // Submitting red plays its voice line followed directly by the click sound, and 0.3 s
        // later the lineup is hidden.
        Assert.Equal("event:/UX/menu click", Played[Played.IndexOf("event:/Voice/Red") + 1]);
        Run(0.3f);
        Assert.False(vSelect.characterSelect.activeSelf);
    }

    [Fact]
    public void TheTutorialMenuWrapsBothWaysAndStartsAgainFromTheFirstImage()
    {
        EnterHub();
        PauseMenu vPause = Find<PauseMenu>();
        MenuTutorial vTutorial = vPause.tutorialMenu.AddComponent<MenuTutorial>();
        vTutorial.tutorialImage = Scenes.Add<RawImage>("Image", vTutorial.transform);
        // With three textures, Previous from the first wraps to the third, and two Nexts from
        // there go to the first and then the second.
        vTutorial.tutorialTextures = new[] { new Texture(), new Texture(), new Texture() };
        Button vPrevious = Scenes.MakeButton("Previous", vTutorial.transform, vTutorial.PreviousTutorial);
        Button vNext = Scenes.MakeButton("Next", vTutorial.transform, vTutorial.NextTutorial);
        Button vOpen = Scenes.MakeButton("Tutorial", vPause.pauseMenu.transform, vPause.GoToTutorialMenu);

        PauseMenuTests.OpenPause();
        Choose(vOpen);
        Assert.Same(vTutorial.tutorialTextures[0], vTutorial.tutorialImage.texture);
        Choose(vPrevious);
        Assert.Same(vTutorial.tutorialTextures[2], vTutorial.tutorialImage.texture);
        Choose(vNext);
        Choose(vNext);
        Assert.Same(vTutorial.tutorialTextures[1], vTutorial.tutorialImage.texture);

        // The init button leads back to the pause menu, and reopening the tutorial starts again
        // from texture 0.
        Choose(vPause.tutorialMenuInitButton);
        Assert.True(vPause.pauseMenu.activeSelf);
        Choose(vOpen);
        Assert.Same(vTutorial.tutorialTextures[0], vTutorial.tutorialImage.texture);
    }

    [Fact]
    public void TutorialScreensShowTheirTextureAndRestartScreensHideOnline()
    {
        EnterOnlineHub(true);
        TutorialTV vScreen = Scenes.Add<TutorialTV>("TV");
        // The screen's texture goes on the fourth of its four materials.
        vScreen.meshRenderer = Scenes.AddRenderer(vScreen.gameObject, 4);
        vScreen.tutorialTexture = new Texture();
        // A copy marked as a restart hides itself in this online hub, while the plain screen stays
        // active.
        TutorialTV vRestart = Object.Instantiate(vScreen);
        vRestart.isRestart = true;
        Engine.Step();
        Assert.True(vScreen.gameObject.activeSelf);
        Assert.Same(vScreen.tutorialTexture, vScreen.meshRenderer.materials[3].mainTexture);
        Assert.False(vRestart.gameObject.activeSelf);
    }

    [Fact]
    public void MapMenuHostButtonsFollowTheMasterAndLostFocusComesBack()
    {
        EnterOnlineHub(false);
        // In the online hub entered with false, the host buttons are hidden. In the offline Hub
        // after quitting, the player is the master client, so they show.
        Assert.False(Find<PauseMenu>().mapMenu.GetComponent<MenuMapSelectionButtons>().hubButtonsRoot.activeSelf);
        Find<PauseMenu>().Quit();
        RunUntil(() => Scene == "Launcher");

        EnterHub();
        PauseMenu vPause = Find<PauseMenu>();
        Scenes.Add<ControllerRefocus>("Refocus");
        PauseMenuTests.OpenPause();
        Choose(vPause.pauseMenuInitButton01);
        Assert.True(vPause.mapMenu.GetComponent<MenuMapSelectionButtons>().hubButtonsRoot.activeSelf);

        // A click on nothing drops the selection; the next frame gives it back.
        EventSystem.current.SetSelectedGameObject(null);
        // ControllerRefocus returns the selection to the map menu's first button within one frame.
        Engine.Step();
        Assert.Same(vPause.mapMenuInitButton.gameObject, Selected);
    }

    [Fact]
    public void StartMenuWhooshesPlayAndRaycastsPassThroughInactiveGraphics()
    {
        Load("Launcher");
        MenuScript vMenu = Find<MenuScript>();
        // The start menu animation's events.
        StartMenuSounds vSounds = vMenu.startMenu.AddComponent<StartMenuSounds>();
        vSounds.PlayFirstWoosh();
        vSounds.PlaySecondWoosh();
        // Both whoosh events must be the last two played, in order.
        Assert.Equal(new[] { "event:/UX/smallshoowhs_1", "event:/UX/smallshoowhs_2" }, Played.GetRange(Played.Count - 2, 2));
        IgnoreUiRaycastWhenInactive vFilter = vMenu.startMenuButtons[0].gameObject.AddComponent<IgnoreUiRaycastWhenInactive>();
        // The filter rejects raycasts while the start menu is inactive and accepts them once it is
        // active.
        Assert.False(vFilter.IsRaycastLocationValid(Vector2.zero, null));
        vMenu.startMenu.SetActive(true);
        Assert.True(vFilter.IsRaycastLocationValid(Vector2.zero, null));
    }

    [Fact]
    public void ChannelButtonsLabelThemselvesAndShowTheirChannelAndTheAppIdWarningClearsOnceSet()
    {
        ChatGui vChat = Scenes.Add<ChatGui>("Chat");
        vChat.CurrentChannelText = Scenes.Add<Text>("Current", vChat.transform);
        ChannelSelector vChannel = Scenes.Add<ChannelSelector>("Channel", vChat.transform);
        Text vLabel = Scenes.Add<Text>("Label", vChannel.transform);
        ChatAppIdCheckerUI vChecker = Scenes.Add<ChatAppIdCheckerUI>("AppIdChecker");
        vChecker.Description = Scenes.Add<Text>("Description", vChecker.transform);
        Engine.Step();

        vChannel.SetChannel("Region");
        // SetChannel labels the selector's child Text; a click then selects that channel in the
        // parent ChatGui, which shows its name.
        Assert.Equal("Region", vLabel.text);
        vChannel.OnPointerClick(new PointerEventData(null));
        Assert.Equal("Region", vChat.selectedChannelName);
        Assert.Equal("Region", vChat.CurrentChannelText.text);

        // The description holds a warning at first. Once AppIdChat is set, the next frame clears
        // it.
        Assert.Contains("WARNING", vChecker.Description.text);
        PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat = "chat-id";
        Engine.Step();
        Assert.Equal("", vChecker.Description.text);
    }
}
