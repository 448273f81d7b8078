/*
 * Drives one networked player character. The owning client reads input each frame and builds each
 * physics step's motion from separate speed, turning, drift, jump and gravity, bumper and
 * homing-attack parts, then writes it to the Rigidbody. Remote copies only receive a few state
 * values through OnPhotonSerializeView and use them to animate and play sounds. Motion parts are
 * summed into _moveDirection and _moveRotation by AddVelocity and AddTorque after ResetDirection
 * clears them, and ApplyVelocity and ApplyTorque write the sums, so any new part must be added
 * between those calls. Level flow (countdown, checkpoints, respawns, best times in PlayerPrefs,
 * results) and visual toggles reach other clients through PunRPC methods.
 */
using System.Collections;
using FMOD.Studio;
using FMODUnity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Cinemachine;
using UnityEngine.Rendering;

/// <summary>
/// Implements IPunObservable so Photon can stream the eight state values in OnPhotonSerializeView.
/// Each instance is kept across scene loads, so per-level state must be reset through SetManager,
/// Respawn or HardRespawn rather than by reloading.
/// </summary>
public class SonicController : MonoBehaviour, IPunObservable
{
    /// <summary>
    /// Set in Awake only by the instance whose PhotonView is owned here. The broadcast Cmd methods
    /// use it to reach this client's own character, whichever character's view carried the RPC.
    /// </summary>
    public static GameObject LocalPlayerInstance;
    private string _playerName;
    private int _playerNumber;
    private Color _playerColor;
    /// <summary>
    /// Written through the buffered CmdIsReady RPC, so clients that join later still receive the
    /// latest value. CmdAddResults clears it on every client.
    /// </summary>
    [HideInInspector] public bool isReady = false;
    /// <summary>
    /// Set on every client by CmdAddResults and cleared by HardRespawn. When true while hasStarted
    /// is false, OnRespawn and OnHardRespawn ignore input.
    /// </summary>
    [HideInInspector] public bool hasFinished = false;
    [HideInInspector] public bool hasStarted = false;
    /// <summary>
    /// Counts up in Update only while not in countdown, ready, started and not finished. This is
    /// the value compared and saved as a best time.
    /// </summary>
    private float _timer = 0f;
    /// <summary>
    /// -1 means no recorded time for the current level. OnTriggerEnter treats any value at or below
    /// zero as no record.
    /// </summary>
    [HideInInspector] public float bestTime = -1f;
    private bool _isInCountdown;
    /// <summary>
    /// The current respawn point, moved by checkpoints and RecoverLastCharacterData. _initPosition
    /// below keeps the level start that HardRespawn returns to.
    /// </summary>
    private Vector3 _spawnPosition = new Vector3();
    private Quaternion _spawnRotation = new Quaternion();
    private Vector3 _initPosition = new Vector3();
    private Quaternion _initRotation = new Quaternion();

    private SonicManager _manager;
    private CheckpointManager _checkpointManager;
    private UIManager _uiManager;
    private CameraManager _cameraManager;

    [Header("Visuals")]
    public Animator animator;
    [Space]
    public GameObject sonicNormalMesh;
    public GameObject sonicBallMesh;
    [Space]
    public Material hurtMaterial;
    public Renderer[] bodyParts;
    private Material _playerMaterial;
    private Material _ballMaterial;
    [Header("FX")]
    public GameObject trail;
    [Space]
    public ParticleSystem driftParticles;
    public ParticleSystem groundParticles;
    [Space]
    public ParticleSystem aimParticles;
    public ParticleSystem attackParticles;
    [Space]
    public ParticleSystem bounceParticles;
    [Space]
    public GameObject bumperParticles;
    [Space]
    public Renderer boostFX;
    /// <summary>
    /// Computed by the owner in ManageVisuals and sent in OnPhotonSerializeView. _boostOpacity then
    /// eases toward 1 or 0 depending on it.
    /// </summary>
    private bool _showBoostFX = false;
    private float _boostOpacity;

    private Transform _bumperTransform;
    private bool _isBumpering;
    private float _bumperForce = 5f;
    private float _bumperDuration = 0.75f;
    /// <summary>
    /// Counts up to _bumperDuration during a bumper launch. Respawn sets it to the full duration so
    /// the next Bumpering call ends the launch.
    /// </summary>
    private float _bumperEllapsed;

    [Header("Sound")]
    public StudioEventEmitter speedEmitter;
    /// <summary>
    /// Created by CmdStartHomingSound and stopped and released by CmdStopHomingSound, separately on
    /// each client.
    /// </summary>
    private EventInstance _homingInstance;

    private int _ringCount;
    /// <summary>
    /// True from the start of TakingDamage until 0.25 s after knockback ends. While it is set,
    /// enemies and traps do no harm and collectibles are not picked up.
    /// </summary>
    private bool _isDamaged;

    [Header("Camera")]
    public Transform cameraTarget;

    [Header("Ground")] 
    public Transform collisionPoint;
    public LayerMask terrainLayer;
    public LayerMask nonTerrainLayer;
    /// <summary>
    /// Grace period after leaving the ground. While _outOfGroundTimer is below it the character can
    /// still jump, keeps aligning to the last ground normal and shows the normal mesh; at or above
    /// it the character is treated as airborne.
    /// </summary>
    public float outOfGroundWaitDuration = 0.5f;

    [Header("Gravity")]
    public float groundStickForce = 10f;
    public float gravity = -15f;

    [Header("Jump")] 
    public AnimationCurve jumpCurve;
    public float jumpMax = 200f;
    /// <summary>
    /// A one-step jump request from OnJumpDown. ManageVerticalForce consumes it and clears it at
    /// its end.
    /// </summary>
    private bool _hasJumped;
    private bool _jumping;
    private bool _inputJump;
    private float _jumpModifier = 1f;
    private float _jumpEllapsedSpeed = 1f;
    /// <summary>
    /// Counts down from 1 after Jump and is the position read on jumpCurve. _jumpModifier scales
    /// the height and shrinks when the button is released early.
    /// </summary>
    private float _jumpEllapsed;
    private float _jump;
    
    /// <summary>
    /// Ground slam state, started by pressing drift while airborne. It raises gravity fifteenfold
    /// until landing.
    /// </summary>
    private bool _bounceDrop;
    /// <summary>
    /// Tracks whether the drift button is already held, so only a fresh press can start a slam.
    /// </summary>
    private bool _inputBounce;

    [Header("Homing attack")] 
    public float homingAttackSpeed = 2000f;
    public float aimSpeedMax = 100f;
    public float aimDuration = 2f;
    public float attackDuration = 0.5f;
    [Space]
    public float waitBeforeHomingAttack = 0.5f;
    private float _homingAttackEllapsed;
    private bool _doingHomingAttack;
    /// <summary>
    /// Limits the homing attack to one per airtime. It is cleared on landing in
    /// ManageVerticalForce, after an enemy bounce and when a bumper launch times out.
    /// </summary>
    private bool _hasDoneHomingAttack;
    private bool _attack = false;
    /// <summary>
    /// Twice the saved aim_sensibility preference. A saved value of 0.5 gives 1.
    /// </summary>
    private float _aimSpeedModifier = 1f;
    private float _aimSpeed;
    private Quaternion _aimRotation;

    [Header("Normal Controls")]
    public float normalSpeedMax = 500f;
    /// <summary>
    /// Progress from 0 to 1 toward normalSpeedMax in walk mode. _normalSpeed is derived from it
    /// each step.
    /// </summary>
    private float _normalSpeedEllapsed;
    private float _normalSpeed;
    private Vector3 _inputDirection = Vector3.zero;
    private Vector3 _normalMoveDirection;
    private Vector3 _rotationDirection;

    [Header("Speed")] 
    public float speedMin = 500f;
    /// <summary>
    /// Scale for most car speed maths. Normal acceleration clamps _speed to it, and boosting aims
    /// for 1.5 times it.
    /// </summary>
    public float speedMax = 50f;
    private bool _isRunning;
    private bool _isBraking;
    private bool _inputBoost;
    private float _speed;
    /// <summary>
    /// While boosting, one ring is spent each time this much fixed time has gathered.
    /// </summary>
    private float _ringDecreaseWait = 0.15f;
    private float _ringDecreaseEllapsed;
    
    [Header("Torque")] 
    public AnimationCurve torqueCurve;
    public float torqueMax = 50f;
    private float _torqueEllapsed;
    private float _torque;
    private Vector3 _torqueVector = Vector3.zero;
    /// <summary>
    /// Gravity accumulator. It grows by gravity each airborne step and is set back to zero on the
    /// ground.
    /// </summary>
    private float _verticalVelocity;
    
    [Header("Drift")] 
    public float driftTorqueCoefficient = 1f;
    public float driftTorqueMax = 2f;
    private bool _isDrifting;
    private bool _inputDrift;
    private float _driftSlideEllapsed;
    private float _driftSlide;
    private float _driftEllapsed;
    /// <summary>
    /// Extra yaw added while drifting, on top of _torque. It is applied only on the ground.
    /// </summary>
    private float _drift;

    /// <summary>
    /// Sum of all velocity parts for the current physics step. It is cleared by ResetDirection and
    /// written by ApplyVelocity.
    /// </summary>
    private Vector3 _moveDirection = Vector3.zero;
    /// <summary>
    /// Sum of yaw parts in degrees per second for the current step. It is written by ApplyTorque.
    /// </summary>
    private Vector3 _moveRotation = Vector3.zero;
    private Vector3 _groundNormal = Vector3.zero;
    /// <summary>
    /// Kept after leaving the ground so the body can keep aligning to the last surface during the
    /// grace period.
    /// </summary>
    private Vector3 _lastGroundNormal = Vector3.zero;
    private Vector3 _movingPlatformVelocity = Vector3.zero;
    private Rigidbody _rigidbody;
    private bool _grounded;
    /// <summary>
    /// Time since the character was last grounded. Jump and InitBumper set it straight to
    /// outOfGroundWaitDuration to mark the character airborne at once.
    /// </summary>
    private float _outOfGroundTimer;
    /// <summary>
    /// Average contact normal from OnCollisionStay. At high speed the first ground ray is cast
    /// against it, so walls and loops can count as ground.
    /// </summary>
    private Vector3 _collisionPointsNormal;
    private Rigidbody _movingPlatformRigidbody;

    /// <summary>
    /// Gates all player-driven movement in FixedUpdate. Damage, bumpers and homing attacks turn it
    /// off for their duration.
    /// </summary>
    private bool _hasControl;
    private float _inputAccelerate;
    private float _inputTurn;
    
    private PhotonView _photonView;
    private PlayerInput _playerInput;

    /// <summary>
    /// Calling Renderer.material makes a per-renderer copy, so the cached materials and later
    /// colour and alpha changes affect only this character. It needs at least one entry in
    /// bodyParts.
    /// </summary>
    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        if (_photonView.IsMine)
        {
            LocalPlayerInstance = gameObject;
        }

        DontDestroyOnLoad(gameObject);
        
        // Rigidbody
        _rigidbody = GetComponent<Rigidbody>();
        
        // Material
        _playerMaterial = bodyParts[0].material;
        _ballMaterial = sonicBallMesh.GetComponent<Renderer>().material;
        
        // Player input
        _playerInput = GetComponent<PlayerInput>();
    }

    /// <summary>
    /// Needs _cameraManager, so it can only run after SetManager has cached the managers.
    /// </summary>
    public void UpdateGameplaySettings()
    {
        if(PlayerPrefs.HasKey("aim_sensibility"))
        {
            _aimSpeedModifier = PlayerPrefs.GetFloat("aim_sensibility") * 2;
        }
        
        _cameraManager.UpdateSettings();
    }

    /// <summary>
    /// Motion is cleared before asking the master client to load, because this object survives the
    /// scene change and would otherwise carry its speed into the new level.
    /// </summary>
    public void LoadScene(string pSceneName)
    {
        ResetVelocity();
        _photonView.RPC("CmdLoadScene", RpcTarget.MasterClient, pSceneName);
    }
    
    [PunRPC]
    private void CmdLoadScene(string pSceneName)
    {
        // Runs only on the master client, which receives the RPC sent by LoadScene.
        PhotonNetwork.LoadLevel(pSceneName);
    }

    /// <summary>
    /// Only the owner reads the locally entered name. It is later sent to every client in
    /// ShowResults.
    /// </summary>
    private void Start()
    {
        if (_photonView.IsMine)
        {
            SetUsername();
        }
    }

    public void SetControl(bool pHasControl)
    {
        _hasControl = pHasControl;
    }

    /// <summary>
    /// Every client runs CmdFadeOut and fades its own UI through LocalPlayerInstance, not through
    /// the character that sent the call.
    /// </summary>
    public void FadeOutForEveryone(float pDuration)
    {
        _photonView.RPC("CmdFadeOut", RpcTarget.All, pDuration);
    }
    [PunRPC]
    private void CmdFadeOut(float pDuration)
    {
        LocalPlayerInstance.GetComponent<SonicController>()._uiManager.FadeOut(pDuration);
    }
    
    /// <summary>
    /// Like FadeOutForEveryone, each client starts the countdown on its own local character.
    /// </summary>
    public void StartAllCountdown()
    {
        _photonView.RPC("CmdStartAllCountdown", RpcTarget.All);
    }
    [PunRPC]
    private void CmdStartAllCountdown()
    {
        LocalPlayerInstance.GetComponent<SonicController>().StartCountdown();
    }
    /// <summary>
    /// Also starts every MovingObject in the scene, but only on this client.
    /// </summary>
    public void StartCountdown()
    {
        StartCoroutine(StartingCountdown());
        foreach (MovingObject vMovingObject in FindObjectsOfType<MovingObject>())
        {
            vMovingObject.StartMoving();
        }
    }

    /// <summary>
    /// The _isInCountdown guard stops repeated calls from stacking countdowns. Motion is zeroed and
    /// one vertical step runs, which on the ground clears jump and homing flags. Control and the
    /// timer start only after the UI countdown coroutine finishes.
    /// </summary>
    IEnumerator StartingCountdown()
    {
        if (!_isInCountdown)
        {
            ResetDirection();
            ResetVelocity();
            ManageVerticalForce();
            
            _isInCountdown = true;
            yield return StartCoroutine(_uiManager.StartingCountdown());
            _isInCountdown = false;
            _hasControl = true;
            hasStarted = true;
        }
    }
    
    private void SetUsername()
    {
        _playerName = PlayerSettings.playerName;
    }
    
    /// <summary>
    /// Each known scene name maps to its own PlayerPrefs key. For any other scene, or one with no
    /// key, bestTime stays -1 and the UI is not updated.
    /// </summary>
    private void SetLastBestTime()
    {
        string vScene = SceneManager.GetActiveScene().name;
        // The player outlives scenes, so a level with no saved time must not keep the last one's.
        bestTime = -1f;
        if (vScene == "GreenHill" && PlayerPrefs.HasKey("green_hill_best_time"))
        {
            bestTime = PlayerPrefs.GetFloat("green_hill_best_time");
            _uiManager.SetBestTime(bestTime);
        }
        else if (vScene == "MarbleZone" && PlayerPrefs.HasKey("marble_zone_best_time"))
        {
            bestTime = PlayerPrefs.GetFloat("marble_zone_best_time");
            _uiManager.SetBestTime(bestTime);
        }
        else if (vScene == "CasinoNight" && PlayerPrefs.HasKey("casino_night_best_time"))
        {
            bestTime = PlayerPrefs.GetFloat("casino_night_best_time");
            _uiManager.SetBestTime(bestTime);
        }
        else if (vScene == "EscapeCity" && PlayerPrefs.HasKey("escape_city_best_time"))
        {
            bestTime = PlayerPrefs.GetFloat("escape_city_best_time");
            _uiManager.SetBestTime(bestTime);
        }
    }

    /// <summary>
    /// Stores the local client's Photon actor number. It reads LocalPlayer, not this view's owner.
    /// </summary>
    private void SetPlayerColor()
    {
        _playerNumber = PhotonNetwork.LocalPlayer.ActorNumber;
    }

    /// <summary>
    /// Puts pMaterial on every body-part renderer and pBallMaterial on the ball mesh. DamageColor
    /// switches between hurt and normal materials this way.
    /// </summary>
    private void SetMaterial(Material pMaterial, Material pBallMaterial)
    {
        for (int i = 0; i < bodyParts.Length; i++)
        {
            bodyParts[i].material = pMaterial;
            sonicBallMesh.GetComponent<Renderer>().material = pBallMaterial;
        }
    }

    /// <summary>
    /// Called when a level's SonicManager is ready. The order matters: managers and the camera
    /// target are cached first, then spawn points are taken from the manager and the optional
    /// respawn uses them. After that the best time loads, the timer resets, settings are read (they
    /// need _cameraManager) and readiness is broadcast.
    /// </summary>
    public void SetManager(SonicManager pManager, bool pRespawn = true)
    {
        _manager = pManager;
        _cameraManager = _manager.cameraManager;
        _cameraManager.SetCameraTarget(transform, cameraTarget);
        _uiManager = _manager.uiManager;
        _checkpointManager = _manager.checkpointManager;
        
        _initPosition = _manager.spawnPosition;
        _initRotation = _manager.spawnRotation;
        _spawnPosition = _initPosition;
        _spawnRotation = _initRotation;
        
        if (pRespawn)
        {
            Respawn();
        }

        SetLastBestTime();
        _timer = 0f;
        UpdateGameplaySettings();
        SetReady(true);
    }
    
    public void SetReady(bool pIsReady)
    {
        // Buffered, so clients joining later also run CmdIsReady with the last value.
        _photonView.RPC("CmdIsReady", RpcTarget.AllBuffered, pIsReady);
    }

    [PunRPC]
    private void CmdIsReady(bool pIsReady)
    {
        isReady = pIsReady;
    }
    
    public void SetCheckpointManager(CheckpointManager pCheckpointManager)
    {
        _checkpointManager = pCheckpointManager;
    }

    /// <summary>
    /// The writer and reader must handle the same eight values in the same order and types. Adding
    /// a field means adding it at the same position on both sides. Remote copies feed these values
    /// into ManageAnimation and ManageSounds.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(_speed);
            stream.SendNext(_normalSpeed);
            stream.SendNext(_grounded);
            stream.SendNext(_isRunning);
            stream.SendNext(_isDrifting);
            stream.SendNext(_inputAccelerate);
            stream.SendNext(_inputTurn);
            stream.SendNext(_showBoostFX);
        }
        else
        {
            _speed = (float) stream.ReceiveNext();
            _normalSpeed = (float) stream.ReceiveNext();
            _grounded = (bool) stream.ReceiveNext();
            _isRunning = (bool) stream.ReceiveNext();
            _isDrifting = (bool) stream.ReceiveNext();
            _inputAccelerate = (float) stream.ReceiveNext();
            _inputTurn = (float) stream.ReceiveNext();
            _showBoostFX = (bool) stream.ReceiveNext();
        }
    }

    /// <summary>
    /// Input, the pause override, the timer, UI, camera and visuals run only for the owner.
    /// Animation and sound run on every copy, using its own or received values. The pause block
    /// runs after ManageInputs, so pause always wins over input read this frame.
    /// </summary>
    private void Update()
    {
        if (_photonView.IsMine)
        {
            if (_hasControl && !_isInCountdown && !_manager.isPaused) 
            {
                ManageInputs();
            }

            if (_manager.isPaused)
            {
                _speed = 0f;
                _torque = 0f;
                _normalMoveDirection = Vector3.zero;
                _inputAccelerate = 0f;
                _inputTurn = 0f;
                _inputDrift = false;
            }

            // For example, at 60 frames per second the timer grows by about 0.0167 each frame
            // while all four conditions hold.
            if (!_isInCountdown && isReady && hasStarted && !hasFinished)
            {
                _timer += Time.deltaTime;
            }
            ManageUI();
            ManageCamera();
            ManageVisuals();
        }
        
        ManageAnimation();
        ManageSounds();

        // Toujours respawn le personnage s'il tombe
        if (transform.position.y < -100f)
        {
            Respawn();
        }
    }

    /// <summary>
    /// Ignored on copies not owned here, during the countdown, after finishing before a restart, or
    /// while paused.
    /// </summary>
    public void OnRespawn()
    {
        if (_photonView.IsMine)
        {
            if (!_isInCountdown)
            {
                if (hasFinished && !hasStarted)
                {
                    return;
                }

                if (!_manager.isPaused)
                {
                    Respawn();
                }
            }
        }
    }
    
    /// <summary>
    /// Same gates as OnRespawn, and it only acts in Photon offline mode.
    /// </summary>
    public void OnHardRespawn()
    {
        if (_photonView.IsMine)
        {
            if (!_isInCountdown)
            {
                if (hasFinished && !hasStarted)
                {
                    return;
                }
                
                if (!_manager.isPaused)
                {
                    if (PhotonNetwork.OfflineMode)
                    {
                        HardRespawn();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// _inputJump always follows the button, because HomingAttacking reads it to end aiming. Within
    /// the grace period the press jumps. For example, with outOfGroundWaitDuration 0.5 and a timer
    /// of 0.3, it jumps even after leaving a ledge. Later presses start a homing attack if none was
    /// used this airtime and enough air time has passed.
    /// </summary>
    public void OnJumpDown()
    {
        if (_photonView.IsMine)
        {
            _inputJump = true;
            if (_hasControl && !_isInCountdown && !_manager.isPaused)
            {
                if (_outOfGroundTimer < outOfGroundWaitDuration)
                {
                    _jumping = true;
                    _hasJumped = true;
                }
                else if (!_hasDoneHomingAttack && _homingAttackEllapsed >= waitBeforeHomingAttack)
                {
                    InitHomingAttack();
                }
            }
        }
    }
    
    /// <summary>
    /// Clearing _jumping lets ManageVerticalForce shrink _jumpModifier and cut the jump short.
    /// _inputJump false also ends aiming in HomingAttacking.
    /// </summary>
    public void OnJumpUp()
    {
        if (_photonView.IsMine)
        {
            _inputJump = false;
            if (_hasControl && !_isInCountdown && !_manager.isPaused)
            {
                _jumping = false;
            }
        }
    }

    /// <summary>
    /// The named actions must exist in the PlayerInput asset. The drift button serves three uses:
    /// drifting while accelerating, braking without accelerating, and a ground slam when pressed in
    /// the air. _isRunning stays true above speedMin even with accelerate released.
    /// </summary>
    private void ManageInputs()
    {
        _inputDirection = new Vector3(_playerInput.actions["Horizontal"].ReadValue<float>(), 0, _playerInput.actions["Vertical"].ReadValue<float>());
        _inputAccelerate = _playerInput.actions["Accelerate"].ReadValue<float>();
        _isRunning = _inputAccelerate > 0 || _speed > speedMin;
        _inputDrift = _playerInput.actions["Drift"].ReadValue<float>() > 0.5f;
        _isDrifting = _isRunning && _inputAccelerate > 0 && _inputDrift;
        _inputTurn = _playerInput.actions["Horizontal"].ReadValue<float>();
        _inputBoost = _playerInput.actions["Boost"].ReadValue<float>() > 0.5f;
        
        // Bounce down
        if (_inputDrift && !_inputBounce)
        {
            _inputBounce = true;
            if (_outOfGroundTimer >= outOfGroundWaitDuration)
            {
                _bounceDrop = true;
                PlaySound("event:/Character/groundslam charge");
            }
        }

        if (!_inputDrift)
        {
            _inputBounce = false;
        }
        
        // Brake
        if (!_isBraking && _isRunning && _inputDrift && _inputAccelerate == 0f && _grounded)
        {
            PlaySound("event:/Character/Break");
        }
        _isBraking = _isRunning && _inputDrift && _inputAccelerate == 0f;
    }

    private void ManageUI()
    {
        _uiManager.UpdateUI(_isRunning, _speed, _ringCount, _timer);
    }
    
    /// <summary>
    /// Each effect compares what is shown now with what is wanted and sends an RPC to all clients
    /// only when they differ. Wanted states: the trail and slam effects while airborne past the
    /// grace period, and the drift particles while drifting on the ground with steering above 0.1.
    /// </summary>
    private void ManageVisuals()
    {
        // Trail
        if (trail.activeSelf != _outOfGroundTimer >= outOfGroundWaitDuration)
            _photonView.RPC("CmdActivateTrail", RpcTarget.All, _outOfGroundTimer >= outOfGroundWaitDuration);

        // Bounce
        if (bounceParticles.isPlaying != (_bounceDrop && _outOfGroundTimer >= outOfGroundWaitDuration))
            _photonView.RPC("CmdActivateBounceFX", RpcTarget.All, _bounceDrop && _outOfGroundTimer >= outOfGroundWaitDuration);

        // Mesh
        if (sonicNormalMesh.activeSelf != (_isDamaged || (!_isDrifting && _outOfGroundTimer < outOfGroundWaitDuration) && !_isBumpering))
            _photonView.RPC("CmdSwitchMesh", RpcTarget.All,
                _isDamaged || (!_isDrifting && _outOfGroundTimer < outOfGroundWaitDuration) && !_isBumpering);

        // Drift particles
        if (driftParticles.isPlaying != (_isDrifting && _grounded && Mathf.Abs(_inputTurn) > 0.1f))
            _photonView.RPC("CmdActivateDriftParticles", RpcTarget.All,
                _isDrifting && _grounded && Mathf.Abs(_inputTurn) > 0.1f);
        
        // Boost FX
        _showBoostFX = _inputBoost && _ringCount > 0 && _grounded && _speed > 0f && _inputAccelerate > 0.5f && !_isDrifting;
        // Eases the opacity exponentially, about 5 times the frame time of the remaining gap per
        // frame. The effect fades in and out over a fraction of a second.
        if (_showBoostFX)
        {
            _boostOpacity = Mathf.Lerp(_boostOpacity, 1f, Time.deltaTime * 5f);
        }
        else
        {
            _boostOpacity = Mathf.Lerp(_boostOpacity, 0f, Time.deltaTime * 5f);
        }
        boostFX.material.SetFloat("_display", _boostOpacity);
    }

    /// <summary>
    /// The local player hears the event attached to their camera. Other clients hear it at this
    /// character's position.
    /// </summary>
    private void PlaySound(string pEvent)
    {
        // One for oneself and one for the others
        RuntimeManager.PlayOneShotAttached(pEvent, _cameraManager.camera.gameObject);
        _photonView.RPC("CmdPlaySound", RpcTarget.Others, pEvent);
    }
    [PunRPC]
    private void CmdPlaySound(string pEvent)
    {
        RuntimeManager.PlayOneShot(pEvent, transform.position);
    }

    [PunRPC]
    private void CmdActivateBounceFX(bool pActivate)
    {
        if (pActivate)
        {
            bounceParticles.Play();
            // The ball is stretched to double height on Y while slamming, and set back to normal
            // scale when the slam ends.
            sonicBallMesh.transform.localScale = new Vector3(1f, 2f, 1f);
        }
        else
        {
            bounceParticles.Stop();
            sonicBallMesh.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    [PunRPC]
    private void CmdActivateTrail(bool pActivate)
    {
        trail.SetActive(pActivate);
    }

    [PunRPC]
    private void CmdSwitchMesh(bool pActivate)
    {
        // Exactly one of the two meshes is active after each call. OnTriggerEnter reads the ball
        // mesh state to decide between hitting and getting hurt.
        sonicNormalMesh.SetActive(pActivate);
        sonicBallMesh.SetActive(!pActivate);
    }

    [PunRPC]
    private void CmdActivateDriftParticles(bool pActivate)
    {
        if (pActivate)
        {
            driftParticles.Play();
        }
        else
        {
            driftParticles.Stop();
        }
    }

    /// <summary>
    /// Runs on every copy from local or received values. Above speedMin, animator speed is _speed /
    /// speedMax * 5, so a ratio of 1.2 plays at 6 times. Ground dust uses Lerp(0, 500, 0.25 *
    /// ratio); Lerp clamps, so a ratio of 2 gives 250 and 4 or more gives 500.
    /// </summary>
    private void ManageAnimation()
    {
        // Car
        if (_isRunning)
        { 
            animator.SetFloat("speed", _speed);
            animator.SetBool("brake", _isBraking);
            if (_speed > speedMin)
            {
                animator.speed = _speed / speedMax * 5f;
            }
            else
            {
                animator.speed = 1f;
            }

            var vGroundEmission = groundParticles.emission;
            if (_grounded && _speed > speedMin)
            {
                vGroundEmission.rateOverTimeMultiplier = Mathf.Lerp(0f, 500f, (_speed / speedMax) - ((_speed / speedMax) * 0.75f));
            }
            else
            {
                vGroundEmission.rateOverTimeMultiplier = 0f;
            }
        }
        // Normal
        else
        { 
            animator.speed = 1f;
            animator.SetFloat("speed", _normalSpeed);
            ParticleSystem.EmissionModule groundEmission = groundParticles.emission;
            groundEmission.rateOverTimeMultiplier = 0f;
        }
    }

    /// <summary>
    /// The FMOD parameter "running" is _speed / 30, so a _speed of 60 sends 2. The other two
    /// parameters are 0 or 1 flags.
    /// </summary>
    private void ManageSounds()
    {
        speedEmitter.SetParameter("running", _speed / 30f);
        speedEmitter.SetParameter("in_air", _grounded ? 0 : 1);
        speedEmitter.SetParameter("drifting", _isDrifting ? 1 : 0);
    }

    private void ManageCamera()
    {
        // The camera target slides forward up to 7 units as _speed nears speedMax. Mathf.Lerp
        // clamps, so it stays at 7 above speedMax. Camera effects receive half the speed ratio.
        cameraTarget.localPosition = Vector3.Lerp(cameraTarget.localPosition, Vector3.forward * Mathf.Lerp(0f, 7f, _speed / speedMax), Time.deltaTime * 2f);
        _cameraManager.UpdateCameras(_isRunning, (_speed * 0.5f) / speedMax);
    }

    /// <summary>
    /// The order each step is: clear the accumulators, detect ground, then run one movement mode,
    /// each of which applies velocity itself. Bumper launches and the homing air-time counter run
    /// after that. Without control no movement part is written, so the Rigidbody keeps whatever
    /// velocity it last had.
    /// </summary>
    private void FixedUpdate()
    {
        if (_photonView.IsMine)
        {
            // Forces
            ResetDirection();
            CheckGround();

            if (_hasControl)
            {
                if (_isRunning)
                {
                    CarMovement();
                }
                else
                {
                    NormalMovement();
                }
            }
            else
            {
                DontDestroyOnLoad(gameObject);
            }

            if (_isBumpering)
            {
                Bumpering();
            }
            
            HomingAttack();
        }
    }

    // Fonction pour les forces

    private void CheckGround()
    {
        RaycastGround();
        ApplyGround();
    }

    /// <summary>
    /// Above speedMin, the first 0.7-unit ray follows the averaged contact normal, so the character
    /// can stick to walls. Otherwise, or if that misses, a ray goes straight down. Hitting a
    /// collider tagged Moving caches its Rigidbody for platform carrying. Hitting other terrain or
    /// nothing clears it.
    /// </summary>
    private void RaycastGround()
    {
        if (_speed > speedMin && Physics.Raycast(transform.position, -_collisionPointsNormal, out RaycastHit hit, 0.7f, terrainLayer))
        {
            _groundNormal = hit.normal;
            _grounded = true;

            if (hit.collider.tag == "Moving")
            {
                if(_movingPlatformRigidbody == null)
                    _movingPlatformRigidbody = hit.collider.GetComponent<Rigidbody>();
            }
            else
            {
                if (_movingPlatformRigidbody != null)
                    _movingPlatformRigidbody = null;
            }
        }
        else if (Physics.Raycast(transform.position, -Vector3.up, out RaycastHit hit2, 0.7f, terrainLayer))
        {
            _groundNormal = hit2.normal;
            _grounded = true;
            
            if (hit2.collider.tag == "Moving")
            {
                if(_movingPlatformRigidbody == null)
                    _movingPlatformRigidbody = hit2.collider.GetComponent<Rigidbody>();
            }
            else
            {
                if (_movingPlatformRigidbody != null)
                    _movingPlatformRigidbody = null;
            }
        }
        else
        {
            _grounded = false;
            _groundNormal = Vector3.zero;
            
            if (_movingPlatformRigidbody != null)
                _movingPlatformRigidbody = null;
        }
    }

    /// <summary>
    /// On the ground the body turns quickly, at 30 times the step, to match the surface normal, and
    /// the air timer resets. In the air it keeps aligning to the last normal during the grace
    /// period. After that it levels back to yaw only, unless a homing attack controls the rotation.
    /// </summary>
    private void ApplyGround()
    {
        // Grounded
        if (_grounded)
        {
            // Orientation normal par rapport au sol
            _rigidbody.rotation = Quaternion.Lerp(_rigidbody.rotation,
                Quaternion.FromToRotation(transform.up, _groundNormal) * _rigidbody.rotation,
                Time.fixedDeltaTime * 30f);

            _lastGroundNormal = _groundNormal;
            _outOfGroundTimer = 0f;
        }
        // Not grounded
        else
        {
            // Speed du timer est plus ou moins rapide en fonction de si le joueur maintien l'acceleration ou non
            if (_inputAccelerate > 0 || _speed > 0)
            {
                // Called from FixedUpdate, where Time.deltaTime returns the fixed step. With no
                // accelerate input and no speed, the timer runs twice as fast, so the grace period
                // ends sooner.
                _outOfGroundTimer += Time.deltaTime;
            }
            else
            {
                _outOfGroundTimer += Time.deltaTime * 2f;
            }
            
            if (_outOfGroundTimer < outOfGroundWaitDuration)
            {
                _rigidbody.rotation = Quaternion.Lerp(_rigidbody.rotation,
                    Quaternion.FromToRotation(transform.up, _lastGroundNormal) * _rigidbody.rotation,
                    Time.fixedDeltaTime * 30f);
            }
            else
            {
                if (!_doingHomingAttack)
                {
                    _rigidbody.rotation = Quaternion.Lerp(_rigidbody.rotation,
                        Quaternion.Euler(0f, transform.eulerAngles.y, 0f), Time.fixedDeltaTime * 2f);
                }
            }
        }
    }

    /// <summary>
    /// The order matters: ManageDrift reads the _torque that ManageTorque computed this step.
    /// Rotation is applied before velocity. All parts land in the shared accumulators before
    /// ApplyVelocity writes them.
    /// </summary>
    private void CarMovement()
    {
        ManageSpeed();
        ManageTorque();
        ManageDrift();
        ManageVerticalForce();

        ApplyTorque();
        ApplyVelocity();
    }

    /// <summary>
    /// Updates _speed from ground state, input, boost and slope, then adds forward * _speed. Every
    /// mode eases or adds using the fixed step, so the figures in the branches below are per
    /// second.
    /// </summary>
    private void ManageSpeed()
    {
        if (_grounded)
        {
            // Acceleration
            if (_inputAccelerate > 0f)
            {
                // Acceleration sur le drift
                if (_isDrifting)
                {
                    // Drifting gains speed only while pointing downhill. The gain grows with slope
                    // (full at forward.y of -0.5 or lower) and drops from 0.5 to 0.25 of speedMax
                    // per second as turning nears torqueMax. On flat or uphill ground, drifting
                    // slowly bleeds speed.
                    if (transform.forward.y < -0.1f)
                    {
                        _speed += Mathf.Lerp(0f, 1f, Mathf.Abs(transform.forward.y * 2f)) * 1f * speedMax *
                                  Mathf.Lerp(0.5f, 0.25f, Mathf.Abs(_torque / torqueMax)) * Time.fixedDeltaTime;
                    }
                    else
                    {
                        _speed = Mathf.Lerp(_speed, 0f, Time.fixedDeltaTime * 0.15f);
                    }
                }
                // Acceleration normale
                else
                {
                    // Boost
                    if (_inputBoost && _ringCount > 0)
                    {
                        // Decelerate
                        if (_speed > speedMax * 1.5f)
                        {
                            _speed -= _inputAccelerate * Time.fixedDeltaTime * 0.05f * speedMax * 1.5f;
                        }
                        // Accelerate
                        else
                        {
                            // The gain is proportional to the remaining gap. With speedMax 50,
                            // _speed 50 and full input, the factor is (75 − 50) / 50 × 1.5 = 0.75,
                            // so speed rises by 0.7 × 50 × 0.75 = 26.25 per second.
                            _speed += _inputAccelerate * Time.fixedDeltaTime * 0.7f * speedMax * ((speedMax * 1.5f - _speed) / speedMax * 1.5f);
                        }

                        // The timer resets only when it fires, so with a 0.15 s wait and a 0.02 s
                        // step one ring goes about every 8 steps. Each spent ring is spawned by
                        // the master client 2 units behind, facing backward with a random ±10
                        // degree yaw.
                        if (_ringDecreaseEllapsed >= _ringDecreaseWait)
                        {
                            _ringDecreaseEllapsed = 0f;
                            _ringCount -= 1;
                            float vAngle = transform.eulerAngles.y + 180f + Random.Range(-10f, 10f);
                            Vector3 vPos = transform.position - transform.forward * 2f + transform.up * 0.2f;
                            _photonView.RPC("CmdSpawnBoostRing", RpcTarget.MasterClient, vPos, vAngle);
                        }
                        else
                        {
                            _ringDecreaseEllapsed += Time.fixedDeltaTime;
                        }
                    }
                    else
                    {
                        // Decelerate
                        if (_speed > speedMax)
                        {
                            // Speed above speedMax, for example after a boost or an accelerator,
                            // bleeds off at 0.2 × speedMax per second at full input.
                            _speed -= _inputAccelerate * Time.fixedDeltaTime * 0.2f * speedMax;
                        }
                        // Accelerate (la vitesse max est 50)
                        else
                        {
                            // With speedMax 50, _speed 25 and full input, the gain is 0.7 × 50 ×
                            // 0.5 = 17.5 per second, shrinking as speed nears the cap.
                            _speed += _inputAccelerate * Time.fixedDeltaTime * 0.7f * speedMax *
                                      ((speedMax - _speed) / speedMax);
                            _speed = Mathf.Clamp(_speed, 0f, speedMax);
                        }
                    }

                    // Force Down
                    if (transform.forward.y > 0.1f)
                    {
                        _speed += Mathf.Lerp(0f, 1f, Mathf.Abs(transform.forward.y * 2f)) * -1f * speedMax *
                                  0.1f * Time.fixedDeltaTime;
                    }
                    // Force Up
                    else if (transform.forward.y < -0.1f)
                    {
                        _speed += Mathf.Lerp(0f, 1f, Mathf.Abs(transform.forward.y * 2f)) * 1f * speedMax *
                                  0.4f * Time.fixedDeltaTime;
                    }

                }
            }
            // Brake
            else if (_inputDrift)
            {
                // Holding drift without accelerate brakes quickly toward zero.
                _speed = Mathf.Lerp(_speed, 0f, Time.fixedDeltaTime * 3f);
            }
            // Deceleration
            else
            {
                // Deceleration normale
                if (_speed > speedMax * (transform.InverseTransformDirection(_rigidbody.velocity).z / Time.fixedDeltaTime))
                {
                    _speed = Mathf.Lerp(_speed, 0f, Time.fixedDeltaTime * 10f);
                }
                else
                {
                    _speed = Mathf.Lerp(_speed, 0f, Time.fixedDeltaTime * 0.1f);
                }
                
                // Force Down
                if (transform.forward.y > 0.1f)
                {
                    _speed += Mathf.Lerp(0f, 1f, Mathf.Abs(transform.forward.y * 2f)) * -1f * speedMax * 0.2f * Time.fixedDeltaTime;
                }
                // Force Up
                else if (transform.forward.y < -0.1f)
                {
                    _speed += Mathf.Lerp(0f, 1f, Mathf.Abs(transform.forward.y * 2f)) * 1f * speedMax * 0.3f * Time.fixedDeltaTime;
                }
            }
        }
        else if (_outOfGroundTimer >= outOfGroundWaitDuration)
        {
            // Deceleration
            if (_speed > speedMax * (transform.InverseTransformDirection(_rigidbody.velocity).z / Time.fixedDeltaTime))
            {
                _speed = Mathf.Lerp(_speed, 0f, Time.fixedDeltaTime * 5f);
            }
            else
            {
                _speed = Mathf.Lerp(_speed, 0f, Time.fixedDeltaTime * 0.05f);
            }
        }

        // Ralentissement contre un objet qui n'est pas du terrain
        if (Physics.Raycast(transform.position, transform.forward, 0.7f, nonTerrainLayer) && _grounded && _rigidbody.velocity.magnitude < 20f)
        {
            _speed = Mathf.Lerp(_speed, 0f, Time.fixedDeltaTime * 10f);
        }

        // Add the speed to the velocity
        AddVelocity(transform.TransformDirection(Vector3.forward) * _speed);
    }
    
    /// <summary>
    /// Has three branches. A pending jump request within the grace period launches, 1.2 times
    /// higher when walking. On the ground it clears all air state, resolves a slam landing and adds
    /// a downward stick force that grows with speed. In the air after a jump it shrinks the height
    /// when the button is released and counts the curve down. Then it eases the jump force and adds
    /// gravity.
    /// </summary>
    private void ManageVerticalForce()
    {
        if (_hasJumped)
        {
            if (_outOfGroundTimer < outOfGroundWaitDuration)
            {
                if (_isRunning)
                {
                    Jump();
                }
                else
                {
                    Jump(1.2f);
                }
            }
        }
        else if (_grounded)
        {
            _hasDoneHomingAttack = false;
            _jumpModifier = 1f;
            _jumpEllapsed = 0f;
            _jump = 0f;
            _verticalVelocity = 0f;
            _jumping = false;
            if (_bounceDrop)
            {
                _bounceDrop = false;
                bounceParticles.Play();
                // A slam landing while holding drift without accelerating caps speed at a third of
                // speedMax. For example, with speedMax 50 and _speed 40, speed becomes 16.67.
                if (_inputDrift && _inputAccelerate < 0.5f && _speed > speedMax / 3f)
                {
                    _speed = speedMax / 3f;
                    PlaySound("event:/Character/Break");
                }
            }
            
            // The stick force applies only when grounded. With groundStickForce 10, it is 10 at
            // speedMax and 0 at rest.
            AddVelocity(-transform.up * (_speed / speedMax) * groundStickForce, true);
        }
        else if (_jumpEllapsed > 0f)
        {
            if (!_jumping && _jumpModifier > 0f)
            {
                // At 20 per second a released jump drops the modifier from 1 to 0 in about 0.05 s,
                // which gives short hops on a tap.
                _jumpModifier -= Time.fixedDeltaTime * 20f;
            }
            _jumpEllapsed -= Time.fixedDeltaTime * 1f;

            // A slam cancels the rest of the jump and levels the body to yaw only.
            if (_bounceDrop)
            {
                _jump = 0f;
                _jumpEllapsed = 0f;
                transform.eulerAngles = new Vector3(0f, transform.eulerAngles.y, 0f);
                _rigidbody.MoveRotation(transform.rotation);
            }
        }

        // Jump Ascend
        _jump = Mathf.Lerp(_jump, jumpCurve.Evaluate(_jumpEllapsed) * jumpMax * _jumpModifier,
            Time.fixedDeltaTime);
        AddVelocity(transform.up * _jump);

        // Jump Fall
        if (!_hasJumped || _outOfGroundTimer >= outOfGroundWaitDuration)
        {
            if (_bounceDrop)
            {
                _verticalVelocity += gravity * 15f * Time.fixedDeltaTime;
            }
            else
            {
                _verticalVelocity += gravity * Time.fixedDeltaTime;
            }
            
            AddVelocity(Vector3.up * -_verticalVelocity);

        }
        
        _hasJumped = false;
    }

    /// <summary>
    /// Setting the air timer to the grace limit marks the character airborne at once, so the same
    /// press cannot jump again. The enemy bounce passes pIgnoreSound to stay silent.
    /// </summary>
    private void Jump(float pForceModifier = 1f, bool pIgnoreSound = false)
    {
        _jumpModifier = pForceModifier;
        _jumpEllapsed = 1f;
        _jumpEllapsedSpeed = 0.5f;
        _outOfGroundTimer = outOfGroundWaitDuration;
        _jump = jumpCurve.Evaluate(_jumpEllapsed) * jumpMax * _jumpModifier;

        if (!pIgnoreSound)
        {
            PlaySound("event:/Character/Jump");
        }
    }

    /// <summary>
    /// _torqueEllapsed stays in [-1, 1] and is read on torqueCurve. Steering the same way adds 1
    /// per second. Steering against it resets to zero, or while drifting adds 2.5 per second scaled
    /// down by up to a quarter at speedMax. The torque is doubled at rest and normal at speedMax. A
    /// sideways push equal to the torque applies only on the ground.
    /// </summary>
    private void ManageTorque()
    {
        // Set Direction
        if (_inputTurn != 0f)
        {
            // Joueur lache les fleches en platement le sens de sa rotation
            if (_torqueEllapsed > 0f && _inputTurn < 0f || _torqueEllapsed < 0f && _inputTurn > 0f)
            {
                // Stop le platement si ce n'est pas un drift
                if (!_isDrifting)
                {
                    _torqueEllapsed = 0f;
                }
                // Platement du drift
                else
                {
                    _torqueEllapsed += _inputTurn * Time.fixedDeltaTime * 2.5f * Mathf.Lerp(1f, 0.75f, _speed / speedMax);
                }
            }
            // Rotation normale
            else
            { 
                _torqueEllapsed += _inputTurn * Time.fixedDeltaTime * 1f;
            }
        }
        // Reset Direction
        else
        {
            if (!_isDrifting)
            {
                _torqueEllapsed = Mathf.Lerp(_torqueEllapsed, 0f, Time.fixedDeltaTime * 5f);
            }
            else
            {
                _torqueEllapsed = Mathf.Lerp(_torqueEllapsed, 0f, Time.fixedDeltaTime * 2.5f);
            }
        }

        _torqueEllapsed = Mathf.Clamp(_torqueEllapsed, -1f, 1f);
        // Mathf.Lerp clamps, so above speedMax the multiplier stays at 1.
        _torque = torqueCurve.Evaluate(_torqueEllapsed) * torqueMax * Mathf.Lerp(2f, 1f, _speed / speedMax);
        AddTorque(Vector3.up * _torque);
        
        // Car slide
        AddVelocity(-transform.right * _torque, true);
    }
    
    /// <summary>
    /// While drifting, steering the same way as the current torque raises _driftEllapsed and
    /// counter-steering lowers it. Mathf.Sign(0) is 1, so zero torque counts as positive. The drift
    /// yaw is proportional to _torque / torqueMax and applies only on the ground. Outside a drift
    /// every drift value eases back to zero.
    /// </summary>
    private void ManageDrift()
    {
        // Set Direction
        if (_inputAccelerate > 0f)
        {
            if (_inputTurn != 0f)
            {
                if (_grounded && _isDrifting)
                {
                    float vSignCoefficient = _inputTurn; 
                    if (Mathf.Sign(_torqueEllapsed) < 0f)
                    {
                        vSignCoefficient *= -1;
                    }
                    _driftEllapsed += vSignCoefficient * Time.fixedDeltaTime * driftTorqueCoefficient;
                }
            }
            else
            {
                if (_grounded)
                {
                    _driftEllapsed = Mathf.Lerp(_driftEllapsed, 0f,
                        Time.fixedDeltaTime * driftTorqueCoefficient * 1f);
                }
            }
        }
        else
        {
            if (!_isDrifting && _grounded)
            {
                _driftEllapsed = Mathf.Lerp(_driftEllapsed, 0f,
                    Time.fixedDeltaTime * driftTorqueCoefficient * 5f);
            }

            if (!_grounded)
            {
                _driftEllapsed = Mathf.Lerp(_driftEllapsed, 0f,
                    Time.fixedDeltaTime * driftTorqueCoefficient * 1f);
            }
        }
        
        if (_isDrifting)
        {
            _driftEllapsed = Mathf.Clamp(_driftEllapsed, -1f, 1f);
            _drift = torqueCurve.Evaluate(_driftEllapsed) * driftTorqueMax * (_torque / torqueMax);
            // _driftSlide is recomputed only while _torque is non-zero, from _driftSlideEllapsed
            // and a quarter of _speed. Otherwise it keeps its last value.
            if (_torque != 0f)
            {
                _driftSlide = torqueCurve.Evaluate(_driftSlideEllapsed) * (_speed * 0.25f);
            }
        }
        else
        {
            _driftSlideEllapsed = Mathf.Lerp(_driftSlideEllapsed, 0f, Time.fixedDeltaTime * 5f);
            _driftEllapsed = Mathf.Lerp(_driftEllapsed, 0f, Time.fixedDeltaTime * driftTorqueCoefficient);
            _drift = Mathf.Lerp(_drift, 0f, Time.fixedDeltaTime * driftTorqueCoefficient);
            _driftSlide = Mathf.Lerp(_driftSlide, 0f, Time.fixedDeltaTime * driftTorqueCoefficient);
        }

        _driftEllapsed = Mathf.Clamp(_driftEllapsed, -1f, 1f);
        AddTorque(Vector3.up * _drift, true);
        // The sideways slide grows with the speed ratio and, unlike the drift yaw, is not limited
        // to the ground.
        AddVelocity(-transform.right * _driftSlide * (_speed / speedMax));
    }

    /// <summary>
    /// Walk mode clears car speed, so entering it drops car momentum. Walking progress rises by up
    /// to 1.2 per second from rest, down to 0.2 near full speed, and falls by 3 per second without
    /// input. Direction follows the camera. On the ground the body turns quickly toward it; in the
    /// air the direction only drifts toward input. Unlike CarMovement, no yaw accumulator is
    /// applied.
    /// </summary>
    private void NormalMovement()
    {
        // Anim
        animator.SetBool("brake", false);

        // Speed
        _speed = 0f;

        // Normal Speed
        if (_inputDirection != Vector3.zero)
        {
            _normalSpeedEllapsed += Time.deltaTime * 1f * Mathf.Lerp(1.2f, 0.2f, _normalSpeed / normalSpeedMax);
        }
        else
        {
            _normalSpeedEllapsed -= Time.deltaTime * 3f;
        }
        _normalSpeedEllapsed = Mathf.Clamp(_normalSpeedEllapsed, 0f, 1f);
        // At progress 0.5 with normalSpeedMax 500, _normalSpeed is 250. ApplyVelocity turns that
        // into 5 units per second at a 0.02 s step.
        _normalSpeed = Mathf.Lerp(0f, normalSpeedMax, _normalSpeedEllapsed);

        // Input normaux + Rotation - Orientation du raycast
        // Non-grounded - Grounded - In wall
        if (_outOfGroundTimer < outOfGroundWaitDuration)
        {
            _rotationDirection = _cameraManager.cameraDirection.TransformDirection(_inputDirection.normalized);

            // Rotation du joueur
            if (_inputDirection != Vector3.zero)
            {
                _rigidbody.rotation = Quaternion.Lerp(_rigidbody.rotation, Quaternion.LookRotation(_rotationDirection),
                    Time.fixedDeltaTime * 20f);
            }

            // Avancer dans la direction choisi par le joueur
            AddVelocity(_rotationDirection * _normalSpeed);
        }
        else
        {
            _rotationDirection = Vector3.Lerp(_rotationDirection,
                _cameraManager.cameraDirection.TransformDirection(_inputDirection.normalized),
                Time.fixedDeltaTime * 4f);

            AddVelocity(_rotationDirection * _normalSpeed);
        }

        // Force verticale
        ManageVerticalForce();

        ApplyVelocity();
    }

    private void ResetDirection()
    {
        _moveDirection = Vector3.zero;
        _moveRotation = Vector3.zero;
    }
    
    /// <summary>
    /// With pNeedGround, the part is dropped while airborne. This is how stick force, car slide and
    /// drift yaw vanish in the air.
    /// </summary>
    private void AddVelocity(Vector3 pForceVector, bool pNeedGround = false)
    {
        if (pNeedGround)
        {
            if (_grounded)
            {
                _moveDirection += pForceVector;
            }
        }
        else
        {
            _moveDirection += pForceVector;
        }
    }

    private void AddTorque(Vector3 pTorqueForce, bool pNeedGround = false)
    {
        if (pNeedGround)
        {
            if (_grounded)
            {
                _moveRotation += pTorqueForce;
            }
        }
        else
        {
            _moveRotation += pTorqueForce;
        }
    }
    
    private void ApplyTorque()
    {
        // The rotation is multiplied on the right, so the Euler yaw turns around the character's
        // own up axis and stays correct on slopes and walls.
        _rigidbody.rotation *= Quaternion.Euler(_moveRotation * Time.fixedDeltaTime);
    }

    /// <summary>
    /// Overwrites the Rigidbody velocity rather than adding to it, discarding whatever physics left
    /// there. The accumulator is scaled by the step, so a _speed of 500 at 0.02 s moves 10 units
    /// per second. Calling it twice in a step writes the full sum again.
    /// </summary>
    private void ApplyVelocity()
    {
        _rigidbody.velocity = _moveDirection * Time.fixedDeltaTime;
        ApplyMovingPlatformVelocity();
    }

    /// <summary>
    /// Standing on a tagged platform adds its velocity. After leaving the ground the carried
    /// velocity fades out instead of stopping at once. Grounded on anything else, it is zero.
    /// </summary>
    private void ApplyMovingPlatformVelocity()
    {
        if (_movingPlatformRigidbody != null)
        {
            _movingPlatformVelocity = _movingPlatformRigidbody.velocity;
        }
        else if(!_grounded)
        {
            _movingPlatformVelocity = Vector3.Lerp(_movingPlatformVelocity, Vector3.zero, Time.deltaTime);
        }
        else
        {
            _movingPlatformVelocity = Vector3.zero;
        }
        
        _rigidbody.velocity += _movingPlatformVelocity;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (_photonView.IsMine)
        {
            CheckFloorCollision(collision);
        }
    }
    
    /// <summary>
    /// Lets a fast landing count at once instead of waiting for the next ground ray. It needs the
    /// character airborne for over half the grace period, _speed above 500 and the collider's layer
    /// in terrainLayer. At an angle under 150 degrees between forward and the contact normal, the
    /// surface is adopted as ground. Otherwise the jump is cancelled.
    /// </summary>
    private void CheckFloorCollision(Collision pCollision)
    {
        if (_outOfGroundTimer > outOfGroundWaitDuration / 2 && _speed > 500f && (terrainLayer & (1 << pCollision.gameObject.layer)) == 1 << pCollision.gameObject.layer)
        {
            if (Vector3.Angle(transform.forward, pCollision.contacts[0].normal) < 150f || 
                Vector3.Angle(transform.forward, pCollision.contacts[0].normal) > 210f)
            {
                _groundNormal = pCollision.contacts[0].normal;
                _grounded = true;
                ApplyGround();
                ManageVerticalForce();
                ApplyVelocity();
            }
            else
            {
                _jumpEllapsed = 0f;
                _jump = 0f;
                ManageVerticalForce();
            }
        }
    }

    /// <summary>
    /// Runs on every copy and averages all contact points and normals of this collision. The last
    /// collision reported in a step decides _collisionPointsNormal. The averaged point moves
    /// collisionPoint only in car mode.
    /// </summary>
    public void OnCollisionStay(Collision col)
    {
        foreach(ContactPoint contact in col.contacts)
        {
            Debug.DrawRay(contact.point, contact.normal, Color.white);

            Vector3 vAvgPoint = Vector3.zero;
            Vector3 vAvgContactNormal = Vector3.zero;
            for (int i = 0; i < col.contacts.Length; i++) 
            {
                vAvgPoint += col.contacts[i].point;
                vAvgContactNormal += col.contacts[i].normal;
            }
            vAvgPoint /= col.contacts.Length;
            _collisionPointsNormal = vAvgContactNormal / col.contacts.Length;
            if (_isRunning)
                collisionPoint.position = vAvgPoint;
        }
    }

    /// <summary>
    /// Restores the respawn point, ring count and timer from the given values and marks the run as
    /// started, so the timer resumes from pTimer.
    /// </summary>
    public void RecoverLastCharacterData(Vector3 pPos, Quaternion pRot, int pRingCount, float pTimer)
    {
        _spawnPosition = pPos;
        _spawnRotation = pRot;
        _ringCount = pRingCount;
        _timer = pTimer;
        hasStarted = true;
    }

    /// <summary>
    /// Returns the current respawn point. Before any checkpoint this is the level start.
    /// </summary>
    public Vector3 GetCheckpointPosition()
    {
        return _spawnPosition;
    }

    public Quaternion GetCheckpointRotation()
    {
        return _spawnRotation;
    }

    public int GetRingCount()
    {
        return _ringCount;
    }

    public float GetTimer()
    {
        return _timer;
    }

    /// <summary>
    /// Only the owner reacts to triggers. Each tag has its own if, so one collider is handled by
    /// every block whose tag it carries.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (_photonView.IsMine)
        {
            if (other.CompareTag("Death"))
            {
                PlaySound("event:/progression/Death");
                Respawn();
            }

            if (other.CompareTag("Finish"))
            {
                // A first finish is always recorded. Later ones only when faster, for example 62.4
                // replaces 65.1 but 70 does not. The save is written to disk and the new time is
                // broadcast buffered to every client.
                if (bestTime <= 0f)
                {
                    _uiManager.SetBestTime(_timer);
                    if (SceneManager.GetActiveScene().name == "GreenHill")
                    {
                        PlayerPrefs.SetFloat("green_hill_best_time", _timer);
                    }
                    else if (SceneManager.GetActiveScene().name == "MarbleZone")
                    {
                        PlayerPrefs.SetFloat("marble_zone_best_time", _timer);
                    }
                    else if (SceneManager.GetActiveScene().name == "CasinoNight")
                    {
                        PlayerPrefs.SetFloat("casino_night_best_time", _timer);
                    }
                    else if (SceneManager.GetActiveScene().name == "EscapeCity")
                    {
                        PlayerPrefs.SetFloat("escape_city_best_time", _timer);
                    }
                    PlayerPrefs.Save();
                    _photonView.RPC("CmdSetBestTime", RpcTarget.AllBuffered, _timer);
                }
                else if (_timer < bestTime)
                {
                    _uiManager.SetBestTime(_timer);
                    if (SceneManager.GetActiveScene().name == "GreenHill")
                    {
                        PlayerPrefs.SetFloat("green_hill_best_time", _timer);
                    }
                    else if (SceneManager.GetActiveScene().name == "MarbleZone")
                    {
                        PlayerPrefs.SetFloat("marble_zone_best_time", _timer);
                    }
                    else if (SceneManager.GetActiveScene().name == "CasinoNight")
                    {
                        PlayerPrefs.SetFloat("casino_night_best_time", _timer);
                    }
                    else if (SceneManager.GetActiveScene().name == "EscapeCity")
                    {
                        PlayerPrefs.SetFloat("escape_city_best_time", _timer);
                    }
                    PlayerPrefs.Save();
                    _photonView.RPC("CmdSetBestTime", RpcTarget.AllBuffered, _timer);
                }
                
                PlaySound("event:/progression/Level_ending");

                // Offline, finishing restarts the level at once. Online, it stops the character
                // and publishes results.
                if (PhotonNetwork.OfflineMode)
                {
                    HardRespawn();
                }
                else
                {
                    ShowResults(true);
                }
            }

            if (other.CompareTag("Checkpoint"))
            {
                PlaySound("event:/Ambiant/Checkpoint");
                // Respawns at the checkpoint half a unit up, facing its rotation.
                _spawnPosition = other.transform.position + Vector3.up * 0.5f;
                _spawnRotation = other.transform.rotation;
                other.GetComponent<Checkpoint>().SetCheckpoint();
            }

            if (other.CompareTag("Enemy"))
            {
                // The ball mesh means the character is attacking. The enemy is damaged and the
                // character bounces up 1.8 times higher. This restores control, cancels slam and
                // homing and restarts the air-time wait, so one more homing attack becomes
                // possible.
                if (sonicBallMesh.activeSelf)
                {
                    _hasControl = true;
                    _bounceDrop = false;
                    _hasDoneHomingAttack = false;
                    _homingAttackEllapsed = 0f;
                    _doingHomingAttack = false;
                    _rigidbody.rotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
                    _verticalVelocity = 0f;
                    _hasJumped = true;
                    _jumping = false;

                    Jump(1.8f, true);
                    
                    other.GetComponent<EnemyCollision>().TakeDamage();
                }
                else
                {
                    // Hits during the damage window are ignored. With rings the character loses
                    // them and is knocked back; with none it dies and respawns.
                    if (!_isDamaged)
                    {
                        if (_ringCount > 0)
                        {
                            StartCoroutine(TakingDamage(other.gameObject));
                        }
                        else
                        {
                            PlaySound("event:/progression/Death");
                            Respawn();
                        }
                    }
                }
            }

            if (other.CompareTag("Trap"))
            {
                if (!_isDamaged)
                {
                    if (_ringCount > 0)
                    {
                        StartCoroutine(TakingDamage(other.gameObject));
                    }
                    else
                    {
                        PlaySound("event:/progression/Death");
                        Respawn();
                    }
                }
            }

            if (other.CompareTag("Collectible"))
            {
                // No pickups while damaged, so rings just scattered by TakingDamage cannot be
                // collected during the damage window.
                if (!_isDamaged)
                {
                    _ringCount += 1;
                    PlaySound("event:/Character/ring pickup");
                    if (other.GetComponent<NormalRing>())
                    {
                        other.GetComponent<NormalRing>().TakeRing();
                    } else if (other.GetComponent<DamageRing>())
                    {
                        other.GetComponent<DamageRing>().DestroyRing();
                    }
                }
            }

            if (other.CompareTag("FallingPlatform"))
            {
                other.GetComponent<FallingPlatformDetector>().StartFalling();
            }

            if (other.CompareTag("Bumper"))
            {
                PlaySound("event:/Ambiant/bumper air");
                InitBumper(other.transform, 5f);
            }
            
            if (other.CompareTag("BigBumper"))
            {
                PlaySound("event:/Ambiant/bumper air");
                InitBumper(other.transform, 12f);
            }
            if (other.CompareTag("CasinoBumper"))
            {
                PlaySound("event:/Ambiant/bounce_ball");
                // The bumper is turned to face the player and each angle is snapped to a multiple
                // of 20 degrees. For example, a yaw of 47 becomes round(2.35) × 20 = 40. Its
                // forward axis is then the launch direction.
                other.transform.LookAt(transform.position);
                float vAngle = 20f;
                other.transform.eulerAngles = new Vector3(Mathf.RoundToInt(other.transform.eulerAngles.x / vAngle) * vAngle, Mathf.RoundToInt(other.transform.eulerAngles.y /vAngle) * vAngle, Mathf.RoundToInt(other.transform.eulerAngles.z / vAngle) * vAngle);
                if (_grounded)
                {
                    InitBumper(other.transform, 5f);
                }
                else
                {
                    // In the air the character keeps its own facing while launched.
                    InitBumper(other.transform, 5f, false);
                }
            }

            if (other.CompareTag("TimeRing"))
            {
                PlaySound("event:/Ambiant/portal timeline");
                other.GetComponent<TimeRing>().ChangeTimeline();
            }

            if (other.CompareTag("Accelerator"))
            {
                PlaySound("event:/Ambiant/bumper ground");
                // Places the character half a unit above the pad with its rotation, clears turn
                // and drift state, and adds a third of speedMax (for example 16.67 at speedMax 50)
                // to current speed.
                _rigidbody.position = other.transform.position + other.transform.up * 0.5f;
                _rigidbody.rotation = other.transform.rotation;
                _torque = 0f;
                _torqueEllapsed = 0f;
                _driftEllapsed = 0f;
                _drift = 0f;
                _speed += speedMax / 3f;
            }
        }
    }

    [PunRPC]
    private void CmdSetBestTime(float pTime)
    {
        // Sent buffered, so every client, including later joiners, holds this character's best
        // time.
        bestTime = pTime;
    }

    /// <summary>
    /// Rings are spilled before the count is zeroed. The character is then pushed flat backward at
    /// twice normalSpeedMax for 0.25 s, once per physics step. Control returns after the push, but
    /// _isDamaged stays set for 0.25 s more.
    /// </summary>
    IEnumerator TakingDamage(GameObject pEnemy)
    {
        SpawnRings();
        ResetDirection();
        ResetVelocity();

        _hasControl = false;
        _isDamaged = true;
        _bounceDrop = false;
        _ringCount = 0;

        Vector3 vDirection = transform.forward * -1;
        vDirection.y = 0;
        vDirection.Normalize();

        float vEllapsed = 0f;
        float vDuration = 0.25f;

        _photonView.RPC("CmdDamageAnimation", RpcTarget.All);
        PlaySound("event:/Character/ring loss");
        
        while(vEllapsed < vDuration)
        {
            vEllapsed += Time.fixedDeltaTime;
            
            // Avancer dans la direction choisi par le joueur
            AddVelocity(vDirection * normalSpeedMax * 2f);

            ApplyVelocity();
            yield return new WaitForFixedUpdate();
        }

        _hasControl = true;
        yield return new WaitForSeconds(0.25f);
        
        _isDamaged = false;
    }

    /// <summary>
    /// At most 20 rings are spilled. Each gets a random yaw of 90 to 270 degrees, and its position
    /// is one unit along the forward axis turned by that yaw and 2 units up. The master client
    /// spawns them.
    /// </summary>
    private void SpawnRings()
    {
        if (_ringCount > 20)
        {
            _ringCount = 20;
        }
        for(int i = 0; i < _ringCount; i++)
        {
            float vAngle = Random.Range(90f, 270f);
            Vector3 vPosition = transform.position + Quaternion.AngleAxis(vAngle, Vector3.up) * transform.forward * 1f + transform.up * 2f;

            _photonView.RPC("CmdSpawnRings", RpcTarget.MasterClient, vPosition, vAngle);
        }
    }

    [PunRPC]
    private void CmdSpawnBoostRing(Vector3 pPosition, float pAngle)
    {
        // PhotonNetwork.Instantiate creates the ring for every client. It runs only on the master
        // client, which receives this RPC.
        PhotonNetwork.Instantiate("Collectibles/RingBoost", pPosition, Quaternion.Euler(0f, pAngle, 0f));
    }
    [PunRPC]
    private void CmdSpawnRings(Vector3 pPosition, float pAngle)
    {
        GameObject vRing = PhotonNetwork.Instantiate("Collectibles/RingPhysic", pPosition, Quaternion.Euler(0f, pAngle, 0f));
        // The push is in the ring's own frame: 150 up and 300 along its forward, which is the
        // random yaw it was given.
        vRing.GetComponent<Rigidbody>().AddForce(vRing.transform.TransformDirection(0f, 150f, 300f));
    }
    
    [PunRPC]
    private void CmdDamageAnimation()
    {
        animator.speed = 1f;
        animator.SetTrigger("damage");
        StartCoroutine(DamageColor());
    }

    /// <summary>
    /// Alternates hurt and normal materials every 0.1 s, three flashes over 0.5 s, and always ends
    /// on the normal materials.
    /// </summary>
    IEnumerator DamageColor()
    {
        SetMaterial(hurtMaterial, hurtMaterial);
        yield return new WaitForSeconds(0.1f);
        SetMaterial(_playerMaterial, _ballMaterial);
        yield return new WaitForSeconds(0.1f);
        SetMaterial(hurtMaterial, hurtMaterial);
        yield return new WaitForSeconds(0.1f);
        SetMaterial(_playerMaterial, _ballMaterial);
        yield return new WaitForSeconds(0.1f);
        SetMaterial(hurtMaterial, hurtMaterial);
        yield return new WaitForSeconds(0.1f);
        SetMaterial(_playerMaterial, _ballMaterial);
    }

    /// <summary>
    /// Counts airborne time past the grace period up to waitBeforeHomingAttack and resets it within
    /// grace. OnJumpDown needs it to reach the wait before allowing a homing attack.
    /// </summary>
    private void HomingAttack()
    {
        if (_outOfGroundTimer >= outOfGroundWaitDuration)
        {
            if (_homingAttackEllapsed < waitBeforeHomingAttack)
            {
                _homingAttackEllapsed += Time.fixedDeltaTime;
            }
        }
        else
        {
            _homingAttackEllapsed = 0f;
        }
    }

    /// <summary>
    /// Aiming runs until aimDuration passes, the jump button is released, or something clears
    /// _doingHomingAttack. Releasing breaks out without waiting a step. The dash then sets velocity
    /// directly, bypassing the accumulators. With homingAttackSpeed 2000 at 0.02 s it moves 40
    /// units per second for attackDuration, stopping early on ground or cancellation.
    /// </summary>
    IEnumerator HomingAttacking()
    {
        _doingHomingAttack = true;

        _photonView.RPC("CmdStartHomingSound", RpcTarget.All);
        float vEllapsed = 0f;
        while (vEllapsed < aimDuration && _doingHomingAttack)
        {
            vEllapsed += Time.fixedDeltaTime;
            
            _uiManager.SetAimTimer(vEllapsed / aimDuration);
            AimControl();
            HomingAttackRaycast();

            if (!_inputJump)
            {
                break;
            }
            else
            {
                yield return new WaitForFixedUpdate();
            }
        }

        _cameraManager.SetAimCamera(false);
        _uiManager.ActivateAiming(false);
        _photonView.RPC("CmdAimParticles", RpcTarget.All, false);
        _photonView.RPC("CmdAttackParticles", RpcTarget.All);
        _photonView.RPC("CmdStopHomingSound", RpcTarget.All);
        PlaySound("event:/Character/release jump");

        _attack = true;
        // Car mode with homing speed takes over once control returns, because _speed is left at
        // homingAttackSpeed when the attack was not cancelled.
        _isRunning = true;
        SetBallAlpha(1f);
        vEllapsed = 0f;
        while (vEllapsed < attackDuration && _attack && !_grounded && _doingHomingAttack)
        {
            vEllapsed += Time.fixedDeltaTime;
            
            _speed = homingAttackSpeed;
            _rigidbody.velocity = transform.forward * homingAttackSpeed * Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        if (_doingHomingAttack)
        {
            _speed = homingAttackSpeed;
        }

        // A bumper launch or countdown that began during the attack keeps control off.
        if (!_isBumpering && !_isInCountdown)
        {
            _hasControl = true;
        }

        _attack = false;
        _doingHomingAttack = false;
    }

    [PunRPC]
    private void CmdStartHomingSound()
    {
        _homingInstance = RuntimeManager.CreateInstance("event:/Character/charging jump");
        _homingInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
        _homingInstance.start();
    }
    [PunRPC]
    private void CmdStopHomingSound()
    {
        _homingInstance.stop(STOP_MODE.ALLOWFADEOUT);
        _homingInstance.release();
    }
    
    /// <summary>
    /// When walking, the character takes the camera's rotation so aim starts where the camera
    /// looks. It is then levelled to yaw only and frozen. Jump state is cleared and the homing
    /// attack is used up for this airtime. The ball shows at 0.3 alpha until the dash.
    /// </summary>
    private void InitHomingAttack()
    {
        _bounceDrop = false;
        ResetVelocity();
        if (!_isRunning)
        {
            transform.rotation = _cameraManager.camera.transform.rotation;
        }
        _rotationDirection = transform.forward;
        _rotationDirection.y = 0;
        _rigidbody.rotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
        _rigidbody.velocity = Vector3.zero;
        transform.rotation = _rigidbody.rotation;

        _isRunning = false;
        _hasControl = false;
        _jumping = false;
        _jumpEllapsed = 0f;
        _jump = 0f;
        _hasDoneHomingAttack = true;

        _cameraManager.SetAimCamera(true);
        _uiManager.ActivateAiming(true);
        _aimRotation = Quaternion.identity;
        _photonView.RPC("CmdAimParticles", RpcTarget.All, true);
        SetBallAlpha(0.3f);
        
        StartCoroutine(HomingAttacking());
    }

    /// <summary>
    /// Stick input turns the aim, with vertical inverted, about world up and the character's right
    /// axis. Aim speed ramps toward aimSpeedMax while input is held and drops to zero without it.
    /// At an aim speed of 100 and a 0.02 s step, full stick turns 2 degrees per step.
    /// </summary>
    private void AimControl()
    {
        float vAxisX = _playerInput.actions["Horizontal"].ReadValue<float>();
        float vAxisY = _playerInput.actions["Vertical"].ReadValue<float>() * -1f;
        
        if (vAxisX != 0 || vAxisY != 0)
        {
            _aimSpeed = Mathf.Lerp(_aimSpeed, aimSpeedMax, Time.fixedDeltaTime * 4f);
        }
        else
        {
            _aimSpeed = 0f;
        }

        _aimSpeed = Mathf.Clamp(_aimSpeed, 0f, aimSpeedMax);
        _aimSpeed *= _aimSpeedModifier;

        vAxisX *= _aimSpeed * Time.fixedDeltaTime;
        vAxisY *= _aimSpeed * Time.fixedDeltaTime;
        
        _aimRotation = Quaternion.AngleAxis(vAxisX, Vector3.up) * Quaternion.AngleAxis(vAxisY, transform.right);
        _rigidbody.MoveRotation(_aimRotation * transform.rotation);
    }

    private void HomingAttackRaycast()
    {
        // The sphere cast starts one unit ahead and reaches twice the dash distance. For example,
        // 2000 × 0.02 × 0.5 × 2 = 40 units. Only the first hit decides the aim colour.
        if(Physics.SphereCast(transform.position + transform.forward, 0.2f, transform.forward, out RaycastHit hit, homingAttackSpeed * Time.fixedDeltaTime * attackDuration * 2f))
        {
            if (hit.collider.CompareTag("Enemy") || hit.collider.CompareTag("Bumper") || hit.collider.CompareTag("CasinoBumper"))
            {
                _uiManager.SetAimColor(true, Color.yellow);
            }
            else
            {
                _uiManager.SetAimColor(false);
            }
        }
        else
        {
            _uiManager.SetAimColor(false);
        }
    }
    
    /// <summary>
    /// Changes this character's ball material copy made in Awake.
    /// </summary>
    private void SetBallAlpha(float pAlpha)
    {
        Color vColor = _ballMaterial.color;
        vColor.a = pAlpha;
        _ballMaterial.color = vColor;
    }
    
    [PunRPC]
    private void CmdAimParticles(bool pActivate)
    {
        if (pActivate)
        {
            aimParticles.Play();
        }
        else
        {
            aimParticles.Stop();
        }
    }

    [PunRPC]
    private void CmdAttackParticles()
    {
        attackParticles.Play();
    }

    /// <summary>
    /// Puts the character one unit in front of the bumper, optionally facing its direction. It
    /// zeroes motion and marks the character airborne. Slam and homing are cancelled and control is
    /// taken away until Bumpering ends the launch.
    /// </summary>
    private void InitBumper(Transform pBumperTransform, float pBumperForce, bool pTurnCharacter = true)
    {
        _bumperTransform = pBumperTransform;
        _rigidbody.position = _bumperTransform.position + pBumperTransform.forward;
        if (pTurnCharacter)
        {
            _rigidbody.rotation = _bumperTransform.rotation;
            transform.rotation = _rigidbody.rotation;
        }
        ResetVelocity();
        _rotationDirection = transform.forward;
        _rotationDirection.y = 0;

        _outOfGroundTimer = outOfGroundWaitDuration;
        _bumperEllapsed = 0f;
        _bumperForce = pBumperForce;
        _bounceDrop = false;
        _isBumpering = true;
        _hasControl = false;
        _doingHomingAttack = false;

        _photonView.RPC("CmdDisplayBumperParticles", RpcTarget.All, pBumperTransform.position + pBumperTransform.transform.forward * 2f, pBumperTransform.rotation);
    }
    [PunRPC]
    private void CmdDisplayBumperParticles(Vector3 pPosition, Quaternion pRotation)
    {
        // A plain local Instantiate, since every client runs this RPC and spawns its own
        // particles.
        Instantiate(bumperParticles, pPosition, pRotation);
    }

    /// <summary>
    /// The push along the bumper's forward starts at jumpMax × force and falls linearly to zero
    /// over _bumperDuration. For example, 200 × 5 = 1000, then 500 halfway. Landing ends the launch
    /// early and aligns to the bumper. Timing out also restores the homing attack.
    /// </summary>
    private void Bumpering()
    {
        if (_bumperEllapsed < _bumperDuration)
        {
            _bumperEllapsed += Time.fixedDeltaTime;

            if (_bumperTransform != null)
            {
                _speed = Mathf.Lerp(speedMax, 0f, _bumperEllapsed / _bumperDuration);
                AddVelocity(_bumperTransform.forward *
                            Mathf.Lerp(jumpMax * _bumperForce, 0f, _bumperEllapsed / _bumperDuration));

                ApplyVelocity();
            }

            if (_grounded)
            {
                _rigidbody.rotation = _bumperTransform.rotation;
                _bumperEllapsed = 0f;
                _bumperTransform = null;
                _isBumpering = false;
                _hasControl = true;
            }
            else
            {
                // Clearing this while airborne makes FixedUpdate use walk mode after the launch.
                _isRunning = false;
            }
        }
        else
        {
            _bumperEllapsed = 0f;
            _bumperTransform = null;
            _isBumpering = false;
            _hasControl = true;
            _hasDoneHomingAttack = false;
            _homingAttackEllapsed = 0f;
        }
    }

    /// <summary>
    /// Teleports to the current respawn point, loses all rings and cancels slam, car mode and
    /// homing. The timer keeps running. Setting _bumperEllapsed to the duration makes the next
    /// Bumpering call end any launch. The camera is warped by the same offset so it does not sweep
    /// across the level.
    /// </summary>
    public void Respawn()
    {
        Vector3 vLastPosition = transform.position;

        _ringCount = 0;

        transform.position = _spawnPosition;
        _rigidbody.rotation = _spawnRotation;

        _bounceDrop = false;
        _isRunning = false;
        _doingHomingAttack = false;
        _bumperEllapsed = _bumperDuration;

        if (_cameraManager != null)
        {
            _cameraManager.WarpCameras(_spawnPosition - vLastPosition);
        }
        ResetVelocity();
    }

    /// <summary>
    /// Restarts the level: the timer and start and finish flags are cleared and the respawn point
    /// goes back to the level start. It needs SetManager to have run, since the camera is used
    /// without a check. The countdown restarts only when a checkpoint manager is set.
    /// </summary>
    public void HardRespawn()
    {
        Vector3 vLastPosition = transform.position;
        
        hasStarted = false;
        hasFinished = false;
        _timer = 0f;

        _ringCount = 0;

        _spawnPosition = _initPosition;
        _spawnRotation = _initRotation;
        transform.position = _initPosition;
        _rigidbody.rotation = _initRotation;

        _bounceDrop = false;
        _isRunning = false;
        _doingHomingAttack = false;
        _bumperEllapsed = _bumperDuration;

        _cameraManager.WarpCameras(_initPosition - vLastPosition);
        ResetVelocity();
        if (_checkpointManager != null)
        {
            _checkpointManager.ResetCheckpoints();
            StartCoroutine(StartingCountdown());
        }
    }

    /// <summary>
    /// Stops the character and sends its name, time and finished flag to every client.
    /// </summary>
    public void ShowResults(bool pHasFinished)
    {
        ResetVelocity();
        _rigidbody.velocity = Vector3.zero;
        _hasControl = false;

        _photonView.RPC("CmdAddResults", RpcTarget.All, _playerName, _timer, pHasFinished);
    }

    [PunRPC]
    private void CmdAddResults(string pName, float pTimer, bool pHasFinished)
    {
        isReady = false;
        hasFinished = true;
        // Every client records this character as finished. The last argument tells SonicManager
        // whether this row belongs to the local player.
        FindObjectOfType<SonicManager>().AddPlayerInfos(pName, pTimer, pHasFinished, _photonView.IsMine);
    }

    /// <summary>
    /// Clears speeds, jump and turn progress, gravity and the accumulator, then applies at once.
    /// Only a moving platform's velocity can remain. _torque, _drift, _driftSlide and
    /// _normalSpeedEllapsed keep their values.
    /// </summary>
    public void ResetVelocity()
    {
        // Inputs
        _inputDirection = Vector3.zero;
        // Speed
        _normalSpeed = 0f;
        _speed = 0f;
        _jumpEllapsed = 0f;
        _torqueEllapsed = 0f;
        _driftEllapsed = 0f;
        _driftSlideEllapsed = 0f;
        _verticalVelocity = 0f;
        _moveDirection = Vector3.zero;
        _rigidbody.velocity = Vector3.zero;
        
        ApplyVelocity();
    }
}
