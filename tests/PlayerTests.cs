/*
 * Covers character control and course objects in the offline Hub or a race: walking, accelerating,
 * boosting, drifting, jumping, the homing aim, rings, damage, finishes, bumpers, accelerators and
 * falling platforms. Objects are built in place, either by Zone, a unit trigger box tagged with
 * the kind it stands for, or by AddFly, which wraps such a zone in an EnemyFly. Results come from
 * the HUD speed readout, the FMOD events played, transforms and the player's ring count.
 */
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class PlayerTests : GameTest
{
    private static PlayerInput Pad => Player.GetComponent<PlayerInput>();

    private static UIManager Hud => SonicManager.instance.uiManager;

    /// <summary>
    /// int.Parse throws unless the readout holds a plain integer, so this is read only while speed
    /// is shown.
    /// </summary>
    private static int ShownSpeed => int.Parse(Hud.speedText.text);

    private static void Played(string pEvent) => Assert.Contains("event:/" + pEvent, RuntimeManager.played);

    /// <summary>Jumps, and holds jump again once the homing attack is ready.</summary>
    private static void Aim()
    {
        // The presses are timed so the third one comes 0.7 s after take-off, when the homing aim
        // is ready, and jump is held to aim.
        Pad.Press("JumpDown");
        Run(0.1f);
        Pad.Press("JumpUp");
        Run(0.6f);
        Pad.Press("JumpDown");
        Run(0.1f);
    }

    /// <summary>
    /// Builds a 1 by 1 by 1 trigger at pPosition, named and tagged pTag, so the player meets it as
    /// that kind of object.
    /// </summary>
    internal static GameObject Zone(string pTag, Vector3 pPosition)
    {
        GameObject vZone = Scenes.Make(pTag);
        vZone.tag = pTag;
        vZone.transform.position = pPosition;
        Scenes.AddBox(vZone, Vector3.one, default, true);
        return vZone;
    }

    /// <summary>A still EnemyFly at pPosition, back a second after respawnDuration.</summary>
    private static EnemyFly AddFly(Vector3 pPosition)
    {
        // The root is built inactive, so the added components' Awake and OnEnable run only at
        // SetActive(true), after enemy, the effects, speed and respawnDuration are set.
        GameObject vRoot = Scenes.Make("Fly", null, false);
        vRoot.AddComponent<PhotonView>();
        GameObject vBody = Zone("Enemy", pPosition);
        vBody.transform.SetParent(vRoot.transform, true);
        vBody.AddComponent<EnemyCollision>();
        EnemyFly vFly = vRoot.AddComponent<EnemyFly>();
        vFly.enemy = vBody;
        // A single object serves as both the death effect and the respawn effect.
        vFly.deathFX = vFly.respawnFX = Scenes.Make("FX");
        vFly.speed = 0f;
        vFly.respawnDuration = 1f;
        vRoot.SetActive(true);
        return vFly;
    }

    /// <summary>
    /// Passes the origin, no rotation, pCount rings and a zero timer to RecoverLastCharacterData.
    /// </summary>
    private static void GiveRings(int pCount) => Player.RecoverLastCharacterData(Vector3.zero, Quaternion.identity, pCount, 0f);

    [Fact]
    public void WalkingFollowsTheCameraAndAcceleratingRunsEverFaster()
    {
        SonicController vPlayer = EnterHub();
        Find<CameraManager>().camera.eulerAngles = new Vector3(0f, 90f, 0f);
        Hold("Vertical", 1f);
        Run(1f);
        // Up on the stick is the camera's forward, here world +x.
        Assert.True(vPlayer.transform.position.x > 2f);
        Assert.Equal(0f, vPlayer.transform.position.z, 1);
        Assert.Equal(90f, vPlayer.transform.eulerAngles.y, 1);
        Assert.False(Hud.speedText.gameObject.activeSelf);

        Hold("Vertical", 0f);
        Hold("Accelerate", 1f);
        Run(1f);
        int vSpeed = ShownSpeed;
        Run(1f);
        // Acceleration keeps adding speed, more than 100 in the second second. After 20 s more,
        // the speed has levelled between 1300 and 1500.
        Assert.True(ShownSpeed > vSpeed + 100);
        Run(20f);
        Assert.InRange(ShownSpeed, 1300, 1500);
    }

    [Fact]
    public void BoostPassesTheTopSpeedDroppingARingBehindPerRingSpent()
    {
        // Seeding Random fixes where the dropped rings scatter, so the positions checked below
        // repeat from run to run.
        Random.InitState(1);
        SonicController vPlayer = EnterHub();
        Hold("Accelerate", 1f);
        Run(20f);
        GiveRings(3);
        Hold("Boost", 1f);
        RunUntil(() => vPlayer.GetRingCount() == 0, 2f);
        DamageRing[] vDropped = Object.FindObjectsOfType<DamageRing>();
        // Three rings give exactly three DamageRing drops, all behind the player, while the speed
        // passes 1500.
        Assert.Equal(3, vDropped.Length);
        Assert.All(vDropped, r => Assert.True(r.transform.position.z < vPlayer.transform.position.z));
        int vBoosted = ShownSpeed;
        Assert.True(vBoosted > 1500);
        // No ring left: the boost ends and the speed eases back to the top speed.
        Run(0.5f);
        // With no ring left, no more rings drop.
        Assert.Equal(3, Object.FindObjectsOfType<DamageRing>().Length);
        Run(2f);
        Assert.True(ShownSpeed < vBoosted);
    }

    [Fact]
    public void DriftingTurnsInTheBallAndDriftWithoutAccelerateBrakes()
    {
        SonicController vPlayer = EnterHub();
        Hold("Accelerate", 1f);
        Run(3f);
        Hold("Drift", 1f);
        Hold("Horizontal", 1f);
        // Holding Drift while turning curls the player into the ball. After a second the yaw has
        // swung by 20 to 90 degrees.
        RunUntil(() => vPlayer.driftParticles.isPlaying, 1f);
        Assert.True(vPlayer.sonicBallMesh.activeSelf);
        Run(1f);
        Assert.InRange(vPlayer.transform.eulerAngles.y, 20f, 90f);

        Hold("Horizontal", 0f);
        Hold("Accelerate", 0f);
        Run(0.2f);
        // Drift without Accelerate brakes: the ball goes, the brake animation and sound play, and
        // the readout hides as speed falls.
        Assert.False(vPlayer.sonicBallMesh.activeSelf);
        Assert.True(vPlayer.animator.GetBool("brake"));
        Played("Character/Break");
        RunUntil(() => !Hud.speedText.gameObject.activeSelf, 2f);
    }

    [Fact]
    public void AJumpRollsUpAndABounceDropSlamsDownCuttingTheSpeed()
    {
        SonicController vPlayer = EnterHub();
        Hold("Accelerate", 1f);
        Run(3f);
        Hold("Accelerate", 0f);
        Pad.Press("JumpDown");
        Run(0.5f);
        Assert.True(vPlayer.transform.position.y > 5f);
        Assert.True(vPlayer.sonicBallMesh.activeSelf && vPlayer.trail.activeSelf);
        Played("Character/Jump");

        Pad.Press("JumpUp");
        // Releasing jump and holding Drift in the air starts the drop. The charge sound plays,
        // particles run and the ball is stretched to height 2, with no brake yet.
        Hold("Drift", 1f);
        Run(0.2f);
        Played("Character/groundslam charge");
        Assert.True(vPlayer.bounceParticles.isPlaying && vPlayer.sonicBallMesh.transform.localScale.y == 2f);
        Assert.DoesNotContain("event:/Character/Break", RuntimeManager.played);
        RunUntil(() => !vPlayer.sonicBallMesh.activeSelf, 2f);
        // Landing with drift held and no accelerate cuts the speed to a third: walking speed here.
        Assert.Equal(1f, vPlayer.sonicBallMesh.transform.localScale.y);
        Played("Character/Break");
        Assert.False(Hud.speedText.gameObject.activeSelf);
    }

    [Fact]
    public void ACoastingRunnerSpeedsUpDownhillAndSlowsUphill()
    {
        SonicController vPlayer = EnterHub();
        Hold("Accelerate", 1f);
        Run(3f);
        Hold("Accelerate", 0f);
        // The stand-in's boxes are level, so a slope is the body pitched again each frame.
        int Coast(float pPitch)
        {
            int vStart = ShownSpeed;
            for (int i = 0; i < 6; i++)
            {
                // A positive x angle tips Unity's forward axis down, so Coast(30f) runs downhill
                // and Coast(-30f) uphill. Coast returns the change in shown speed over six frames.
                vPlayer.transform.eulerAngles = new Vector3(pPitch, 0f, 0f);
                Engine.Step();
            }
            return ShownSpeed - vStart;
        }
        int vFlat = Coast(0f);
        Assert.True(Coast(30f) > 0);
        // Uphill is compared with flat coasting rather than with zero, because coasting on the
        // flat may already lose speed.
        Assert.True(Coast(-30f) < vFlat);
    }

    [Fact]
    public void HoldingJumpInTheAirAimsWithAFadedBallAndLettingGoAttacksForward()
    {
        SonicController vPlayer = EnterHub();
        CameraManager vCameras = Find<CameraManager>();
        Material vBall = vPlayer.sonicBallMesh.GetComponent<Renderer>().material;
        Aim();
        Run(0.4f);
        Vector3 vAimedFrom = vPlayer.transform.position;
        Assert.True(vCameras.aimCamera.isActiveAndEnabled && !vCameras.normalCamera.isActiveAndEnabled && Hud.aim.activeSelf);
        // The aim has been held 0.5 s of its 2 s, so the timer fill is about 0.5 / 2 = 0.25.
        // Meanwhile the ball fades to alpha 0.3.
        Assert.InRange(Hud.aimTimerImage.fillAmount, 0.2f, 0.3f);
        Assert.Equal(0.3f, vBall.color.a);

        Pad.Press("JumpUp");
        Run(0.3f);
        Assert.False(vCameras.aimCamera.isActiveAndEnabled || Hud.aim.activeSelf);
        Assert.Equal(1f, vBall.color.a);
        Played("Character/release jump");
        // Letting go ends the aim, restores the ball and carries the player more than 10 units
        // forward in 0.3 s.
        Assert.True(vPlayer.transform.position.z - vAimedFrom.z > 10f);
    }

    [Fact]
    public void TheAimComesOncePerJumpAfterHalfASecondYellowOnTargetsAndEndsByItself()
    {
        SonicController vPlayer = EnterHub();
        GameObject vAimCamera = Find<CameraManager>().aimCamera.gameObject;
        Pad.Press("JumpDown");
        Run(0.1f);
        Pad.Press("JumpUp");
        Pad.Press("JumpDown");
        Run(0.1f);
        // A press 0.1 s after take-off is too early to aim.
        Assert.False(vAimCamera.activeSelf);

        Pad.Press("JumpUp");
        Run(0.5f);
        Pad.Press("JumpDown");
        Run(0.1f);
        // After 0.7 s in the air the press aims, and a Bumper 20 units ahead turns the reticle
        // yellow until it is hidden.
        GameObject vTarget = Zone("Bumper", vPlayer.transform.position + Vector3.forward * 20f);
        Run(0.1f);
        Assert.Equal(Color.yellow, Hud.aimImage.color);
        vTarget.SetActive(false);
        Run(0.1f);
        Assert.Equal(Color.white, Hud.aimImage.color);
        // Held past its two seconds, the aim lets go by itself.
        Run(2f);
        Assert.False(vAimCamera.activeSelf);
        Pad.Press("JumpDown");
        Run(0.2f);
        // A further press in the same jump does not bring the aim back.
        Assert.False(vAimCamera.activeSelf);
    }

    [Fact]
    public void RingsAreTakenTheHubRingHidingTenSecondsADroppedRingGoing()
    {
        SonicController vPlayer = EnterHub();
        NormalRing vRing = Find<NormalRing>();
        Hold("Vertical", 1f);
        RunUntil(() => vPlayer.GetRingCount() == 1, 3f);
        // Walking forward reaches the Hub's ring within 3 s, and the extra step lets the HUD show
        // the count.
        Engine.Step();
        Assert.Equal("1", Hud.ringText.text);
        Played("Character/ring pickup");
        Assert.False(vRing.ringMesh.activeSelf);
        // The taken ring's mesh stays hidden for 10 s, then returns.
        Run(10f);
        Assert.True(vRing.ringMesh.activeSelf);

        // A RingPhysic spawned on the player is taken in the next step and destroyed, bringing the
        // count to 2.
        GameObject vDropped = PhotonNetwork.Instantiate("Collectibles/RingPhysic", vPlayer.transform.position, Quaternion.identity);
        Engine.Step();
        Assert.Equal(2, vPlayer.GetRingCount());
        Assert.True(vDropped == null);
    }

    [Fact]
    public void AHomingAttackKillsAnEnemyAndBouncesOffIt()
    {
        SonicController vPlayer = EnterHub();
        Aim();
        Vector3 vFrom = vPlayer.transform.position;
        EnemyFly vFly = AddFly(vFrom + Vector3.forward * 10f);
        Pad.Press("JumpUp");
        Run(0.5f);
        // The fly 10 units ahead is hit within 0.5 s: its body hides, the destroy sound plays, and
        // the player bounces more than a unit above the aim point.
        Assert.False(vFly.enemy.activeSelf);
        Played("Ambiant/mob_destroy");
        Assert.True(vPlayer.transform.position.y > vFrom.y + 1f);
        Run(2f);
        // With respawnDuration at 1 s, the fly is back within the 2.5 s since the hit.
        Assert.True(vFly.enemy.activeSelf);
    }

    [Fact]
    public void AHitOnFootDropsTwentyRingsAtMostAndWithNoneKills()
    {
        Random.InitState(1);
        SonicController vPlayer = EnterHub();
        vPlayer.transform.position = new Vector3(5f, 0f, 0f);
        // With no rings, a Trap kills at once and sends the player back to the origin.
        Zone("Trap", vPlayer.transform.position);
        Run(0.05f);
        Played("progression/Death");
        Assert.Equal(Vector3.zero, vPlayer.transform.position);

        GiveRings(25);
        EnemyFly vFly = AddFly(vPlayer.transform.position);
        Run(0.05f);
        // With 25 rings, touching the fly costs them all but drops only 20. It also shows damage
        // and the hurt material, and within 0.5 s knocks the player back behind z -2, while the
        // fly survives.
        Assert.True(vFly.enemy.activeSelf && vPlayer.GetRingCount() == 0);
        Assert.Equal(20, Object.FindObjectsOfType<DamageRing>().Length);
        Assert.True(vPlayer.animator.GetBool("damage"));
        Assert.Same(vPlayer.hurtMaterial, vPlayer.bodyParts[0].material);
        Run(0.5f);
        Assert.True(vPlayer.transform.position.z < -2f);
        // A death zone takes the player back, rings or not.
        GiveRings(5);
        Zone("Death", vPlayer.transform.position);
        Run(0.05f);
        Assert.Equal(Vector3.zero, vPlayer.transform.position);
        Assert.Equal(0, vPlayer.GetRingCount());
    }

    [Fact]
    public void TheFinishSavesOnlyABetterTimeAndOfflineRestartsTheCountdown()
    {
        SonicController vPlayer = EnterRace();
        Vector3 vLine = new Vector3(0f, 0f, 20f);
        Zone("Finish", vLine);
        for (int i = 1; i <= 2; i++)
        {
            // On each lap the test waits for control, runs i seconds, then puts the player on the
            // line. An offline finish returns the player to the origin with the countdown
            // restarted and the timer cleared.
            RunUntil(() => vPlayer.hasStarted, 5f);
            Run(i);
            vPlayer.transform.position = vLine;
            Run(0.05f);
            Assert.Equal(Vector3.zero, vPlayer.transform.position);
            Assert.True(Hud.countdownText.text == "3" && !vPlayer.hasStarted);
            Assert.Equal("00:00.00", Hud.timerText.text);
        }
        // The lap of about 2 s does not replace the one of about 1 s, so the saved time stays near
        // 1 s.
        Assert.InRange(PlayerPrefs.GetFloat("green_hill_best_time"), 0.95f, 1.05f);
        Assert.Equal("00:00.99", Hud.bestTimeText.text);
        Played("progression/Level_ending");

        // The next race has no time of its own yet, so its first finish is saved however slow.
        RunUntil(() => vPlayer.hasStarted, 5f);
        SonicManager.instance.LoadRace("MarbleZone");
        RunUntil(() => Scene == "MarbleZone" && SonicManager.instance != null);
        // The finish zone is built again because the old one belonged to the previous scene.
        Zone("Finish", vLine);
        RunUntil(() => Hud.countdownText.text == "GO!", 5f);
        Run(2f);
        vPlayer.transform.position = vLine;
        Run(0.05f);
        Assert.InRange(PlayerPrefs.GetFloat("marble_zone_best_time"), 1.95f, 2.05f);
    }

    [Fact]
    public void BumpersThrowTheirWayCasinoOnesTurnToThePlayerAcceleratorsAddSpeed()
    {
        SonicController vPlayer = EnterHub();
        GameObject vBumper = Zone("Bumper", new Vector3(0f, 5f, 0f));
        vBumper.transform.eulerAngles = new Vector3(0f, 90f, 0f);
        vPlayer.transform.position = vBumper.transform.position;
        Run(1f);
        // The bumper faces 90 degrees, so it turns the player to that yaw and throws it more than
        // 20 units along +x.
        Assert.Equal(90f, vPlayer.transform.eulerAngles.y, 1);
        Assert.True(vPlayer.transform.position.x > 20f);
        Played("Ambiant/bumper air");

        GameObject vCasino = Zone("CasinoBumper", new Vector3(0f, 20f, 0f));
        // The player sits 45 degrees off the casino bumper. At 20-degree steps, 45 / 20 = 2.25
        // rounds to 2 steps, which gives the 40 degrees checked below.
        vPlayer.transform.position = vCasino.transform.position + new Vector3(0.3f, 0f, 0.3f);
        Run(0.5f);
        // Turned to the player, snapped to 20 degrees, and throwing it that way.
        Assert.Equal(40f, vCasino.transform.eulerAngles.y, 1);
        Vector3 vThrown = vPlayer.transform.position - vCasino.transform.position;
        Assert.True(Vector3.Angle(vThrown, vCasino.transform.forward) < 1f);

        Hold("Accelerate", 1f);
        vPlayer.transform.position = Vector3.zero;
        Run(1f);
        int vSpeed = ShownSpeed;
        GameObject vAccelerator = Zone("Accelerator", new Vector3(0f, 0f, 50f));
        vAccelerator.transform.eulerAngles = new Vector3(0f, 180f, 0f);
        vPlayer.transform.position = vAccelerator.transform.position;
        Run(0.05f);
        // An accelerator turned to 180 degrees adds more than 400 to the shown speed and turns the
        // player to its own facing.
        Assert.True(ShownSpeed > vSpeed + 400);
        Assert.Equal(180f, vPlayer.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void AFallingPlatformDropsAMomentAfterATouchAndComesBack()
    {
        SonicController vPlayer = EnterHub();
        GameObject vDetector = Zone("FallingPlatform", new Vector3(0f, 0f, 20f));
        vDetector.AddComponent<PhotonView>();
        FallingPlatformDetector vFalling = vDetector.AddComponent<FallingPlatformDetector>();
        vFalling.platform = Scenes.Make("Platform").transform;
        // A step lets the detector settle before the player arrives.
        Engine.Step();
        vPlayer.transform.position = vDetector.transform.position;
        Run(0.4f);
        // The platform is still in place 0.4 s after the touch, below -3 by 1.4 s, and back at the
        // origin by 5.9 s.
        Assert.Equal(0f, vFalling.platform.position.y);
        Run(1f);
        Assert.True(vFalling.platform.position.y < -3f);
        Run(4.5f);
        Assert.Equal(Vector3.zero, vFalling.platform.position);
    }
}
