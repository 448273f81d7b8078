/*
 * Covers the Launcher's menus. The disclaimer, intro clip and title lead to an animated start
 * menu, whose buttons either start Time Attack offline or go online. Online, the choose, create
 * and join menus sit on top of Photon's connection and lobby. Each fact drives the menus with
 * Submit or Pause and checks which panel is active and which button holds the EventSystem's
 * selection. StartMenu and GoOnline are the shared routes to the start menu and, once connected,
 * to the choose menu.
 */
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>The start menu of a player who has seen the intro: submit at the disclaimer and at the title.</summary>
    private static MenuScript StartMenu()
    {
        // The key exists before loading, as it does after a first viewing. The other facts check
        // it only with HasKey.
        PlayerPrefs.SetInt("has_seen_video", 0);
        Load("Launcher");
        Engine.Step();
        Submit();
        Run(0.5f);
        Submit();
        MenuScript vMenu = Find<MenuScript>();
        // The first start button is selected only after the start menu's show animation, so the
        // wait allows up to a second.
        RunUntil(() => Selected == vMenu.startMenuButtons[0].gameObject, 1f);
        return vMenu;
    }

    /// <summary>Online on the start menu, up to the choose menu once connected.</summary>
    private static void GoOnline(MenuScript pMenu)
    {
        pMenu.startMenuButtons[1].Select();
        Submit();
        // Selection of the first choose button marks that the connection is up, which can take up
        // to 2 s.
        RunUntil(() => Selected == pMenu.chooseMenuButtons[0].gameObject, 2f);
    }

    [Fact]
    public void DisclaimerIntroAndTitleLeadToAStartMenuLockedDuringItsAnimation()
    {
        Load("Launcher");
        MenuScript vMenu = Find<MenuScript>();
        Engine.Step();
        Assert.True(vMenu.disclaimer.activeSelf);
        // The disclaimer stays for about 3 s before the intro takes over.
        Run(3.1f);
        Assert.False(vMenu.disclaimer.activeSelf);
        Assert.True(vMenu.introVideo.activeSelf);

        // The 4 s clip plays out, then the title shows with the music.
        Run(3.5f);
        // Half a second before the clip ends, the title is still hidden.
        Assert.False(vMenu.sonicTitle.activeSelf);
        RunUntil(() => vMenu.sonicTitle.activeSelf, 1f);
        Assert.False(vMenu.introVideo.activeSelf);
        Assert.True(PlayerPrefs.HasKey("has_seen_video"));
        Assert.True(vMenu.musicEmitter.IsPlaying());

        Run(0.5f);
        Submit();
        // Submit plays the button sound and starts the show animation at once. Until the animation
        // ends, no button is interactable or selected.
        Assert.Contains("event:/UX/press_button", RuntimeManager.played);
        Assert.True(vMenu.startMenu.GetComponent<Animator>().GetBool("show_buttons"));
        Assert.False(vMenu.startMenuButtons[0].interactable);
        Assert.Null(Selected);
        Run(0.6f);
        // After 0.6 s the last button is interactable and the first is selected.
        Assert.True(vMenu.startMenuButtons[3].interactable);
        Assert.Same(vMenu.startMenuButtons[0].gameObject, Selected);
    }

    [Fact]
    public void AnUnpreparedIntroIsSkippedAfterTwoSecondsAndAnIdleTitleReplaysItWhichPauseSkips()
    {
        Load("Launcher");
        MenuScript vMenu = Find<MenuScript>();
        // Setting clipLength to 0 before the first step makes the intro unprepared, so it is
        // dropped after 2 s: it is still on at 1.9 s and the title shows at 2.1 s.
        vMenu.videoPlayer.clipLength = 0f;
        Engine.Step();
        Submit();
        Run(1.9f);
        Assert.True(vMenu.introVideo.activeSelf);
        Run(0.2f);
        Assert.True(vMenu.sonicTitle.activeSelf);
        Assert.True(PlayerPrefs.HasKey("has_seen_video"));

        // 15 s with no input go back to the video, which now plays and stops the music.
        vMenu.videoPlayer.clipLength = 4f;
        // After 14.8 s without input the title remains, and at 15.1 s, past the 15 s mark, the
        // video replaces it.
        Run(14.8f);
        Assert.True(vMenu.sonicTitle.activeSelf);
        Run(0.3f);
        Assert.False(vMenu.sonicTitle.activeSelf);
        Assert.True(vMenu.introVideo.activeSelf);
        Assert.False(vMenu.musicEmitter.IsPlaying());

        PlayerInput vInput = vMenu.GetComponent<PlayerInput>();
        // Pause on the video skips back to the title. On the title, Pause acts like Submit: it
        // plays the same sound and leads to the start menu.
        vInput.Press("Pause");
        Engine.Step();
        Assert.False(vMenu.introVideo.activeSelf);
        Assert.True(vMenu.sonicTitle.activeSelf);

        Run(0.5f);
        vInput.Press("Pause");
        Engine.Step();
        Assert.Contains("event:/UX/press_button", RuntimeManager.played);
        RunUntil(() => Selected == vMenu.startMenuButtons[0].gameObject, 1f);
    }

    [Fact]
    public void TimeAttackFadesOutThenMakesALocalRoomAndLoadsTheHub()
    {
        MenuScript vMenu = StartMenu();
        // Submit on the first start button locks the buttons at once and starts the fade before
        // anything else happens.
        Submit();
        Assert.False(vMenu.startMenuButtons[0].interactable);
        Run(0.5f);
        // Partway through the fade the alpha is between 0.3 and 0.7, no room exists yet and the
        // scene is unchanged.
        Assert.InRange(vMenu.fadeIn.color.a, 0.3f, 0.7f);
        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal("Launcher", Scene);

        RunUntil(() => Scene == "Hub", 1f);
        // The fade ends fully black. The room is an offline one for up to 8 players, made before
        // the Hub loads.
        Assert.Equal(Color.black, vMenu.fadeIn.color);
        Assert.True(PhotonNetwork.OfflineMode);
        Assert.True(PhotonNetwork.InRoom);
        Assert.Equal(8, PhotonNetwork.CurrentRoom.MaxPlayers);
        // The local player spawns on the step after the Hub loads.
        Engine.Step();
        Assert.NotNull(SonicController.LocalPlayerInstance);
    }

    [Fact]
    public void OnlineConnectsThroughTheConnectingScreenThenCreateMakesARoomAndTheHubLoads()
    {
        MenuScript vMenu = StartMenu();
        vMenu.startMenuButtons[1].Select();
        Submit();
        RunUntil(() => vMenu.connectMenu.activeSelf, 1f);
        // The connecting screen comes first, showing "Connecting" with no dots yet.
        Assert.Equal("Connecting", vMenu.connectText.text);
        Assert.False(vMenu.chooseMenu.activeSelf);

        RunUntil(() => Selected == vMenu.chooseMenuButtons[0].gameObject, 2f);
        Assert.True(PhotonNetwork.IsConnected);
        Assert.True(PhotonNetwork.InLobby);

        // The first choose button opens the create menu. Submitting that menu's first button makes
        // the room, with this client as its master.
        Submit();
        RunUntil(() => Selected == vMenu.createMenuButtons[0].gameObject, 2f);
        Assert.False(vMenu.chooseMenu.activeSelf);
        Submit();
        RunUntil(() => Scene == "Hub", 2f);
        Assert.False(PhotonNetwork.OfflineMode);
        Assert.True(PhotonNetwork.IsMasterClient);
        Assert.Equal(8, PhotonNetwork.CurrentRoom.MaxPlayers);
    }

    [Fact]
    public void ConnectingAddsADotEveryThirdOfASecondAndBackDisconnectsSoOnlineConnectsAgain()
    {
        MenuScript vMenu = StartMenu();
        vMenu.startMenuButtons[1].Select();
        Submit();
        RunUntil(() => vMenu.connectMenu.activeSelf, 1f);
        // A slow server: the launcher misses the answer, which comes by hand later.
        vMenu.launcher.enabled = false;
        // The dots step every 1/3 s, cycling from none to three. At 0.45 s there is one dot, at
        // 1.05 s three, at 1.4 s (past 4/3) none again, and at 1.75 s (past 5/3) one.
        Run(0.45f);
        Assert.Equal("Connecting.", vMenu.connectText.text);
        Run(0.6f);
        Assert.Equal("Connecting...", vMenu.connectText.text);
        Run(0.35f);
        Assert.Equal("Connecting", vMenu.connectText.text);
        Run(0.35f);
        Assert.Equal("Connecting.", vMenu.connectText.text);
        Assert.False(vMenu.chooseMenu.activeSelf);
        vMenu.launcher.enabled = true;
        // Calling OnConnectedToMaster by hand delivers the late answer, after which the choose
        // menu opens.
        vMenu.launcher.OnConnectedToMaster();
        RunUntil(() => Selected == vMenu.chooseMenuButtons[0].gameObject, 2f);

        vMenu.chooseMenuButtons[2].Select();
        // The third choose button goes back. It disconnects and hides the connecting screen at
        // once, then returns to the start menu.
        Submit();
        Assert.False(PhotonNetwork.IsConnected);
        Assert.False(vMenu.connectMenu.activeSelf);
        RunUntil(() => Selected == vMenu.startMenuButtons[0].gameObject, 2f);
        Assert.False(vMenu.chooseMenu.activeSelf);

        // A second Online connects again, showing that going back left nothing that blocks a
        // reconnect.
        GoOnline(vMenu);
        Assert.True(vMenu.connectMenu.activeSelf);
        Assert.True(PhotonNetwork.IsConnected);
    }

    [Fact]
    public void ListedRoomsBecomeChainedButtonsAndClickingOneJoinsThatRoom()
    {
        PhotonNetwork.AddLobbyRoom("Alice", 3, 8);
        PhotonNetwork.AddLobbyRoom("Bob", 1, 4);
        MenuScript vMenu = StartMenu();
        GoOnline(vMenu);
        vMenu.chooseMenuButtons[1].Select();
        Submit();
        RunUntil(() => Selected == vMenu.joinMenuButtons[0].gameObject, 2f);

        JoinMenuButtonSelect vList = vMenu.joinMenu.GetComponent<JoinMenuButtonSelect>();
        Assert.Equal(2, vList.contentRectTransform.childCount);
        UIRoomButton vAlice = vList.contentRectTransform.GetChild(0).GetComponent<UIRoomButton>();
        UIRoomButton vBob = vList.contentRectTransform.GetChild(1).GetComponent<UIRoomButton>();
        // Each button shows the room name and "(players/max)".
        Assert.Equal("Alice (3/8)", vAlice.roomNameText.text + " " + vAlice.roomPlayerText.text);
        Assert.Equal("Bob (1/4)", vBob.roomNameText.text + " " + vBob.roomPlayerText.text);
        Button vFirst = vAlice.GetComponent<Button>();
        Button vSecond = vBob.GetComponent<Button>();
        // Navigation chains the buttons top to bottom with open ends, and the last button's right
        // leads to the back button.
        Assert.Null(vFirst.navigation.selectOnUp);
        Assert.Same(vSecond, vFirst.navigation.selectOnDown);
        Assert.Same(vFirst, vSecond.navigation.selectOnUp);
        Assert.Null(vSecond.navigation.selectOnDown);
        Assert.Same(vList.backButton, vSecond.navigation.selectOnRight);
        Assert.False(vList.emptyText.activeSelf);

        vSecond.Select();
        Submit();
        RunUntil(() => Scene == "Hub", 2f);
        Assert.Equal("Bob", PhotonNetwork.CurrentRoom.Name);
        // Joining Bob's one-player room brings it to 2 players, and the joiner is not the master.
        Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);
        Assert.False(PhotonNetwork.IsMasterClient);
    }

    [Fact]
    public void TheJoinListShowsTheEmptyTextWithNoRoomAndOnlyTheRoomsOfTheLastUpdate()
    {
        MenuScript vMenu = StartMenu();
        JoinMenuButtonSelect vList = vMenu.joinMenu.GetComponent<JoinMenuButtonSelect>();
        // Hidden, so that only the refresh of an empty list can show it.
        vList.emptyText.SetActive(false);
        GoOnline(vMenu);
        // The empty refresh on reaching the choose menu shows the text and leaves no buttons.
        Assert.True(vList.emptyText.activeSelf);
        Assert.Equal(0, vList.contentRectTransform.childCount);

        PhotonNetwork.AddLobbyRoom("Alice", 1, 8);
        Engine.Step();
        PhotonNetwork.AddLobbyRoom("Bob", 1, 8);
        Engine.Step();
        // After two updates there are two buttons: the first again has no up link, and Bob is
        // second. Each update rebuilds the list from the lobby's rooms, with nothing left from the
        // update before.
        Assert.Equal(2, vList.contentRectTransform.childCount);
        Assert.Null(vList.contentRectTransform.GetChild(0).GetComponent<Button>().navigation.selectOnUp);
        Assert.Equal("Bob", vList.contentRectTransform.GetChild(1).GetComponent<UIRoomButton>().roomNameText.text);
        Assert.False(vList.emptyText.activeSelf);
    }
}
