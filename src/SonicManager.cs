using System.Collections;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Manager of each level scene (the Hub and the races): spawns the local player, hands it the
/// scene's managers, pauses it, starts the race and shows its results.
/// </summary>
public class SonicManager : MonoBehaviour
{
    public static SonicManager instance;

    [Header("Race")]
    public bool isRacing;

    [Header("Managers")]
    public CameraManager cameraManager;
    public UIManager uiManager;
    public CheckpointManager checkpointManager;

    [Header("Menus")]
    // Set by the scene: the map menu is inactive until the pause menu opens it.
    public MenuMapSelectionButtons mapSelectionButtons;

    [Header("Spawn")]
    public Vector3 spawnPosition;
    public Quaternion spawnRotation;

    [HideInInspector] public bool isPaused;

    private SonicController _localPlayer;
    private bool _hasStartedCountdown;
    // Seconds the screens take to fade before a race loads.
    private float _fadeDuration = 1f;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // The player is DontDestroyOnLoad, so one kept from the previous scene is used as it is.
        if (SonicController.LocalPlayerInstance == null)
        {
            PhotonNetwork.Instantiate("Characters/" + PlayerSettings.characterSelected, spawnPosition, spawnRotation);
        }

        _localPlayer = SonicController.LocalPlayerInstance.GetComponent<SonicController>();
        _localPlayer.SetManager(this);
        mapSelectionButtons.SetMasterClient(IsMasterClient());

        // In a race the player gets control from its countdown instead.
        if (!isRacing)
        {
            SetControls(true);
        }
    }

    private void Update()
    {
        if (!isRacing || _hasStartedCountdown || !PhotonNetwork.IsMasterClient || _localPlayer == null)
        {
            return;
        }

        // The master waits for every player to have its manager, so nobody misses the countdown.
        foreach (SonicController vPlayer in FindObjectsOfType<SonicController>())
        {
            if (!vPlayer.isReady)
            {
                return;
            }
        }

        _hasStartedCountdown = true;
        _localPlayer.StartAllCountdown();
    }

    public void SetPause(bool pIsPaused)
    {
        isPaused = pIsPaused;
    }

    public void SetControls(bool pHasControl)
    {
        _localPlayer.SetControl(pHasControl);
    }

    public bool IsMasterClient()
    {
        return PhotonNetwork.IsMasterClient;
    }

    public void LoadRace(string pRaceName)
    {
        StartCoroutine(LoadingRace(pRaceName));
    }

    private IEnumerator LoadingRace(string pRaceName)
    {
        _localPlayer.FadeOutForEveryone(_fadeDuration);

        // Waits for the fade so the scene change happens behind a black screen.
        yield return new WaitForSeconds(_fadeDuration);

        // The others follow the master's scene through AutomaticallySyncScene.
        if (PhotonNetwork.IsMasterClient)
        {
            // Each player is ready again only once its own race manager has it, so the countdown waits.
            foreach (SonicController vPlayer in FindObjectsOfType<SonicController>())
            {
                vPlayer.SetReady(false);
            }

            _localPlayer.LoadScene(pRaceName);
        }
    }

    public void LoadMenu()
    {
        // The player outlives scenes, so it must be destroyed by hand before leaving the game.
        if (SonicController.LocalPlayerInstance != null)
        {
            PhotonNetwork.Destroy(SonicController.LocalPlayerInstance);
        }

        PhotonNetwork.Disconnect();
        SceneManager.LoadScene("Launcher");
    }

    /// <summary>
    /// Swaps the local player for the prefab of PlayerSettings.characterSelected at the same place,
    /// keeping its checkpoint, rings and timer.
    /// </summary>
    public void ChangeCharacter()
    {
        GameObject vOldPlayer = SonicController.LocalPlayerInstance;
        Vector3 vPosition = vOldPlayer.transform.position;
        Quaternion vRotation = vOldPlayer.transform.rotation;
        Vector3 vCheckpointPosition = _localPlayer.GetCheckpointPosition();
        Quaternion vCheckpointRotation = _localPlayer.GetCheckpointRotation();
        int vRingCount = _localPlayer.GetRingCount();
        float vTimer = _localPlayer.GetTimer();

        PhotonNetwork.Destroy(vOldPlayer);
        // The new player's Awake makes it the LocalPlayerInstance.
        GameObject vNewPlayer = PhotonNetwork.Instantiate("Characters/" + PlayerSettings.characterSelected, vPosition, vRotation);

        _localPlayer = vNewPlayer.GetComponent<SonicController>();
        // No respawn, so it stays where the old one was.
        _localPlayer.SetManager(this, false);
        // After SetManager, which resets the timer and the spawn point.
        _localPlayer.RecoverLastCharacterData(vCheckpointPosition, vCheckpointRotation, vRingCount, vTimer);
    }

    public void AddPlayerInfos(string pName, float pTimer, bool pHasFinished, bool pIsMine)
    {
        uiManager.AddResult(pName, pTimer, pHasFinished);

        // Each player sees the results once its own race is over.
        if (pIsMine)
        {
            uiManager.ShowResults();
        }
    }
}
