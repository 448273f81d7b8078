/*
 * Checks that a level scene loaded directly, with a QuickLauncher added as the scene loads, sets
 * Photon to offline mode inside a room, spawns the chosen character and lets the level's moving
 * objects run.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class QuickLauncherTests : GameTest
{
    [Fact]
    public void ALevelStartedDirectlyMakesALocalRoomWithTheChosenCharacterAndStartsItsMovingObjects()
    {
        // The handler assigns the axe during the load, so the assertions after Load can reach it.
        RotatingAxe vAxe = null;
        // After Scenes.Install's handler, as a QuickLauncher placed in the level's scene.
        SceneManager.sceneLoaded += (pScene, pMode) =>
        {
            Scenes.Add<QuickLauncher>("QuickLauncher").characterSelect = PlayerSettings.CharacterSelected.Yellow;
            vAxe = Scenes.Add<RotatingAxe>("Axe");
        };
        Load("GreenHill");
        Assert.True(PhotonNetwork.OfflineMode);
        Assert.True(PhotonNetwork.InRoom);
        Assert.False(SonicManager.instance.isRacing);

        // One frame runs before the character checks because the test expects the player to spawn
        // during the scene's first update, not during the load.
        Engine.Step();
        Assert.Equal(PlayerSettings.CharacterSelected.Yellow, PlayerSettings.characterSelected);
        Assert.Equal("Yellow(Clone)", SonicController.LocalPlayerInstance.name);
        // After 0.3 s of running, the axe must have turned away from its identity rotation.
        Run(0.3f);
        Assert.True(vAxe.transform.rotation != Quaternion.identity);
    }
}
