/*
 * Checks rings, dropped rings and checkpoints through simulated frames. Each test holds or presses
 * player input, runs frames until the player has passed a given z, and then reads the ring counter
 * text, the FMOD events played, the renderer emission colours and the number of ring-burst
 * particle objects in the scene.
 */
using System.Linq;
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class CollectibleTests : GameTest
{
    [Fact]
    public void TouchingACheckpointLightsOnlyThatOneAndHardRespawnResetsThemAll()
    {
        EnterRace();
        SonicManager.instance.checkpointManager.checkpointActiveColor = Color.yellow;
        Renderer vFirst = LevelTests.AddCheckpoint(3f);
        Renderer vSecond = LevelTests.AddCheckpoint(9f);
        Run(3.5f);
        Hold("Vertical", 1f);
        RunUntil(() => Player.transform.position.z > 5f);
        // Each checkpoint renderer has three materials; when a checkpoint is lit, the first and
        // third glow yellow and the middle one stays black.
        Assert.Equal(new[] { Color.yellow, Color.black, Color.yellow }, Emission(vFirst));
        Assert.Equal(new[] { Color.black, Color.black, Color.black }, Emission(vSecond));
        Assert.Contains("event:/Ambiant/Checkpoint", RuntimeManager.played);

        RunUntil(() => Player.transform.position.z > 11f);
        // Passing the second checkpoint turns the first one off again, so only the last one
        // touched stays lit.
        Assert.Equal(new[] { Color.black, Color.black, Color.black }, Emission(vFirst));
        Assert.Equal(new[] { Color.yellow, Color.black, Color.yellow }, Emission(vSecond));

        Player.GetComponent<PlayerInput>().Press("HardRespawn");
        Engine.Step();
        // HardRespawn turns every material of both checkpoints black.
        Assert.All(Emission(vFirst).Concat(Emission(vSecond)), c => Assert.Equal(Color.black, c));
    }

    [Fact]
    public void ATakenRingHidesForTenSecondsThenReturns()
    {
        EnterHub();
        NormalRing vRing = Find<NormalRing>();
        Hold("Vertical", 1f);
        RunUntil(() => Player.transform.position.z > 8f);
        Hold("Vertical", 0f);
        Assert.False(vRing.ringMesh.activeSelf);
        Assert.False(vRing.GetComponent<Collider>().enabled);
        Assert.Equal(1, Bursts());
        Assert.Equal("1", Find<UIManager>().ringText.text);
        Assert.Contains("event:/Character/ring pickup", RuntimeManager.played);

        // At 9 s the ring is still hidden; by 10.2 s it is back, which puts its return at about 10
        // s.
        Run(9f);
        Assert.False(vRing.ringMesh.activeSelf);
        Run(1.2f);
        Assert.True(vRing.ringMesh.activeSelf);
        Assert.True(vRing.GetComponent<Collider>().enabled);
        // Its return spawns a second burst while the counter stays at 1, so a ring that reappears
        // adds nothing.
        Assert.Equal(2, Bursts());
        Assert.Equal("1", Find<UIManager>().ringText.text);
    }

    [Fact]
    public void ABoostRingBlinksAndExpiresAndADroppedRingTakenBurstsAndGoes()
    {
        // The random state is seeded so that each run drops the ring in the same way.
        Random.InitState(1);
        EnterHub();
        Hold("Vertical", 1f);
        RunUntil(() => Player.transform.position.z > 8f);
        Hold("Accelerate", 1f);
        Hold("Boost", 1f);
        RunUntil(() => Find<DamageRing>() != null, 1f);
        Hold("Accelerate", 0f);
        Hold("Boost", 0f);
        DamageRing vDropped = Find<DamageRing>();
        // Boosting with one ring drops it, which brings the counter to 0 and spawns a DamageRing.
        Assert.Equal("0", Find<UIManager>().ringText.text);

        int vToggles = 0;
        for (int i = 0; i < 60; i++)
        {
            bool vShown = vDropped.ringVisual.activeSelf;
            Engine.Step();
            if (vShown != vDropped.ringVisual.activeSelf) vToggles++;
        }
        // Over 60 frames the dropped ring's visual must switch on or off between 6 and 10 times,
        // which shows it blinking.
        Assert.InRange(vToggles, 6, 10);
        Run(1.8f);
        Assert.True(vDropped != null);
        Run(0.3f);
        // The dropped ring still exists 1.8 s later and is gone 0.3 s after that.
        Assert.True(vDropped == null);

        // A ring spawned right on the player is taken in a single frame; the check uses == null
        // because Unity's equality reports a destroyed object as null.
        DamageRing vTaken = PhotonNetwork.Instantiate("Collectibles/RingPhysic", Player.transform.position, Quaternion.identity).GetComponent<DamageRing>();
        Engine.Step();
        Assert.True(vTaken == null);
        Assert.Equal(2, Bursts());
        Assert.Equal("1", Find<UIManager>().ringText.text);
    }

    [Fact]
    public void AnotherClientsRingNeitherExpiresNorGoesHereWhenTaken()
    {
        EnterOnlineHub();
        GameObject vPrefab = Resources.Load<GameObject>("Collectibles/RingPhysic");
        // Actor number 2 makes the ring belong to another client.
        vPrefab.GetComponent<PhotonView>().OwnerActorNr = 2;
        GameObject vRing = Object.Instantiate(vPrefab, Player.transform.position, Quaternion.identity);
        Engine.Step();
        Assert.Equal(1, Bursts());
        Assert.Equal("1", Find<UIManager>().ringText.text);
        Run(3.5f);
        // The pickup still counts and bursts here, but 3.5 s later the object is still present, so
        // it neither expired nor was removed on this client.
        Assert.True(vRing != null);
    }

    /// <summary>
    /// Reads the _EmissionColor of each material, in the renderer's material order.
    /// </summary>
    private static Color[] Emission(Renderer pRenderer) => pRenderer.materials.Select(m => m.GetColor("_EmissionColor")).ToArray();

    /// <summary>
    /// Counts the ring-burst objects that still exist in the scene, so each count includes every
    /// burst that has not yet been removed.
    /// </summary>
    private static int Bursts() => Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name == "RingParticles(Clone)");
}
