/*
 * Drives the camera rigs, the time-travel fade and the blob shadow through simulated frames and
 * checks what the player would see. Each test enters a scene, sets input on the player's
 * PlayerInput or on Input, steps the engine with Run, RunUntil or Engine.Step, and then reads rig
 * state from the CameraManager in the scene. The two time tests share AddTimeline, which builds a
 * TimeManager whose past and future lighting differ so the asserts can tell which period is
 * applied.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class CameraTests : GameTest
{
    /// <summary>
    /// Looked up again on each access, so it always reads the manager of the scene that is current
    /// at that moment.
    /// </summary>
    private static CameraManager Cameras => Find<CameraManager>();

    private static PlayerInput Pad => Player.GetComponent<PlayerInput>();

    /// <summary>
    /// Normal and Speed check whether each rig is active and enabled, so the asserts can tell which
    /// rig currently drives the view.
    /// </summary>
    private static bool Normal => Cameras.normalCamera.isActiveAndEnabled;

    private static bool Speed => Cameras.speedCamera.isActiveAndEnabled;

    /// <summary>The level's two copies, the future 1000 along x, each with its statics and lighting.</summary>
    private static TimeManager AddTimeline()
    {
        // The object starts inactive and is only switched on once every field is set, so code that
        // runs when it becomes active finds the fields assigned; the fade image also starts
        // inactive, and the tests watch its activeSelf to see when a fade begins.
        TimeManager vTime = Scenes.Make("Time", null, false).AddComponent<TimeManager>();
        vTime.fade = Scenes.Add<Image>("White", null, false);
        vTime.future = Scenes.Make("Future");
        vTime.future.transform.position = new Vector3(1000f, 0f, 0f);
        vTime.pastStaticObjects = Scenes.Make("PastStatics");
        vTime.futureStaticObjects = Scenes.Make("FutureStatics");
        vTime.pastSkybox = Scenes.BlankMaterial("PastSky");
        vTime.futureSkybox = Scenes.BlankMaterial("FutureSky");
        // Past and future use different ambient and fog colours, so the checks on RenderSettings
        // show which period was applied last.
        vTime.pastColor = vTime.pastFog = Color.white;
        vTime.futureColor = Color.black;
        vTime.futurefog = Color.yellow;
        vTime.gameObject.SetActive(true);
        Engine.Step();
        return vTime;
    }

    [Fact]
    public void RunningSwitchesToTheSpeedRigWhoseLensAndParticlesFollowTheSpeed()
    {
        // The normal free-look rig follows the player's root, while the speed rig follows the
        // separate cameraTarget.
        SonicController vPlayer = EnterHub();
        Assert.Same(vPlayer.transform, Cameras.normalCamera.m_Follow);
        Assert.Same(vPlayer.cameraTarget, Cameras.speedCamera.m_Follow);
        Pad.actions["Accelerate"].SetValue(1f);
        Run(5f);
        Assert.True(Speed && !Normal && Cameras.speedParticles.isPlaying);
        // Normalised speed s is the displayed speed halved and divided by speedMax: with the text
        // "40" and a speedMax of 40, s is 0.5, so the lens shift should be 0.05, the particle
        // start speed -60 and the emission rate 50.
        float vSpeed = int.Parse(SonicManager.instance.uiManager.speedText.text) * 0.5f / vPlayer.speedMax;
        Assert.Equal(0.1f * vSpeed, Cameras.speedCamera.m_Lens.LensShift.y, 0.001f);
        Assert.Equal(-20f - 80f * vSpeed, Cameras.speedParticles.main.startSpeed.constant, 0.05f);
        Assert.Equal(100f * vSpeed, Cameras.speedParticles.emission.rateOverTime.constant, 0.05f);
        // The field of view and the follow height ease toward 40 + 40 s and 3 - s.
        Assert.InRange(Cameras.speedCamera.m_Lens.FieldOfView, 45f, 40f + 40f * vSpeed);
        // The follow height must have dropped at least 0.05 below its rest value of 3 but not gone
        // past its target of 3 - s.
        Assert.InRange(Cameras.speedCamera.GetComponent<CinemachineTransposer>().m_FollowOffset.y, 3f - vSpeed, 2.95f);

        // An override rig holds the view until released.
        CinemachineVirtualCamera vOverride = Scenes.Add<CinemachineVirtualCamera>("Override", null, false);
        // While the override is set, half a second later neither the normal rig nor the speed rig
        // may be live.
        Cameras.SetOverrideCamera(true, vOverride);
        Run(0.5f);
        Assert.True(vOverride.isActiveAndEnabled && !Speed && !Normal);
        Cameras.SetOverrideCamera(false, vOverride);
        // Releasing the throttle and holding drift slows the player, so after 2 s the view should
        // be back on the normal rig with the speed particles stopped.
        Pad.actions["Accelerate"].SetValue(0f);
        Pad.actions["Drift"].SetValue(1f);
        Run(2f);
        Assert.True(Normal && !Speed && !Cameras.speedParticles.isPlaying);
    }

    [Fact]
    public void FallingBelowMinusHundredRespawnsWarpingEveryRigAndRecentringTheFreeLook()
    {
        SonicController vPlayer = EnterHub();
        // The horizontal axis is turned away from 0 first, so the 0 checked after the respawn
        // shows that it was recentred.
        Cameras.normalCamera.m_XAxis.Value = 90f;
        vPlayer.transform.position = new Vector3(3f, -101f, 0f);
        // One frame below -100 is enough to put the player back at the origin, a jump of (-3, 101,
        // 0).
        Engine.Step();
        Assert.Equal(Vector3.zero, vPlayer.transform.position);
        foreach (CinemachineVirtualCameraBase vRig in new CinemachineVirtualCameraBase[] { Cameras.normalCamera, Cameras.speedCamera, Cameras.aimCamera })
        {
            // The rigs had not followed the drop, so each is expected to move by the player's own
            // jump from near the origin and end up near (-3, 101, 0).
            Assert.True(Vector3.Distance(new Vector3(-3f, 101f, 0f), vRig.transform.position) < 0.1f);
        }
        Assert.Equal(0f, Cameras.normalCamera.m_XAxis.Value);
        Assert.Equal(0.5f, Cameras.normalCamera.m_YAxis.Value);
    }

    [Fact]
    public void TheFreeLookInvertsAsSetXStoredTheOtherWayAndTakesTheStickAtFullStrength()
    {
        // A stored 0 for both preferences should leave X inverted and Y not, and a stored 1 for
        // both should flip each axis.
        PlayerPrefs.SetInt("invert_camera_x", 0);
        PlayerPrefs.SetInt("invert_camera_y", 0);
        SonicController vPlayer = EnterHub();
        CinemachineFreeLook vFreeLook = Cameras.normalCamera;
        Assert.True(vFreeLook.m_XAxis.m_InvertInput && !vFreeLook.m_YAxis.m_InvertInput);
        PlayerPrefs.SetInt("invert_camera_x", 1);
        PlayerPrefs.SetInt("invert_camera_y", 1);
        vPlayer.UpdateGameplaySettings();
        Assert.True(!vFreeLook.m_XAxis.m_InvertInput && vFreeLook.m_YAxis.m_InvertInput);

        PlayerInput vStick = vFreeLook.gameObject.AddComponent<PlayerInput>();
        vFreeLook.gameObject.AddComponent<FreeLookAddOn>();
        // The stick reader and the add-on are given one frame to start before the stick is
        // pressed.
        Engine.Step();
        // The stick input (0.3, -0.4) has length 0.5 and is expected to reach the axes scaled to
        // unit length, which gives (0.6, -0.8).
        vStick.Press("MoveCamera", new Vector2(0.3f, -0.4f));
        Engine.Step();
        Assert.Equal(0.6f, vFreeLook.m_XAxis.m_InputAxisValue, 4);
        Assert.Equal(-0.8f, vFreeLook.m_YAxis.m_InputAxisValue, 4);
    }

    [Fact]
    public void TheFreeCameraFliesAtItsSpeedWhateverTheAxesHeld()
    {
        CameraController vCamera = Scenes.Add<CameraController>("FreeCamera");
        Input.SetAxis("Horizontal", 1f);
        Input.SetAxis("Vertical", 1f);
        Input.SetKey(KeyCode.A, true);
        Run(1f);
        Vector3 vMoved = vCamera.transform.position;
        // After 1 s with three inputs held, the distance moved still equals speed, and the three
        // components are equal, so the movement is along the (1, 1, 1) diagonal and not faster for
        // holding more axes.
        Assert.Equal(vCamera.speed, vMoved.magnitude, 2);
        Assert.True(vMoved.x == vMoved.y && vMoved.y == vMoved.z);
    }

    [Fact]
    public void ABlobShadowLiesOnTheGroundBelowUntilOutOfReach()
    {
        EnterHub();
        BlobShadow vBlob = Scenes.Add<BlobShadow>("Blob");
        vBlob.transform.position = new Vector3(2f, 5f, 0f);
        vBlob.shadow = Scenes.Make("Shadow", null, false);
        // The mask holds only the terrain layer, so the shadow's ray can land only on the ground.
        vBlob.shadowLayers = 1 << Scenes.TerrainLayer;
        Engine.Step();
        Assert.True(vBlob.shadow.activeSelf);
        // At a height of 5 the shadow sits directly below the object, just 0.001 above the ground
        // at y 0.
        Assert.Equal(new Vector3(2f, 0.001f, 0f), vBlob.shadow.transform.position);
        vBlob.transform.position = new Vector3(2f, 25f, 0f);
        Engine.Step();
        // At a height of 25 the ground is out of the shadow's reach, so the shadow object is
        // switched off.
        Assert.False(vBlob.shadow.activeSelf);
    }

    [Fact]
    public void ATimeRingFadesToWhiteAndShiftsThePlayerAndCamerasIntoTheFuture()
    {
        SonicController vPlayer = EnterHub();
        TimeManager vTime = AddTimeline();
        Assert.Same(vTime.pastSkybox, RenderSettings.skybox);
        PlayerTests.Zone("TimeRing", new Vector3(0f, 0.5f, 3f)).AddComponent<TimeRing>();
        Pad.actions["Vertical"].SetValue(1f);
        // Walking forward into the ring starts the fade within 2 s; at that moment the player
        // should still be in the past, at x below 1.
        RunUntil(() => vTime.fade.gameObject.activeSelf, 2f);
        Assert.Contains("event:/Ambiant/portal timeline", FMODUnity.RuntimeManager.played);
        Assert.True(vPlayer.transform.position.x < 1f);

        Run(0.15f);
        Assert.True(vTime.fade.color.a > 0.5f && vTime.fade.color.b == 1f);
        // By 0.15 s into the fade, both the player and the normal rig should have moved by the
        // future's offset of 1000 along x.
        Assert.InRange(vPlayer.transform.position.x, 999f, 1001f);
        Assert.InRange(Cameras.normalCamera.transform.position.x, 999f, 1001f);
        Assert.True(vTime.futureStaticObjects.activeSelf && !vTime.pastStaticObjects.activeSelf);
        Assert.Same(vTime.futureSkybox, RenderSettings.skybox);
        Assert.Equal(Color.black, RenderSettings.ambientLight);
        Assert.Equal(Color.yellow, RenderSettings.fogColor);
        Run(0.2f);
        // Another 0.2 s later the fade image has been switched off again.
        Assert.False(vTime.fade.gameObject.activeSelf);
    }

    [Fact]
    public void ATimeTriggerAnswersTheLocalPlayerOnceAFadeAndTakesItBackToThePast()
    {
        SonicController vPlayer = EnterHub();
        TimeManager vTime = AddTimeline();
        TimeTrigger vTrigger = Scenes.Add<TimeTrigger>("Trigger");
        Scenes.AddBox(vTrigger.gameObject, Vector3.one * 2f, default, true);
        vTrigger.transform.position = new Vector3(0f, 0f, 10f);
        vTrigger.timeEvent = new UnityEvent();
        vTrigger.timeEvent.AddListener(vTime.TravelTime);
        // A dropped ring sitting inside the trigger must not set it off, because only the local
        // player does.
        Photon.Pun.PhotonNetwork.Instantiate("Collectibles/RingPhysic", vTrigger.transform.position, Quaternion.identity);
        Run(0.1f);
        Assert.False(vTime.fade.gameObject.activeSelf);

        // Moving the trigger onto the player sets it off in the next frame.
        vTrigger.transform.position = vPlayer.transform.position;
        Run(0.1f);
        // A second call during the fade is ignored.
        vTime.TravelTime();
        Run(0.3f);
        // Only one shift to the future took place, so the extra call made during the fade did not
        // send the player straight back.
        Assert.InRange(vPlayer.transform.position.x, 999f, 1001f);
        vTrigger.transform.position = vPlayer.transform.position;
        Run(0.4f);
        // A second touch once the fade is over takes the player back by 1000, and the past statics
        // and fog come back with it.
        Assert.InRange(vPlayer.transform.position.x, -1f, 1f);
        Assert.True(vTime.pastStaticObjects.activeSelf);
        Assert.Equal(Color.white, RenderSettings.fogColor);
    }
}
