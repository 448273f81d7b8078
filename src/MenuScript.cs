/*
 * Drives the title screen as a chain of coroutines. A disclaimer shows for up to three seconds,
 * then an intro video plays the first time (tracked by a PlayerPrefs key), then a title screen
 * either replays the video after fifteen idle seconds or opens the start menu on submit or pause.
 * The start menu leads to offline play, settings, quit or online play, where the private
 * _isConnected flag, set by ExitConnectMenu, gates the choose, create and join menus. Each menu
 * opens the same way: the selection is cleared, the buttons are disabled for a half-second
 * animation, then they are re-enabled with the first one selected. Leaving a menu disables its
 * buttons first, so a second press cannot start a second transition.
 */
using FMOD.Studio;
using FMODUnity;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Video;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using Photon.Pun;
using UnityEngine.SceneManagement;

public class MenuScript : MonoBehaviour
{
    public SonicLauncher launcher;
    public EventSystem eventSystem;

    private PlayerInput _playerInput;
    /// <summary>
    /// Set by OnPause and cleared at the start of each wait in IntroVideo and StartScreenProcess,
    /// so only a pause pressed during that wait ends it.
    /// </summary>
    private bool _hasPressedStart;

    [Header("Music")]
    public StudioEventEmitter musicEmitter;

    [Header("Joystick disclaimer")]
    public GameObject disclaimer;

    [Header("Intro video")]
    public GameObject introVideo;
    public VideoPlayer videoPlayer;

    [Header("Start menu")]
    public GameObject startMenu;
    private Animator _startMenuAnimator;
    public GameObject sonicTitle;
    public GameObject revertTitle;
    public Button[] startMenuButtons;

    [Header("Setting menu")]
    public GameObject settingMenu;

    [Header("Connect menu")]
    public GameObject connectMenu;
    public TMP_Text connectText;
    /// <summary>
    /// True once ExitConnectMenu is called and false again after BackToStartMenu disconnects;
    /// RaceOnlineCoroutine, ConnectMenuProcess and WaitForConnection all branch or loop on it.
    /// </summary>
    private bool _isConnected = false;

    [Header("Choose menu")]
    public GameObject chooseMenu;
    private Animator _chooseMenuAnimator;
    public Button[] chooseMenuButtons;

    [Header("Create menu")]
    public GameObject createMenu;
    public Button[] createMenuButtons;

    [Header("Join menu")]
    public GameObject joinMenu;
    public Button[] joinMenuButtons;

    [Space]
    public Image fadeIn;

    private void Awake()
    {
        // Both objects must carry an Animator; the create, join and connect menus instead fetch
        // theirs at each use.
        _startMenuAnimator = startMenu.GetComponent<Animator>();
        _chooseMenuAnimator = chooseMenu.GetComponent<Animator>();
        _playerInput = GetComponent<PlayerInput>();

        // Static fields outlive scene loads, so they are cleared every time this menu wakes up.
        SonicController.LocalPlayerInstance = null;
        SonicManager.instance = null;
    }

    private void Start()
    {
        StartCoroutine(DisclaimersProcess());
    }

    private IEnumerator DisclaimersProcess()
    {
        disclaimer.SetActive(true);
        float vEllapsed = 0;
        // The disclaimer ends after 3 seconds or on the first frame submit triggers, whichever
        // comes first.
        float vDuration = 3;

        // The whoosh is stopped with a fade-out and released once the disclaimer closes.
        EventInstance vEventInstance = FMODUnity.RuntimeManager.CreateInstance("event:/UX/first_big_whoosh");
        vEventInstance.start();

        while (!eventSystem.GetComponent<InputSystemUIInputModule>().submit.action.triggered && vEllapsed < vDuration)
        {
            vEllapsed += Time.deltaTime;
            yield return null;
        }

        vEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        vEventInstance.release();
        disclaimer.SetActive(false);

        // Only the key's presence is checked, and IntroVideo writes it, so the video plays
        // automatically on the first launch only; the stored value itself is never read.
        if(!PlayerPrefs.HasKey("has_seen_video"))
        {
            StartCoroutine(IntroVideo());
        }
        else
        {
            StartCoroutine(StartScreenProcess());
        }
    }
    public void OnPause()
    {
        _hasPressedStart = true;
    }
    private IEnumerator IntroVideo()
    {
        // Waits one frame because, when coming from the disclaimer, submit's triggered flag is
        // still set in the frame that ended it; reading it now would skip the video at once.
        yield return null;

        introVideo.SetActive(true);

        float vEllapsed = 0;
        bool vShowVideo = true;
        // Gives the player up to 2 seconds to prepare; past that, the video is skipped rather than
        // waited on.
        while(!videoPlayer.isPrepared)
        {
            vEllapsed += Time.deltaTime;

            if(vEllapsed > 2)
            {
                vShowVideo = false;
                break;
            }

            yield return null;
        }
        if(vShowVideo)
        {
            // Cleared here so a pause pressed earlier does not skip the video.
            _hasPressedStart = false;
            // Ends when the clip stops playing or on submit or pause; the player itself is not
            // stopped here, only its object is deactivated below.
            while(videoPlayer.isPlaying)
            {
                if (eventSystem.GetComponent<InputSystemUIInputModule>().submit.action.triggered || _hasPressedStart)
                {
                    break;
                }


                yield return null;
            }
        }

        // Marks the video as seen even when it was skipped or never prepared.
        PlayerPrefs.SetInt("has_seen_video", 0);
        introVideo.SetActive(false);
        StartCoroutine(StartScreenProcess());
    }

    private IEnumerator StartScreenProcess()
    {
        musicEmitter.Play();
        
        startMenu.SetActive(true);
        sonicTitle.SetActive(true);
        revertTitle.SetActive(true);


        // Same one-frame wait as IntroVideo, so the press that skipped the video does not also
        // pass the title screen.
        yield return null;

        float vEllapsed = 0;
        // After 15 idle seconds the title hands back to IntroVideo, which returns here when it
        // ends, forming an attract loop.
        float vDuration = 15;
        bool vShowVideo = false;

        _hasPressedStart = false;
        while (!eventSystem.GetComponent<InputSystemUIInputModule>().submit.action.triggered && !_hasPressedStart)
        {
            if (vEllapsed >= vDuration)
            {
                vShowVideo = true;
                break;
            }

            vEllapsed += Time.deltaTime;
            yield return null;
        }

        if (vShowVideo)
        {
            // Only the titles are hidden; startMenu stays active under the video.
            sonicTitle.SetActive(false);
            revertTitle.SetActive(false);

            musicEmitter.Stop();

            StartCoroutine(IntroVideo());
        }
        else
        {
            RuntimeManager.PlayOneShot("event:/UX/press_button");
            StartCoroutine(StartMenuProcess());
        }

    }

    // Initialize start menu
    public void StartMenu()
    {
        StartCoroutine(StartMenuProcess());
    }

    /// <summary>
    /// Shared by StartMenu, StartScreenProcess and ComingBackToStartMenu; the 0.5 second wait
    /// covers the show_buttons animation so no button can be pressed mid-animation.
    /// </summary>
    private IEnumerator StartMenuProcess()
    {
        DeselectAllButtons();
        SetInteractable(startMenuButtons, false);

        _startMenuAnimator.SetTrigger("show_buttons");
        yield return new WaitForSeconds(0.5f);

        SetInteractable(startMenuButtons, true);
        // The array needs at least one button, or the index throws.
        SelectButton(startMenuButtons, 0);
    }

    // Online button
    public void RaceOnline()
    {
        // Buttons are disabled before the coroutine starts, so repeated presses cannot start the
        // transition twice.
        SetInteractable(startMenuButtons, false);
        StartCoroutine(RaceOnlineCoroutine());
    }
    private IEnumerator RaceOnlineCoroutine()
    {
        RuntimeManager.PlayOneShot("event:/UX/menu click");
        _startMenuAnimator.SetTrigger("end");
        yield return new WaitForSeconds(0.5f);
        // When not connected, only launcher.PlayOnline is called and the choose menu is not opened
        // here; GoToConnectMenu opens it, waiting on _isConnected. When already connected, the
        // menu opens directly.
        if (!_isConnected)
            launcher.PlayOnline();
        else
            StartCoroutine(ConnectMenuProcess());
    }

    // Offline button
    public void TimeAttack()
    {
        SetInteractable(startMenuButtons, false);
        StartCoroutine(TimeAttackCoroutine());
    }
    private IEnumerator TimeAttackCoroutine()
    {
        // No click sound plays on this path; the 1 second fade completes before offline play
        // starts.
        _startMenuAnimator.SetTrigger("end");
        yield return StartCoroutine(FadeOut());
        launcher.PlayOffline();
    }

    // Settings button
    public void Settings()
    {
        SetInteractable(startMenuButtons, false);
        StartCoroutine(SettingsCoroutine());
    }
    private IEnumerator SettingsCoroutine()
    {
        RuntimeManager.PlayOneShot("event:/UX/menu click");
        _startMenuAnimator.SetTrigger("end");
        yield return new WaitForSeconds(0.5f);
        // The start menu buttons stay disabled while settings are open; StartMenu reruns
        // StartMenuProcess, which re-enables them.
        settingMenu.SetActive(true);
    }

    // Quit button
    public void Quit()
    {
        SetInteractable(startMenuButtons, false);
        RuntimeManager.PlayOneShot("event:/UX/menu click");
        _startMenuAnimator.SetTrigger("end");
        // Quit is requested in the same frame, so the end animation may not be seen; in the editor
        // Application.Quit has no effect.
        Application.Quit();
    }

    // Initialize connect menu
    private IEnumerator ConnectMenuProcess()
    {
        // Blocks on WaitForConnection, which shows the connecting text, until _isConnected turns
        // true; there is no timeout.
        if (!_isConnected)
            yield return StartCoroutine(WaitForConnection());

        Debug.Log("GOTOCONNECTMENU");

        DeselectAllButtons();
        SetInteractable(chooseMenuButtons, false);

        chooseMenu.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        SetInteractable(chooseMenuButtons, true);
        SelectButton(chooseMenuButtons, 0);
    }

    // Create button
    public void GoToCreateRoom()
    {
        StartCoroutine(GoingToCreateRoom());
    }
    private IEnumerator GoingToCreateRoom()
    {
        // The choose menu is deactivated only after its 0.5 second end animation, then the create
        // menu opens.
        SetInteractable(chooseMenuButtons, false);

        _chooseMenuAnimator.SetTrigger("end");
        RuntimeManager.PlayOneShot("event:/UX/menu click");
        yield return new WaitForSeconds(0.5f);

        chooseMenu.SetActive(false);
        StartCoroutine(CreateMenuProcess());
    }

    // Join button
    public void GoToJoin()
    {
        StartCoroutine(GoingToJoin());
    }
    private IEnumerator GoingToJoin()
    {
        SetInteractable(chooseMenuButtons, false);

        _chooseMenuAnimator.SetTrigger("end");
        RuntimeManager.PlayOneShot("event:/UX/menu click");
        yield return new WaitForSeconds(0.5f);

        chooseMenu.SetActive(false);
        StartCoroutine(JoinMenuProcess());
    }

    // Back button
    public void BackToStartMenu()
    {
        StartCoroutine(ComingBackToStartMenu());
    }
    private IEnumerator ComingBackToStartMenu()
    {
        SetInteractable(chooseMenuButtons, false);

        _chooseMenuAnimator.SetTrigger("end");
        RuntimeManager.PlayOneShot("event:/UX/menu click");

        // Disconnects and clears the flag right away, before the wait, so the next RaceOnline goes
        // through launcher.PlayOnline again.
        launcher.Disconnect();
        connectMenu.SetActive(false);
        _isConnected = false;

        yield return new WaitForSeconds(0.5f);

        chooseMenu.SetActive(false);
        StartCoroutine(StartMenuProcess());
    }

    // Initialize action once connected
    public void GoToConnectMenu()
    {
        StartCoroutine(ConnectMenuProcess());
    }

    // called by photon once connected
    public void ExitConnectMenu()
    {
        // Sets the flag that WaitForConnection polls each frame, so its connecting loop ends on
        // the next frame.
        _isConnected = true;
    }

    // Initialize create menu
    private IEnumerator CreateMenuProcess()
    {
        DeselectAllButtons();
        SetInteractable(createMenuButtons, false);

        createMenu.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        SetInteractable(createMenuButtons, true);
        SelectButton(createMenuButtons, 0);
    }

    // Create buttons
    public void CreateRoom()
    {
        SetInteractable(createMenuButtons, false);
        StartCoroutine(CreatingRoom());
    }
    private IEnumerator CreatingRoom()
    {
        // The create menu buttons stay disabled after this; control passes to launcher.CreateRoom
        // once the screen is fully black.
        createMenu.GetComponent<Animator>().SetTrigger("end");
        RuntimeManager.PlayOneShot("event:/UX/menu click");
        yield return StartCoroutine(FadeOut());

        launcher.CreateRoom();     
    }

    // Back button
    public void BackToChooseMenu()
    {
        SetInteractable(createMenuButtons, false);
        StartCoroutine(GoingBackToChooseMenu());
    }
    private IEnumerator GoingBackToChooseMenu()
    {
        createMenu.GetComponent<Animator>().SetTrigger("end");
        RuntimeManager.PlayOneShot("event:/UX/menu click");
        yield return new WaitForSeconds(0.5f);

        // StartCoroutine runs ConnectMenuProcess up to its first yield immediately, so the choose
        // menu is active before the create menu is hidden; when _isConnected is true the
        // connection wait is skipped.
        StartCoroutine(ConnectMenuProcess());
        createMenu.SetActive(false);
    }

    // Initialize join menu
    private IEnumerator JoinMenuProcess()
    {
        DeselectAllButtons();
        SetInteractable(joinMenuButtons, false);

        joinMenu.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        SetInteractable(joinMenuButtons, true);
        SelectButton(joinMenuButtons, 0);
    }

    // Actions made by the join buttons in the network menu
    public void JoinRoom(RoomInfo pRoomInfo)
    {
        StartCoroutine(JoiningRoom(pRoomInfo));
    }
    private IEnumerator JoiningRoom(RoomInfo pRoomInfo)
    {
        joinMenu.GetComponent<Animator>().SetTrigger("end");
        RuntimeManager.PlayOneShot("event:/UX/menu click");
        yield return StartCoroutine(FadeOut());

        // pRoomInfo is handed unchanged to launcher.JoinRoom after the 1 second fade.
        launcher.JoinRoom(pRoomInfo);
    }

    // Back button
    public void JoinToChooseMenu()
    {
        SetInteractable(joinMenuButtons, false);
        StartCoroutine(GoingFromJoinToChooseMenu());
    }
    private IEnumerator GoingFromJoinToChooseMenu()
    {
        joinMenu.GetComponent<Animator>().SetTrigger("end");
        RuntimeManager.PlayOneShot("event:/UX/menu click");
        yield return new WaitForSeconds(0.5f);
      
        // Same order as GoingBackToChooseMenu: the choose menu is shown before the join menu is
        // hidden.
        StartCoroutine(ConnectMenuProcess());
        joinMenu.SetActive(false);
    }

    // Methods to facilitate button used
    private void SetInteractable(Button[] pButtons, bool pInteractable)
    {
        // An empty array leaves nothing to change.
        foreach(Button vButton in pButtons)
        {
            vButton.interactable = pInteractable;
        }
    }
    private void SelectButton(Button[] pButtons, int pButtonIndex)
    {
        pButtons[pButtonIndex].Select();
    }
    private void DeselectAllButtons()
    {
        // Clearing the selection makes the EventSystem send a deselect to the old button, so its
        // highlight resets before the next menu selects its first button.
        eventSystem.SetSelectedGameObject(null);
    }

    // Wait for the connection to succeed
    private IEnumerator WaitForConnection()
    {
        float vEllasped = 0;
        int vCount = 0;

        connectMenu.SetActive(true);

        connectText.text = "Connecting";

        // Every 0.3 seconds a dot is added, up to three, then the text resets: Connecting,
        // Connecting., Connecting.., Connecting..., then Connecting again, a 1.2 second cycle.
        while (!_isConnected)
        {
            vEllasped += Time.deltaTime;

            if (vEllasped > 0.3f)
            {
                if(vCount < 3)
                {
                    connectText.text += ".";
                    vCount++;
                }
                else
                {
                    connectText.text = "Connecting";
                    vCount = 0;
                }

                vEllasped = 0;
            }
            yield return null;
        }

        // Only the end trigger is set here; the connect menu object stays active until
        // BackToStartMenu deactivates it.
        connectMenu.GetComponent<Animator>().SetTrigger("end");
    }

    // Perform fade out
    private IEnumerator FadeOut()
    {
        float vEllapsed = 0;
        float vDuration = 1;

        // Alpha rises from 0 to 1 over 1 second, e.g. 0.5 after half a second; Color.Lerp clamps
        // the ratio, so an overshooting last frame still yields 1.
        while(vEllapsed < vDuration)
        {
            vEllapsed += Time.deltaTime;
            fadeIn.color = Color.Lerp(new Color(0, 0, 0, 0), new Color(0, 0, 0, 1), vEllapsed / vDuration);

            yield return null;
        }

        // Pins the overlay to opaque black once the loop ends.
        fadeIn.color = Color.black;
    }
}
