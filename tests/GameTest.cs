using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty stand-in engine with example/'s scenes installed, and drives the
/// game as a player would: load a scene, run frames, press inputs.
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        Engine.Reset();
        Debug.toConsole = false;
        SonicController.LocalPlayerInstance = null;
        SonicManager.instance = null;
        PlayerSettings.characterSelected = default;
        Scenes.Install();
    }

    protected static void Load(string pScene)
    {
        SceneManager.LoadScene(pScene);
        Engine.Step();
    }

    protected static void Run(float pSeconds) => Engine.Run(pSeconds);

    protected static void RunUntil(System.Func<bool> pCondition, float pSeconds = 10f) => Assert.True(Engine.RunUntil(pCondition, pSeconds));

    protected static string Scene => SceneManager.GetActiveScene().name;

    protected static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    /// <summary>A submit press on the scene's UI input module, seen during the next frame.</summary>
    protected static void Submit()
    {
        EventSystem.current.GetComponent<InputSystemUIInputModule>().submit.action.Press();
        Engine.Step();
    }

    /// <summary>The Hub through the start menu's offline path, with the local player spawned.</summary>
    protected static SonicController EnterHub()
    {
        Load("Launcher");
        Find<SonicLauncher>().PlayOffline();
        RunUntil(() => Scene == "Hub" && SonicController.LocalPlayerInstance != null);
        Engine.Step();
        return Player;
    }

    /// <summary>A race loaded from the Hub as the pause menu's map buttons do.</summary>
    protected static SonicController EnterRace(string pRace = "GreenHill")
    {
        EnterHub();
        SonicManager.instance.LoadRace(pRace);
        RunUntil(() => Scene == pRace && SonicManager.instance != null);
        Engine.Step();
        return Player;
    }

    protected static void Hold(string pAction, float pValue) => Player.GetComponent<PlayerInput>().actions[pAction].SetValue(pValue);

    protected static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    /// <summary>Focus moved to pButton, a submit, then pWait seconds.</summary>
    protected static void Choose(Button pButton, float pWait = 0f)
    {
        pButton.Select();
        Submit();
        Run(pWait);
    }

    /// <summary>The Hub online, in a new room or in another client's.</summary>
    protected static void EnterOnlineHub(bool pCreate = true)
    {
        Load("Launcher");
        SonicLauncher vLauncher = Find<SonicLauncher>();
        PhotonNetwork.AddLobbyRoom("Room", 1, 4);
        vLauncher.PlayOnline();
        Engine.Step();
        if (pCreate) vLauncher.CreateRoom();
        else vLauncher.JoinRoom(new Photon.Realtime.RoomInfo("Room", 4));
        RunUntil(() => Scene == "Hub" && SonicController.LocalPlayerInstance != null);
        Engine.Step();
    }

    protected static SonicController Player => SonicController.LocalPlayerInstance.GetComponent<SonicController>();
}
