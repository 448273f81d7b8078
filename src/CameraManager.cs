/*
 * Switches among a free-look follow camera, a running camera and an aim camera, and drives the
 * running camera's lens, height and a speed particle effect from a normalized speed.
 * SetCameraTarget must run before WarpCameras, because the warp passes the targets it stores.
 * UpdateCameras is built to run every frame. While _overrideCamera is set, it still keeps
 * cameraDirection level with the camera, but it stops switching cameras and tuning the speed
 * effects. Start applies saved input-inversion settings from PlayerPrefs.
 */
using UnityEngine;

using Cinemachine;

public class CameraManager : MonoBehaviour
{
    [Header("Camera")]
    public Transform camera;

    [Header("Virtual Cameras")]
    public CinemachineFreeLook normalCamera;
    public CinemachineVirtualCamera speedCamera;
    public CinemachineVirtualCamera aimCamera;

    [Header("Camera Direction")]
    public Transform cameraDirection;

    [Header("Speed FX")]
    public ParticleSystem speedParticles;
    [Space]
    public float minSpeed = 20f;
    public float maxSpeed = 100f;
    public float maxEmission = 100f;
    [Space]
    public float minEmission;

    private Transform _playerTransform;
    private Transform _speedTransform;
    /// <summary>
    /// Set by SetAimCamera and SetOverrideCamera. While true, UpdateCameras leaves camera
    /// activation, lens and particles untouched.
    /// </summary>
    private bool _overrideCamera;
    private CinemachineVirtualCamera overrideCamera;

    private void Start()
    {
        UpdateSettings();
    }

    public void SetCameraTarget(Transform pNormalTarget, Transform pSpeedTarget)
    {
        _playerTransform = pNormalTarget;
        _speedTransform = pSpeedTarget;
        normalCamera.m_Follow = pNormalTarget;
        normalCamera.m_LookAt = pNormalTarget;
        speedCamera.m_Follow = pSpeedTarget;
        speedCamera.m_LookAt = pSpeedTarget;
        aimCamera.m_Follow = pNormalTarget;
        aimCamera.m_LookAt = pNormalTarget;
    }

    public void UpdateCameras(bool pIsRunning, float pSpeedNormalized)
    {
        // Keeps only the main camera's yaw, so cameraDirection gives a level heading. It runs
        // before the override check, so it stays current in aim mode too.
        cameraDirection.eulerAngles = new Vector3(0, camera.transform.eulerAngles.y, 0);

        if (_overrideCamera) return;

        speedCamera.gameObject.SetActive(pIsRunning);
        normalCamera.gameObject.SetActive(!pIsRunning);

        // Eases toward the target field of view instead of jumping to it. At speed 0.5 the target
        // is Lerp(40, 80, 0.5) = 60, and at 60 fps each frame closes about 3% of the remaining
        // gap.
        speedCamera.m_Lens.FieldOfView = Mathf.Lerp(speedCamera.m_Lens.FieldOfView, Mathf.Lerp(40, 80, pSpeedNormalized), Time.deltaTime * 2f);

        CinemachineTransposer vTransposer = speedCamera.GetCinemachineComponent<CinemachineTransposer>();
        
        // Same easing for follow height: the target goes from 3 at rest down to 2 at full speed.
        vTransposer.m_FollowOffset.y = Mathf.Lerp(vTransposer.m_FollowOffset.y, Mathf.Lerp(3f, 2f, pSpeedNormalized), Time.deltaTime * 2f);

        // The lens shift is set outright rather than eased, rising from 0 to 0.1 at full speed.
        speedCamera.m_Lens.LensShift = new Vector2(0, Mathf.Lerp(0, 0.1f, pSpeedNormalized));

        ManageSpeedParticles(pSpeedNormalized);
    }

    public void WarpCameras(Vector3 pDeltaPosition)
    {
        // Tells each virtual camera that its target jumped by pDeltaPosition, so the camera moves
        // with it instead of damping across the gap.
        normalCamera.OnTargetObjectWarped(_playerTransform, pDeltaPosition);
        speedCamera.OnTargetObjectWarped(_speedTransform, pDeltaPosition);
        aimCamera.OnTargetObjectWarped(_playerTransform, pDeltaPosition);

        // After the warp, the free-look orbit goes back to horizontal value 0 and the middle of
        // the vertical axis.
        normalCamera.m_XAxis.Value = 0f;
        normalCamera.m_YAxis.Value = 0.5f;
    }

    private void ManageSpeedParticles(float pSpeedNormalized)
    {
        // The particles follow whichever camera UpdateCameras just enabled: they play only while
        // the speed camera object is active.
        if(speedCamera.gameObject.activeSelf)
        {
            if (!speedParticles.isPlaying) speedParticles.Play();
        }
        else
        {
            if (speedParticles.isPlaying) speedParticles.Stop();
        }

        var vMain = speedParticles.main;
        // The negative start speed sends particles against their emit direction. With the
        // defaults, speed 0.5 gives -Lerp(20, 100, 0.5) = -60.
        vMain.startSpeed = -1f * Mathf.Lerp(minSpeed, maxSpeed, pSpeedNormalized);

        var vEmission = speedParticles.emission;
        // With minEmission at 0 and maxEmission at 100, speed 0.5 emits 50 particles per second.
        vEmission.rateOverTime = Mathf.Lerp(minEmission, maxEmission, pSpeedNormalized);
    }

    /// <summary>
    /// Neither this method nor SetNormalCamera reads the override flag. When the flag is clear, the
    /// next UpdateCameras call re-chooses the camera from pIsRunning.
    /// </summary>
    public void SetSpeedCamera()
    {
        speedCamera.gameObject.SetActive(true);
        normalCamera.gameObject.SetActive(false);
    }

    public void SetNormalCamera()
    {
        speedCamera.gameObject.SetActive(false);
        normalCamera.gameObject.SetActive(true);
    }

    public void SetAimCamera(bool pOverride)
    {
        _overrideCamera = pOverride;

        // Leaving aim mode enables both the speed and the normal camera, and the next
        // UpdateCameras call turns one of them off.
        speedCamera.gameObject.SetActive(!pOverride);
        normalCamera.gameObject.SetActive(!pOverride);

        if (pOverride && speedParticles.isPlaying)
            speedParticles.Stop();

        aimCamera.gameObject.SetActive(pOverride);
    }

    public void SetOverrideCamera(bool pOverride, CinemachineVirtualCamera pVirtualCamera = null)
    {
        _overrideCamera = pOverride;

        speedCamera.gameObject.SetActive(!pOverride);
        normalCamera.gameObject.SetActive(!pOverride);

        // The given camera is switched together with the flag, so clearing the flag only turns off
        // the camera passed in that call.
        pVirtualCamera.gameObject.SetActive(pOverride);
    }

    public void UpdateSettings()
    {
        if (PlayerPrefs.HasKey("invert_camera_x"))
        {
            // X inversion is on when the stored value is 0, while Y inversion below is on when it
            // is 1. A missing key leaves the inspector value as it is.
            normalCamera.m_XAxis.m_InvertInput = PlayerPrefs.GetInt("invert_camera_x") == 0 ? true : false;

        }
        if (PlayerPrefs.HasKey("invert_camera_y"))
        {
            normalCamera.m_YAxis.m_InvertInput = PlayerPrefs.GetInt("invert_camera_y") == 1 ? true : false;

        }
    }
}
