/*
 * Builds each scene's objects in code as the scene manager reports the scene loaded, and keeps the
 * prefabs the game spawns by path. Install must run before the first scene loads: it registers the
 * prefabs once, then picks a builder by scene name. The builders share small helpers that make
 * objects, buttons, boxes and blank renderers. Most root objects are made inactive, wired to their
 * parts, then activated, so the components' Awake and Start see every reference already set.
 */
using System;
using Cinemachine;
using FMODUnity;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The engine's part: builds in code the objects of each scene the game loads, when the stand-in
/// engine loads it, and holds the prefabs the game spawns. Art is left blank.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Ground is put on this layer, and HoldPlayer turns it into a mask for the controller.
    /// </summary>
    public const int TerrainLayer = 8;
    public const int PlayerLayer = 9;

    /// <summary>
    /// Set by HoldPrefabs and handed to every ring, both the held ones and the one each level
    /// builds, so HoldPrefabs must run before any level is built.
    /// </summary>
    private static GameObject _ringParticles;

    /// <summary>Holds the prefabs and builds each scene as it loads.</summary>
    public static void Install()
    {
        HoldPrefabs();
        // Runs for every scene load, including additive ones, so each load builds a fresh set of
        // objects.
        SceneManager.sceneLoaded += (pScene, pMode) =>
        {
            switch (pScene.name)
            {
                case "Loading":
                    BuildLoading();
                    break;
                case "Launcher":
                    BuildLauncher();
                    break;
                case "Hub":
                    BuildLevel(false);
                    break;
                // Any scene name other than the three above, such as the GreenHill button's, gets
                // a racing level.
                default:
                    // The races, which the Hub's map menu loads.
                    BuildLevel(true);
                    break;
            }
        };
    }

    /// <summary>
    /// pComponents go to the GameObject constructor, so they exist before SetActive runs. An
    /// inactive object made here has its components wait for activation before Awake.
    /// </summary>
    public static GameObject Make(string pName, Transform pParent = null, bool pActive = true, params Type[] pComponents)
    {
        GameObject vObject = new GameObject(pName, pComponents);
        // The false keeps the local position, rotation and scale instead of preserving world
        // values, so children sit at their parent's origin.
        if (pParent != null) vObject.transform.SetParent(pParent, false);
        vObject.SetActive(pActive);
        return vObject;
    }

    public static T Add<T>(string pName, Transform pParent = null, bool pActive = true) where T : Component
    {
        return Make(pName, pParent, pActive).AddComponent<T>();
    }

    public static GameObject Prefab(string pName, string pPath = null)
    {
        return Resources.Hold(new GameObject(pName), pPath);
    }

    public static Material BlankMaterial(string pName)
    {
        return new Material { name = pName };
    }

    public static Renderer AddRenderer(GameObject pObject, int pMaterialCount = 1)
    {
        Renderer vRenderer = pObject.AddComponent<Renderer>();
        // Fills each slot with a blank material named after the object and its index, e.g.
        // "NormalMesh0".
        vRenderer.sharedMaterials = new Material[pMaterialCount];
        for (int i = 0; i < pMaterialCount; i++) vRenderer.sharedMaterials[i] = BlankMaterial(pObject.name + i);
        return vRenderer;
    }

    public static BoxCollider AddBox(GameObject pObject, Vector3 pSize, Vector3 pCenter = default, bool pIsTrigger = false)
    {
        BoxCollider vCollider = pObject.AddComponent<BoxCollider>();
        vCollider.size = pSize;
        vCollider.center = pCenter;
        vCollider.isTrigger = pIsTrigger;
        return vCollider;
    }

    public static EventSystem BuildEventSystem()
    {
        // The UI input module goes on before the EventSystem component, on one object, because
        // Program presses submit through it via EventSystem.current.
        GameObject vObject = Make("EventSystem");
        vObject.AddComponent<InputSystemUIInputModule>();
        return vObject.AddComponent<EventSystem>();
    }

    public static Button MakeButton(string pName, Transform pParent, UnityAction pOnClick)
    {
        Button vButton = Add<Button>(pName, pParent);
        if (pOnClick != null) vButton.onClick.AddListener(pOnClick);
        return vButton;
    }

    private static void HoldPrefabs()
    {
        // One particle prefab shared by all rings, held without a path.
        _ringParticles = Prefab("RingParticles");
        _ringParticles.AddComponent<ParticleSystem>();

        // Substring(13) drops the 13 characters of "Collectibles/", so "Collectibles/RingBoost"
        // becomes a prefab named "RingBoost", registered under its full path.
        foreach (string vPath in new[] { "Collectibles/RingBoost", "Collectibles/RingPhysic" })
        {
            GameObject vRing = Prefab(vPath.Substring(13), vPath);
            vRing.tag = "Collectible";
            AddBox(vRing, Vector3.one, default, true);
            vRing.AddComponent<Rigidbody>();
            vRing.AddComponent<PhotonView>();
            DamageRing vDamageRing = vRing.AddComponent<DamageRing>();
            vDamageRing.ringVisual = Make("Visual", vRing.transform);
            vDamageRing.ringParticlePrefab = _ringParticles;
        }

        // One prefab per CharacterSelected member, so SonicManager's Instantiate of "Characters/"
        // plus the selected member always finds one. A new member gets its prefab here without
        // other changes.
        foreach (PlayerSettings.CharacterSelected vCharacter in Enum.GetValues(typeof(PlayerSettings.CharacterSelected)))
        {
            HoldPlayer(vCharacter.ToString());
        }
    }

    private static void HoldPlayer(string pCharacter)
    {
        GameObject vPlayer = Prefab(pCharacter, "Characters/" + pCharacter);
        vPlayer.tag = "Player";
        // The player layer is kept apart from TerrainLayer, so the controller's terrain mask does
        // not pick up the player itself.
        vPlayer.layer = PlayerLayer;
        vPlayer.AddComponent<PhotonView>();
        vPlayer.AddComponent<Rigidbody>().useGravity = false;
        // A unit box centred 0.5 up spans y 0 to 1, so its bottom sits at the player's origin.
        AddBox(vPlayer, Vector3.one, new Vector3(0f, 0.5f, 0f));
        vPlayer.AddComponent<PlayerInput>();
        vPlayer.AddComponent<Animator>();

        SonicController vController = vPlayer.AddComponent<SonicController>();
        vController.animator = vPlayer.GetComponent<Animator>();
        vController.sonicNormalMesh = Make("NormalMesh", vPlayer.transform);
        vController.bodyParts = new[] { AddRenderer(vController.sonicNormalMesh) };
        // The ball mesh and the trail start hidden; the normal mesh is the one shown, and its
        // renderer is the only body part.
        vController.sonicBallMesh = Make("BallMesh", vPlayer.transform, false);
        AddRenderer(vController.sonicBallMesh);
        vController.hurtMaterial = BlankMaterial("Hurt");
        vController.trail = Make("Trail", vPlayer.transform, false);
        vController.driftParticles = Add<ParticleSystem>("DriftParticles", vPlayer.transform);
        vController.groundParticles = Add<ParticleSystem>("GroundParticles", vPlayer.transform);
        vController.aimParticles = Add<ParticleSystem>("AimParticles", vPlayer.transform);
        vController.attackParticles = Add<ParticleSystem>("AttackParticles", vPlayer.transform);
        vController.bounceParticles = Add<ParticleSystem>("BounceParticles", vPlayer.transform);
        vController.bumperParticles = Prefab("BumperParticles");
        vController.boostFX = AddRenderer(Make("BoostFX", vPlayer.transform));
        vController.speedEmitter = Add<StudioEventEmitter>("SpeedEmitter", vPlayer.transform);
        vController.cameraTarget = Make("CameraTarget", vPlayer.transform).transform;
        vController.collisionPoint = Make("CollisionPoint", vPlayer.transform).transform;
        // 1 << 8 is 256, a mask with only the Ground's layer set; nonTerrainLayer 0 is an empty
        // mask.
        vController.terrainLayer = 1 << TerrainLayer;
        vController.nonTerrainLayer = 0;
        vController.speedMin = 500f;
        vController.speedMax = 1500f;
        // A jump must clear the 0.7 ground ray in one step, and the fall term needs a positive gravity.
        vController.jumpMax = 2000f;
        vController.gravity = 300f;
        // Both curves pass through their two keys only: jump (0,0) to (1,1), torque (-1,-1) to
        // (1,1).
        vController.jumpCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        vController.torqueCurve = new AnimationCurve(new Keyframe(-1f, -1f), new Keyframe(1f, 1f));
    }

    private static void BuildLoading()
    {
        BuildEventSystem();
        // Stays inactive until its video and canvas are set, then is activated last.
        Loading vLoading = Make("Loading", null, false).AddComponent<Loading>();
        vLoading.splashVideo = Make("SplashVideo", null, false);
        vLoading.videoPlayer = vLoading.splashVideo.AddComponent<VideoPlayer>();
        vLoading.videoPlayer.clipLength = 3f;
        vLoading.canvasGroup = Add<CanvasGroup>("Canvas", null, false);
        // The canvas starts fully transparent.
        vLoading.canvasGroup.alpha = 0f;
        vLoading.gameObject.SetActive(true);
    }

    private static void BuildLauncher()
    {
        EventSystem vEventSystem = BuildEventSystem();
        // The menu's components wake only at the end, once every menu, button and the launcher are
        // attached.
        GameObject vMenuObject = Make("Menu", null, false);
        vMenuObject.AddComponent<PlayerInput>();
        MenuScript vMenu = vMenuObject.AddComponent<MenuScript>();
        vMenu.eventSystem = vEventSystem;
        vMenu.musicEmitter = Add<StudioEventEmitter>("Music");
        vMenu.musicEmitter.Event = "event:/Music/menu";
        // Program waits on objects named "Disclaimer" and "Title", so these names must stay.
        vMenu.disclaimer = Make("Disclaimer", null, false);
        vMenu.introVideo = Make("IntroVideo", null, false);
        vMenu.videoPlayer = vMenu.introVideo.AddComponent<VideoPlayer>();
        vMenu.videoPlayer.clipLength = 4f;

        vMenu.startMenu = Make("StartMenu", null, false, typeof(Animator));
        vMenu.sonicTitle = Make("Title", vMenu.startMenu.transform, false);
        vMenu.revertTitle = Make("RevertTitle", vMenu.startMenu.transform, false);
        // Order matters: the start menu selects its first button, so TimeAttack must lead this
        // array.
        vMenu.startMenuButtons = new[]
        {
            MakeButton("TimeAttack", vMenu.startMenu.transform, vMenu.TimeAttack),
            MakeButton("Online", vMenu.startMenu.transform, vMenu.RaceOnline),
            MakeButton("Settings", vMenu.startMenu.transform, vMenu.Settings),
            MakeButton("Quit", vMenu.startMenu.transform, vMenu.Quit)
        };
        // The settings menu is its own scene object, left an empty placeholder here.
        vMenu.settingMenu = Make("SettingMenu", null, false);

        vMenu.connectMenu = Make("ConnectMenu", null, false, typeof(Animator));
        vMenu.connectText = Add<TMP_Text>("ConnectText", vMenu.connectMenu.transform);

        vMenu.chooseMenu = Make("ChooseMenu", null, false, typeof(Animator));
        vMenu.chooseMenuButtons = new[]
        {
            MakeButton("Create", vMenu.chooseMenu.transform, vMenu.GoToCreateRoom),
            MakeButton("Join", vMenu.chooseMenu.transform, vMenu.GoToJoin),
            MakeButton("Back", vMenu.chooseMenu.transform, vMenu.BackToStartMenu)
        };

        vMenu.createMenu = Make("CreateMenu", null, false, typeof(Animator));
        vMenu.createMenuButtons = new[]
        {
            MakeButton("Create", vMenu.createMenu.transform, vMenu.CreateRoom),
            MakeButton("Back", vMenu.createMenu.transform, vMenu.BackToChooseMenu)
        };

        vMenu.joinMenu = Make("JoinMenu", null, false, typeof(Animator));
        JoinMenuButtonSelect vJoinList = vMenu.joinMenu.AddComponent<JoinMenuButtonSelect>();
        vMenu.joinMenuButtons = new[] { MakeButton("Back", vMenu.joinMenu.transform, vMenu.JoinToChooseMenu) };
        vJoinList.menu = vMenu;
        vJoinList.scrollRect = Add<ScrollRect>("Scroll", vMenu.joinMenu.transform);
        vJoinList.backButton = vMenu.joinMenuButtons[0];
        vJoinList.emptyText = Make("EmptyText", vMenu.joinMenu.transform);
        // Making the object with a RectTransform lets the cast succeed. SonicLauncher fills this
        // Content with one room button per listed room and clears it on each update.
        vJoinList.contentRectTransform = (RectTransform)Make("Content", vJoinList.scrollRect.transform, true, typeof(RectTransform)).transform;

        vMenu.fadeIn = Add<Image>("FadeIn");
        // Transparent at start, so the fade image does not cover the menu.
        vMenu.fadeIn.color = Color.clear;

        SonicLauncher vLauncher = Add<SonicLauncher>("Launcher");
        vLauncher.menu = vMenu;
        vLauncher.joinMenu = vJoinList;
        // The room button prefab gets a Button and a UIRoomButton with both texts, since
        // SonicLauncher calls SetRoom on each copy it makes.
        vLauncher.roomButtonPrefab = Prefab("RoomButton");
        vLauncher.roomButtonPrefab.AddComponent<Button>();
        UIRoomButton vRoomButton = vLauncher.roomButtonPrefab.AddComponent<UIRoomButton>();
        vRoomButton.roomNameText = Add<TMP_Text>("Name", vLauncher.roomButtonPrefab.transform);
        vRoomButton.roomPlayerText = Add<TMP_Text>("Players", vLauncher.roomButtonPrefab.transform);
        vMenu.launcher = vLauncher;
        vMenuObject.SetActive(true);
    }

    private static void BuildLevel(bool pIsRacing)
    {
        BuildEventSystem();
        // Inactive until the end, because SonicManager.Start reads the camera, UI and map menu
        // references set below.
        SonicManager vManager = Make("SonicManager", null, false).AddComponent<SonicManager>();
        vManager.isRacing = pIsRacing;
        // spawnPosition is left at zero, so the player spawns at the origin, its box bottom on the
        // ground's top face.
        vManager.spawnRotation = Quaternion.identity;

        CameraManager vCameras = Add<CameraManager>("Cameras");
        vCameras.camera = Add<Camera>("MainCamera").transform;
        vCameras.normalCamera = Add<CinemachineFreeLook>("NormalCamera");
        vCameras.speedCamera = Add<CinemachineVirtualCamera>("SpeedCamera", null, false);
        vCameras.speedCamera.gameObject.AddComponent<CinemachineTransposer>();
        vCameras.aimCamera = Add<CinemachineVirtualCamera>("AimCamera", null, false);
        vCameras.cameraDirection = Make("CameraDirection").transform;
        vCameras.speedParticles = Add<ParticleSystem>("SpeedParticles");
        vManager.cameraManager = vCameras;

        UIManager vUI = Add<UIManager>("HUD");
        vUI.speedText = Add<TMP_Text>("Speed", vUI.transform);
        vUI.ringText = Add<TMP_Text>("Rings", vUI.transform);
        vUI.timerText = Add<TMP_Text>("Timer", vUI.transform);
        vUI.bestTimeText = Add<TMP_Text>("BestTime", vUI.transform);
        // The countdown text and the fade start hidden, and UIManager activates them when a
        // countdown or fade begins.
        vUI.countdownText = Add<TMP_Text>("Countdown", vUI.transform, false);
        vUI.aim = Make("Aim", vUI.transform, false);
        vUI.aimImage = Add<Image>("AimImage", vUI.aim.transform);
        vUI.aimTimerImage = Add<Image>("AimTimer", vUI.aim.transform);
        vUI.resultsPanel = Make("Results", vUI.transform, false);
        vUI.resultsText = Add<TMP_Text>("ResultsText", vUI.resultsPanel.transform);
        vUI.fade = Add<Image>("Fade", vUI.transform, false);
        vManager.uiManager = vUI;

        vManager.checkpointManager = Add<CheckpointManager>("Checkpoints");

        GameObject vGround = Make("Ground");
        vGround.layer = TerrainLayer;
        // A 1-high box centred at y -0.5 spans y -1 to 0, so the ground's top is at y 0 and it
        // reaches 200 out from the origin each way.
        vGround.transform.position = new Vector3(0f, -0.5f, 0f);
        AddBox(vGround, new Vector3(400f, 1f, 400f));

        GameObject vRing = Make("Ring", null, false);
        vRing.tag = "Collectible";
        // A unit box at y 0.5 spans y 0 to 1, resting on the ground, 6 units along z from the
        // spawn point.
        vRing.transform.position = new Vector3(0f, 0.5f, 6f);
        AddBox(vRing, Vector3.one, default, true);
        vRing.AddComponent<PhotonView>();
        NormalRing vNormalRing = vRing.AddComponent<NormalRing>();
        vNormalRing.ringMesh = Make("RingMesh", vRing.transform);
        vNormalRing.ringParticlesPrefab = _ringParticles;
        vRing.SetActive(true);

        // Must run before the manager activates, since SonicManager.Start calls SetMasterClient on
        // the map buttons set there.
        BuildPauseMenu(vManager);
        vManager.gameObject.SetActive(true);
    }

    private static void BuildPauseMenu(SonicManager pManager)
    {
        GameObject vObject = Make("PauseMenu", null, false);
        vObject.AddComponent<PlayerInput>();
        PauseMenu vPause = vObject.AddComponent<PauseMenu>();
        vPause.mapSelectHint = Make("MapSelectHint", vObject.transform);
        vPause.pauseMenu = Make("Pause", vObject.transform, false, typeof(Animator));
        vPause.pauseMenuInitButton01 = MakeButton("Map", vPause.pauseMenu.transform, vPause.GoToMapMenu);
        vPause.pauseMenuInitButton02 = MakeButton("Character", vPause.pauseMenu.transform, vPause.GoToCharacterMenu);
        vPause.pauseMenuInitButton03 = MakeButton("Resume", vPause.pauseMenu.transform, vPause.Resume);
        vPause.mapMenu = Make("MapMenu", vObject.transform, false, typeof(Animator));
        // The lambdas capture vPause, so each button calls this scene's pause menu.
        vPause.mapMenuInitButton = MakeButton("GreenHill", vPause.mapMenu.transform, () => vPause.LoadRace("GreenHill"));
        pManager.mapSelectionButtons = vPause.mapMenu.AddComponent<MenuMapSelectionButtons>();
        pManager.mapSelectionButtons.hubButtonsRoot = Make("HubButtons", vPause.mapMenu.transform, false);
        vPause.characterMenu = Make("CharacterMenu", vObject.transform, false, typeof(Animator));
        // Index 0 is the first CharacterSelected member, Blue.
        vPause.characterMenuInitButton = MakeButton("Character0", vPause.characterMenu.transform, () => vPause.LoadCharacter(0));
        vPause.tutorialMenu = Make("TutorialMenu", vObject.transform, false, typeof(Animator));
        vPause.tutorialMenuInitButton = MakeButton("Back", vPause.tutorialMenu.transform, vPause.FromTutorialToPause);
        vPause.settingsMenu = Make("SettingsMenu", vObject.transform, false);
        // The background starts hidden, and the pause menu's object wakes only once every submenu
        // is attached.
        vPause.background = Add<Image>("Background", vObject.transform, false);
        vObject.SetActive(true);
    }
}
