using System;
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class EnemyTests : GameTest
{
    [Fact]
    public void InTheHubEnemiesBobPatrolTheirPathAndFlashIntoATrap()
    {
        EnterHub();
        UnityEngine.Random.InitState(1);
        EnemyFly vFly = MakeEnemy<EnemyFly>(new Vector3(0f, 2f, 20f));
        vFly.heightOffset = 1f;
        EnemyMoving vMoving = MakeMoving(new Vector3(0f, 0f, 30f), new Vector3(6f, 0f, 30f));
        EnemyMoving vStill = MakeMoving();
        vStill.enemy.transform.position = new Vector3(0f, 0f, 40f);
        EnemyHiwatt vHiwatt = MakeHiwatt();
        Material vLight = vHiwatt.enemyRenderer.materials[1];
        float vLow = 9f, vHigh = -9f;
        Action vWatchFly = () =>
        {
            vLow = Mathf.Min(vLow, vFly.enemy.transform.position.y);
            vHigh = Mathf.Max(vHigh, vFly.enemy.transform.position.y);
        };

        // Halfway along its first 6-unit leg at speed 3; the Hiwatt waits 1 s, then flashes.
        Run(1f, vWatchFly);
        Assert.InRange(vMoving.enemy.transform.position.x, 2.8f, 3.2f);
        Run(0.1f, vWatchFly);
        Assert.Equal(0.5f, vLight.GetFloat("_light"));
        Assert.Equal("Enemy", vHiwatt.enemy.tag);

        // The warning speeds up for 1.45 s and ends brighter; then the Hiwatt is a trap for 1 s.
        Run(1.5f, vWatchFly);
        Assert.Equal("Trap", vHiwatt.enemy.tag);
        Assert.Equal(0.8f, vLight.GetFloat("_light"));
        Assert.True(vHiwatt.lightningParticles.isPlaying);
        Assert.InRange(vLow, 0.999f, 1.2f);
        Assert.InRange(vHigh, 2.8f, 3.001f);
        // The mover reached the end, turned back in 0.5 s and heads back.
        Assert.InRange(vMoving.enemy.transform.position.x, 5.5f, 6f);
        Assert.Equal(-1f, vMoving.enemy.transform.forward.x, 3);

        Run(1f);
        Assert.Equal("Enemy", vHiwatt.enemy.tag);
        Assert.Equal(0f, vLight.GetFloat("_light"));
        Assert.False(vHiwatt.lightningParticles.isPlaying);
        Assert.InRange(vMoving.enemy.transform.position.x, 2.5f, 3f);
        // With no path the mover stays where it was, with no error.
        Assert.Equal(new Vector3(0f, 0f, 40f), vStill.enemy.transform.position);

        // One starting at its second waypoint wraps from the last to the first and goes on from there.
        EnemyMoving vLoop = MakeMoving(new Vector3(0f, 0f, 60f), new Vector3(3f, 0f, 60f), new Vector3(3f, 0f, 63f));
        vLoop.startPath = 1;
        vLoop.speed = 6f;
        Assert.InRange(LongestStep(vLoop.enemy, 3f), 0f, 0.5f);
    }

    [Fact]
    public void EggRobotsTakeThePlayerFromTheirDetectorTurnChargeAndFireARocket()
    {
        EnterHub();
        EggRobot vRobot = MakeRobot<EggRobot>(new Vector3(10f, 0f, 0f));
        FlyEggRobot vFlyRobot = MakeRobot<FlyEggRobot>(new Vector3(-10f, 1f, 0f));
        Animator vAnimator = vRobot.enemy.GetComponent<Animator>();

        // The player stands in both detectors: after 0.5 s each turns a quarter turn at 90 degrees a second.
        Run(0.6f);
        Assert.True(vAnimator.GetBool("walk"));
        Run(1f);
        Assert.False(vAnimator.GetBool("walk"));
        Assert.Equal(-1f, vRobot.enemy.transform.forward.x, 2);
        Assert.Equal(1f, vFlyRobot.enemy.transform.forward.x, 2);
        Assert.True(vRobot.spawnFX.isPlaying && vFlyRobot.spawnFX.isPlaying);
        Assert.Equal(2, RuntimeManager.played.FindAll(pPath => pPath == "event:/Ambiant/robot_charging_loop").Count);
        Assert.Equal(0, Count("Rocket(Clone)"));

        // A second of charge, then each fires its rocket; the flying one hovers about its start.
        Run(1f);
        Assert.Equal(2, Count("Rocket(Clone)"));
        Assert.InRange(vFlyRobot.enemy.transform.position.y, 0.85f, 1.15f);
        Assert.NotEqual(1f, vFlyRobot.enemy.transform.position.y);
    }

    [Fact]
    public void EnemiesHitDieWithTheirEffectsAndRespawnAfterTheirDelay()
    {
        EnterHub();
        Enemy[] vEnemies =
        {
            MakeEnemy<EnemyFly>(new Vector3(0f, 2f, 20f)), MakeMoving(new Vector3(0f, 0f, 30f), new Vector3(6f, 0f, 30f)),
            MakeHiwatt(), MakeRobot<EggRobot>(new Vector3(10f, 0f, 0f)), MakeRobot<FlyEggRobot>(new Vector3(-10f, 1f, 0f))
        };
        Engine.Step();

        foreach (Enemy vEnemy in vEnemies) Body(vEnemy).GetComponent<EnemyCollision>().TakeDamage();
        Assert.All(vEnemies, pEnemy => Assert.False(Body(pEnemy).activeSelf));
        Assert.Equal(5, RuntimeManager.played.FindAll(pPath => pPath == "event:/Ambiant/mob_destroy").Count);
        Assert.Equal(5, Count("DeathFX(Clone)"));

        // After respawnDuration the respawn effect grows its sphere with its particles playing.
        Run(1.25f);
        EnemyRespawnFX[] vEffects = UnityEngine.Object.FindObjectsOfType<EnemyRespawnFX>();
        Assert.Equal(5, vEffects.Length);
        Assert.True(vEffects[0].spawnParticles.isPlaying);
        Assert.InRange(vEffects[0].spawnSphere.transform.localScale.x, 0.4f, 0.6f);
        Assert.All(vEnemies, pEnemy => Assert.False(Body(pEnemy).activeSelf));

        // It fades out and goes, and a second after it appeared the enemies are back.
        Run(0.8f);
        Assert.Equal(0, Count("RespawnFX(Clone)"));
        Assert.All(vEnemies, pEnemy => Assert.True(Body(pEnemy).activeSelf));
        // The mover starts its path again, with no lap from before its death pulling it away.
        Assert.InRange(LongestStep(Body(vEnemies[1]), 3f), 0f, 0.5f);
    }

    [Fact]
    public void ARaceRobotIgnoresThePlayerUntilTheCountdownStartsIt()
    {
        EnterRace();
        EggRobot vRobot = MakeRobot<EggRobot>(new Vector3(10f, 0f, 100f));
        Run(0.1f);

        // Built after the race's countdown, it stays still while the player walks in and out.
        Player.transform.position = new Vector3(0f, 0f, 100f);
        Run(2f);
        Player.transform.position = Vector3.zero;
        Run(0.1f);
        Assert.Equal(Quaternion.identity, vRobot.enemy.transform.rotation);

        // The countdown starts it: the player walking in again is shot at.
        Player.StartCountdown();
        Run(0.1f);
        Player.transform.position = new Vector3(0f, 0f, 100f);
        Run(2.6f);
        Assert.Equal(-1f, vRobot.enemy.transform.forward.x, 2);
        Assert.Equal(1, Count("Rocket(Clone)"));
    }

    [Fact]
    public void ARobotShootsNeitherFarAboveNorWhenKilledWhileChargingAndShootsAgainOnceBack()
    {
        EnterHub();
        EggRobot vRobot = MakeRobot<EggRobot>(new Vector3(10f, 0f, 0f));
        // The player is 63 degrees above this one.
        EggRobot vLowRobot = MakeRobot<EggRobot>(new Vector3(-5f, -10f, 0f));

        Run(2f);
        Assert.True(vRobot.spawnFX.isPlaying);
        vRobot.enemy.GetComponent<EnemyCollision>().TakeDamage();
        Run(1f);
        Assert.Equal(0, Count("Rocket(Clone)"));

        // Back after 2 s, it waits a full interval again, then charges facing the player already.
        Run(1.4f);
        Assert.Equal(0, Count("Rocket(Clone)"));
        Run(1.2f);
        Assert.Equal(1, Count("Rocket(Clone)"));
        Assert.Equal(Quaternion.identity, vLowRobot.enemy.transform.rotation);
        Assert.False(vLowRobot.spawnFX.isPlaying);
    }

    [Fact]
    public void HazardsSwingRiseAndFallAndAFallingPlatformDropsOnceAndReturns()
    {
        EnterHub();
        RotatingAxe vAxe = Scenes.Add<RotatingAxe>("Axe");
        LavaBall vLava = Scenes.Add<LavaBall>("LavaBall");
        vLava.transform.position = new Vector3(0f, -5f, 30f);
        Scenes.Make("Top", vLava.transform).transform.localPosition = new Vector3(0f, 10f, 0f);
        vLava.moveCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        vLava.waitBeforeStart = 0.5f;
        vLava.waitDuration = 1f;
        FallingPlatformDetector vFalling = Scenes.Make("FallingPlatform", null, true, typeof(PhotonView)).AddComponent<FallingPlatformDetector>();
        vFalling.platform = Scenes.Make("Platform").transform;
        vFalling.platform.position = new Vector3(0f, 5f, 40f);
        vFalling.fallDuration = 1f;
        vFalling.respawnDuration = 1f;
        float vLeft = 0f, vRight = 0f;
        Action vWatchAxe = () =>
        {
            vLeft = Mathf.Min(vLeft, vAxe.transform.up.x);
            vRight = Mathf.Max(vRight, vAxe.transform.up.x);
        };

        Engine.Step();
        vFalling.StartFalling();
        Run(0.4f, vWatchAxe);
        Assert.Equal(-5f, vLava.transform.position.y);
        Assert.Equal(5f, vFalling.platform.position.y);

        // The ball reaches its top halfway through its 1 s pass; a touch while falling changes nothing.
        Run(0.6f, vWatchAxe);
        Assert.InRange(vLava.transform.position.y, 4.5f, 5f);
        Assert.InRange(vFalling.platform.position.y, 1.5f, 3.5f);
        vFalling.StartFalling();
        Run(1f, vWatchAxe);
        Assert.Equal(-5f, vLava.transform.position.y, 3);
        Assert.Single(RuntimeManager.played.FindAll(pPath => pPath == "event:/Ambiant/lava ball"));
        Assert.InRange(vFalling.platform.position.y, -0.2f, 0.2f);

        Run(0.6f, vWatchAxe);
        Assert.Equal(new Vector3(0f, 5f, 40f), vFalling.platform.position);
        // The axe swung 45 degrees to either side.
        Assert.Equal(-0.707f, vLeft, 2);
        Assert.Equal(0.707f, vRight, 2);
    }

    [Fact]
    public void AnAxeSwingsFromItsOwnStartInTheHubButInARaceOnlyFromTheCountdown()
    {
        EnterHub();
        RotatingAxe vAxe = Scenes.Add<RotatingAxe>("Axe");
        Run(0.5f);
        Assert.True(Quaternion.Angle(Quaternion.identity, vAxe.transform.rotation) > 1f);

        SonicManager.instance.LoadRace("GreenHill");
        RunUntil(() => Scene == "GreenHill" && SonicManager.instance != null);
        Run(0.1f);
        vAxe = Scenes.Add<RotatingAxe>("Axe");
        Run(1f);
        Assert.Equal(Quaternion.identity, vAxe.transform.rotation);

        Player.StartCountdown();
        Run(0.5f);
        Assert.True(Quaternion.Angle(Quaternion.identity, vAxe.transform.rotation) > 1f);
    }

    private static void Run(float pSeconds, Action pWatch)
    {
        for (int i = Mathf.RoundToInt(pSeconds / Engine.FrameDuration); i > 0; i--)
        {
            Engine.Step();
            pWatch();
        }
    }

    /// <summary>The longest move pBody makes in one frame over pSeconds, from the next frame on.</summary>
    private static float LongestStep(GameObject pBody, float pSeconds)
    {
        Engine.Step();
        Vector3 vLast = pBody.transform.position;
        float vLongest = 0f;
        Run(pSeconds, () =>
        {
            vLongest = Mathf.Max(vLongest, Vector3.Distance(vLast, pBody.transform.position));
            vLast = pBody.transform.position;
        });
        return vLongest;
    }

    private static int Count(string pName) => Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), pItem => pItem.name == pName).Length;

    private static GameObject Body(Enemy pEnemy) => ((dynamic)pEnemy).enemy;

    /// <summary>An enemy as a level holds it: a networked root, the body child players hit, its held effects.</summary>
    private static T MakeEnemy<T>(Vector3 pPosition) where T : Enemy
    {
        GameObject vRoot = Scenes.Make(typeof(T).Name, null, true, typeof(PhotonView));
        vRoot.transform.position = pPosition;
        GameObject vBody = Scenes.Make("Body", vRoot.transform, true, typeof(EnemyCollision));
        vBody.tag = "Enemy";
        GameObject vRespawnFX = Scenes.Prefab("RespawnFX");
        EnemyRespawnFX vEffect = vRespawnFX.AddComponent<EnemyRespawnFX>();
        vEffect.spawnSphere = Scenes.Make("Sphere", vRespawnFX.transform, false);
        Scenes.AddRenderer(vEffect.spawnSphere);
        vEffect.spawnParticles = Scenes.Add<ParticleSystem>("Particles", vRespawnFX.transform);

        dynamic vEnemy = vRoot.AddComponent<T>();
        vEnemy.enemy = vBody;
        vEnemy.deathFX = Scenes.Prefab("DeathFX");
        vEnemy.respawnFX = vRespawnFX;
        vEnemy.respawnDuration = 1f;
        return vEnemy;
    }

    private static EnemyMoving MakeMoving(params Vector3[] pPath)
    {
        EnemyMoving vMoving = MakeEnemy<EnemyMoving>(Vector3.zero);
        vMoving.pathRoot = Scenes.Make("Path").transform;
        foreach (Vector3 vPoint in pPath) Scenes.Make("Point", vMoving.pathRoot).transform.position = vPoint;
        return vMoving;
    }

    private static EnemyHiwatt MakeHiwatt()
    {
        EnemyHiwatt vHiwatt = MakeEnemy<EnemyHiwatt>(new Vector3(0f, 0f, 50f));
        vHiwatt.durationBetweenAttacks = 1f;
        vHiwatt.attackDuration = 1f;
        vHiwatt.enemyRenderer = Scenes.AddRenderer(vHiwatt.enemy, 2);
        vHiwatt.lightningParticles = Scenes.Add<ParticleSystem>("Lightning", vHiwatt.enemy.transform);
        return vHiwatt;
    }

    /// <summary>A robot facing +z, with a detector 30 units wide around it and a held rocket.</summary>
    private static T MakeRobot<T>(Vector3 pPosition) where T : Enemy
    {
        dynamic vRobot = MakeEnemy<T>(pPosition);
        GameObject vBody = vRobot.enemy;
        vBody.AddComponent<Animator>();
        Transform vArms = Scenes.Make("Arms", vBody.transform).transform;
        vRobot.rocketArms = vArms;
        vRobot.rocketSpawnTransform = Scenes.Make("RocketSpawn", vArms).transform;
        vRobot.spawnFX = Scenes.Add<ParticleSystem>("ChargeFX", vBody.transform);
        vRobot.rockerPrefab = Scenes.Prefab("Rocket");
        vRobot.durationBetweenShoot = 0.5f;
        vRobot.rotateSpeed = 90f;
        if (vRobot is FlyEggRobot) vRobot.rocketArmsRef = Scenes.Make("ArmsRef", vBody.transform).transform;

        GameObject vDetector = Scenes.Make("Detector");
        vDetector.transform.position = pPosition;
        Scenes.AddBox(vDetector, Vector3.one * 30f, default, true);
        vDetector.AddComponent<EnemyDetector>().enemy = vRobot;
        return vRobot;
    }
}
