/*
 * Race-flow checks built on GameTest's helpers. Each fact reaches the Hub or a race through the
 * menus' own calls, steers the local player with held axes and pressed actions, then reads the
 * HUD, PlayerPrefs, PhotonNetwork and transforms. The timings rely on the race countdown, which
 * shows "3", "2", "1" and "GO!" a second apart and only then gives the player control.
 * AddCheckpoint builds a trigger under the race's checkpoint manager, so the respawn cases have a
 * point to return to.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class LevelTests : GameTest
{
    [Fact]
    public void LoadRaceFadesOutThenTheKeptPlayerGetsControlAfterTheCountdown()
    {
        SonicController vPlayer = EnterHub();
        UIManager vHubUI = Find<UIManager>();
        SonicManager.instance.LoadRace("GreenHill");
        // Half a second into the load, the Hub's fade is partway in, so its alpha is checked
        // around 0.5 rather than at either end.
        Run(0.5f);
        Assert.True(vHubUI.fade.gameObject.activeSelf);
        Assert.InRange(vHubUI.fade.color.a, 0.4f, 0.6f);

        RunUntil(() => Scene == "GreenHill");
        Engine.Step();
        // Assert.Same shows that the Hub's player object is carried into the race rather than
        // spawned again.
        Assert.Same(vPlayer, Player);
        Hold("Vertical", 1f);
        // At 2.9 s the countdown has not ended, so the held stick has not moved the player yet.
        // One more second passes GO!, and the player starts moving.
        Run(2.9f);
        Assert.Equal(0f, vPlayer.transform.position.z, 2);
        Assert.False(vPlayer.hasStarted);

        Run(1f);
        Assert.True(vPlayer.hasStarted);
        Assert.True(vPlayer.transform.position.z > 1f);
        // A timer text other than zero confirms that the clock runs once control is given.
        Assert.NotEqual("00:00.00", Find<UIManager>().timerText.text);
    }

    [Fact]
    public void ChangingCharacterFromThePauseMenuKeepsCheckpointRingsAndTimer()
    {
        // Starting as Red means the later character pick changes to a different prefab, seen as
        // "Blue(Clone)".
        PlayerSettings.characterSelected = PlayerSettings.CharacterSelected.Red;
        SonicController vOld = EnterRace();
        AddCheckpoint(3f);
        Run(3.5f);
        Hold("Vertical", 1f);
        // The run past z 8 crosses the checkpoint at z 3. The ring count and timer read here must
        // survive the swap.
        RunUntil(() => Player.transform.position.z > 8f);
        Hold("Vertical", 0f);
        Run(0.5f);
        float vTimer = vOld.GetTimer();

        PauseMenu vPause = Find<PauseMenu>();
        // Button 02 opens the character menu. The second Submit, 0.6 s later, picks the menu's
        // initial button, which yields Blue here.
        vPause.GetComponent<PlayerInput>().Press("Pause");
        Run(0.5f);
        vPause.pauseMenuInitButton02.Select();
        Submit();
        Run(0.6f);
        Submit();
        Run(0.5f);

        // Unity's overloaded == reports a destroyed object as null, so this checks that the old
        // player was destroyed.
        Assert.True(vOld == null);
        Assert.Equal("Blue(Clone)", Player.name);
        Assert.Equal("1", Find<UIManager>().ringText.text);
        // The new player's timer continues from the old value, and the 2 s margin covers the time
        // spent in the menus.
        Assert.InRange(Player.GetTimer(), vTimer, vTimer + 2f);
        Assert.True(Player.transform.position.z > 8f);
        // Respawning at z 3 shows that the checkpoint passed by the old player still counts for
        // the new one.
        Player.GetComponent<PlayerInput>().Press("Respawn");
        Engine.Step();
        Assert.Equal(3f, Player.transform.position.z, 2);
    }

    [Fact]
    public void TheRaceCountdownWaitsUntilEveryPlayerIsReady()
    {
        EnterOnlineHub();
        SonicController vRemote = AddRemotePlayer();
        // Its own Hub manager made it ready.
        vRemote.SetReady(true);
        SonicManager.instance.LoadRace("GreenHill");
        RunUntil(() => Scene == "GreenHill");
        Run(1f);
        UIManager vUI = Find<UIManager>();
        // After a second in the race, the countdown is still hidden. Readiness given in the Hub
        // does not carry into the race, so the remote player counts as not ready.
        Assert.False(vUI.countdownText.gameObject.activeSelf);

        vRemote.SetReady(true);
        Engine.Step();
        // One step after the second SetReady is enough for the countdown to appear at its first
        // value.
        Assert.True(vUI.countdownText.gameObject.activeSelf);
        Assert.Equal("3", vUI.countdownText.text);
    }

    [Fact]
    public void QuittingFromThePauseMenuDestroysThePlayerDisconnectsAndLoadsTheMenu()
    {
        EnterHub();
        Find<PauseMenu>().Quit();
        RunUntil(() => Scene == "Launcher");
        Assert.True(SonicController.LocalPlayerInstance == null);
        Assert.False(PhotonNetwork.IsConnected);
        // Leaving the Hub that PlayOffline entered must clear both the connection and offline
        // mode.
        Assert.False(PhotonNetwork.OfflineMode);
    }

    [Fact]
    public void HudShowsBestTimeCountdownRingsTimerAndSpeedOnlyWhileRunning()
    {
        // 83.456 s is 1 min 23.456 s. It is shown as "01:23.45", so the display truncates to
        // hundredths rather than rounding to 23.46.
        PlayerPrefs.SetFloat("green_hill_best_time", 83.456f);
        EnterRace();
        UIManager vUI = Find<UIManager>();
        Assert.Equal("01:23.45", vUI.bestTimeText.text);
        // Counting from this point, the countdown shows "3" at 0.5 s, then "2", "1" and "GO!" a
        // second apart, and is hidden by 4.5 s, after a second of race time.
        Run(0.5f);
        Assert.Equal("3", vUI.countdownText.text);
        Run(1f);
        Assert.Equal("2", vUI.countdownText.text);
        Run(1f);
        Assert.Equal("1", vUI.countdownText.text);
        Run(1f);
        Assert.Equal("GO!", vUI.countdownText.text);
        Run(1f);
        Assert.False(vUI.countdownText.gameObject.activeSelf);
        Assert.StartsWith("00:01.", vUI.timerText.text);

        Hold("Vertical", 1f);
        RunUntil(() => vUI.ringText.text == "1");
        // At walking speed the speed readout stays hidden. It appears only once Accelerate is
        // held.
        Assert.False(vUI.speedText.gameObject.activeSelf);
        Hold("Accelerate", 1f);
        Run(0.5f);
        Assert.True(vUI.speedText.gameObject.activeSelf);
        Assert.True(int.Parse(vUI.speedText.text) > 0);
    }

    [Fact]
    public void OnlineResultsListEveryPlayerAndShowOnceTheLocalPlayerFinishes()
    {
        EnterOnlineHub();
        SonicManager.instance.LoadRace("GreenHill");
        RunUntil(() => Scene == "GreenHill");
        Run(4f);
        UIManager vUI = Find<UIManager>();
        // The rival is added as unfinished, so the results list it as DNF, before the local
        // player's time.
        SonicManager.instance.AddPlayerInfos("Rival", 0f, false, false);
        Assert.False(vUI.resultsPanel.activeSelf);

        GameObject vFinish = Scenes.Make("Finish");
        vFinish.tag = "Finish";
        vFinish.transform.position = new Vector3(0f, 0.5f, 2f);
        Scenes.AddBox(vFinish, new Vector3(4f, 1f, 1f), default, true);
        Hold("Vertical", 1f);
        RunUntil(() => vUI.resultsPanel.activeSelf);
        // The local entry is named "Player". Its time is under ten seconds, hence the single digit
        // after "00:0".
        Assert.Matches(@"^Rival DNF\nPlayer 00:0\d\.\d\d$", vUI.resultsText.text);
        float vZ = Player.transform.position.z;
        Run(0.5f);
        // Vertical is still held, yet the position stays put for half a second, because finishing
        // takes control away.
        Assert.Equal(vZ, Player.transform.position.z, 2);
    }

    [Fact]
    public void RespawnGoesBackToTheCheckpointAndHardRespawnRestartsFromTheStart()
    {
        EnterRace();
        AddCheckpoint(3f);
        Run(3.5f);
        Hold("Vertical", 1f);
        RunUntil(() => Player.transform.position.z > 6f);
        Hold("Vertical", 0f);
        PlayerInput vInput = Player.GetComponent<PlayerInput>();
        vInput.Press("Respawn");
        Engine.Step();
        // Respawn moves the player to the checkpoint's z, at height 1, within a single frame.
        Assert.Equal(new Vector3(0f, 1f, 3f), Player.transform.position);

        vInput.Press("HardRespawn");
        Engine.Step();
        UIManager vUI = Find<UIManager>();
        // HardRespawn ignores the checkpoint. It sends the player back to the origin, resets the
        // timer and countdown, and takes control away.
        Assert.Equal(Vector3.zero, Player.transform.position);
        Assert.Equal("00:00.00", vUI.timerText.text);
        Assert.False(Player.hasStarted);
        Assert.Equal("3", vUI.countdownText.text);

        // Pressed just after GO!, the new countdown must outlive the hiding of the old GO!.
        Run(3.2f);
        Assert.Equal("GO!", vUI.countdownText.text);
        vInput.Press("HardRespawn");
        // GO! appeared at about 3.0 s and would hide at about 4.0 s, which is 0.8 s after this
        // press at 3.2 s. A 0.9 s wait passes that moment but stays under the second before "3"
        // would change.
        Run(0.9f);
        Assert.True(vUI.countdownText.gameObject.activeSelf);
        Assert.Equal("3", vUI.countdownText.text);
    }

    [Fact]
    public void RespawnIsIgnoredWhilePausedAndHardRespawnOnline()
    {
        EnterOnlineHub();
        Hold("Vertical", 1f);
        Run(1f);
        Hold("Vertical", 0f);
        Run(0.5f);
        float vZ = Player.transform.position.z;
        Assert.True(vZ > 1f);
        PlayerInput vInput = Player.GetComponent<PlayerInput>();
        // Online, HardRespawn is ignored, so the resting position measured above does not change.
        vInput.Press("HardRespawn");
        Run(0.1f);
        Assert.Equal(vZ, Player.transform.position.z, 2);

        PauseMenu vPause = Find<PauseMenu>();
        vPause.GetComponent<PlayerInput>().Press("Pause");
        Run(0.5f);
        // While paused, Respawn is ignored as well.
        vInput.Press("Respawn");
        Run(0.1f);
        Assert.Equal(vZ, Player.transform.position.z, 2);

        // Button 03 resumes the game. After that Respawn works, and with no checkpoint in the Hub
        // it returns the player to z 0.
        vPause.pauseMenuInitButton03.Select();
        Submit();
        Run(0.5f);
        vInput.Press("Respawn");
        Engine.Step();
        Assert.Equal(0f, Player.transform.position.z, 2);
    }

    [Fact]
    public void SerializeViewReadsBackTheFieldsItWrites()
    {
        EnterHub();
        Hold("Vertical", 1f);
        Run(1f);
        Hold("Accelerate", 1f);
        Hold("Horizontal", 0.5f);
        Run(0.5f);
        Hold("Drift", 1f);
        Run(0.1f);
        // A writing PhotonStream created with no data collects whatever OnPhotonSerializeView
        // writes, and ToArray returns those values in write order.
        PhotonStream vOut = new PhotonStream(true, null);
        Player.OnPhotonSerializeView(vOut, default);
        object[] vData = vOut.ToArray();
        // After this forward run, acceleration and drift, the first value written is positive.
        Assert.True((float)vData[0] > 0f);

        SonicController vOther = PhotonNetwork.Instantiate("Characters/Red", Vector3.zero, Quaternion.identity).GetComponent<SonicController>();
        vOther.OnPhotonSerializeView(new PhotonStream(false, vData), default);
        PhotonStream vBack = new PhotonStream(true, null);
        vOther.OnPhotonSerializeView(vBack, default);
        // Reading the data and then writing again must give the same array, so each field read is
        // written back in the same order and type.
        Assert.Equal(vData, vBack.ToArray());
    }

    /// <summary>
    /// Builds a 4 by 1 by 1 checkpoint trigger centred at height 0.5 and depth pZ, under the race's
    /// checkpoint manager, so SonicManager.instance must already exist.
    /// </summary>
    internal static Renderer AddCheckpoint(float pZ)
    {
        GameObject vCheckpoint = Scenes.Make("Checkpoint", SonicManager.instance.checkpointManager.transform);
        vCheckpoint.tag = "Checkpoint";
        vCheckpoint.transform.position = new Vector3(0f, 0.5f, pZ);
        Scenes.AddBox(vCheckpoint, new Vector3(4f, 1f, 1f), default, true);
        Renderer vRenderer = Scenes.AddRenderer(vCheckpoint, 3);
        vCheckpoint.AddComponent<Checkpoint>();
        return vRenderer;
    }

    /// <summary>Another client's player, which has not yet told it is ready.</summary>
    private static SonicController AddRemotePlayer()
    {
        GameObject vPrefab = Resources.Load<GameObject>("Characters/Yellow");
        // The owner number is set on the loaded prefab before Instantiate, so the copy starts out
        // owned by actor 2.
        vPrefab.GetComponent<PhotonView>().OwnerActorNr = 2;
        return Object.Instantiate(vPrefab).GetComponent<SonicController>();
    }
}
