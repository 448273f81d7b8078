/*
 * A flying version of the rocket enemy. It uses the same owner-side target list, shot timer and
 * 45-degree elevation check, and broadcasts CmdShoot so each client turns, charges for one second
 * and spawns a rocket. While active, it also bobs up and down around the position it had at Start.
 * It aims its arms from a separate reference transform.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class FlyEggRobot : Enemy
{
    [Header("Enemy objects")] 
    public GameObject enemy;
    public GameObject respawnFX;
    public GameObject deathFX;

    [Header("Rocket")] 
    public Transform rocketArms;
    public Transform rocketArmsRef;
    public Transform rocketSpawnTransform;
    public ParticleSystem spawnFX;
    
    [Space]
    public GameObject rockerPrefab;
    
    [Space]
    public float durationBetweenShoot = 2f;
    
    [Header("Parameters")]
    public float rotateSpeed = 20f;

    private float _ellapsed;
    private PhotonView _photonView;
    private List<GameObject> _sonicList;
    private bool _isShooting;
    /// <summary>
    /// Captured in Start, after base.Start, as the centre of the hover motion.
    /// </summary>
    private Vector3 _initPos;

    private FMOD.Studio.EventInstance _chargingEvent;

    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        enemy.GetComponent<EnemyCollision>().SetEnemyController(this);
        
        _sonicList = new List<GameObject>();
    }

    protected override void Start()
    {
        base.Start();
        _initPos = enemy.transform.position;
    }

    public override void StartMoving()
    {
        if (!_isMoving)
        {
            _isMoving = true;
        }
    }

    private void Update()
    {
        if(!enemy.activeSelf || !_isMoving)
            return;
        
        // The body rises and falls up to 0.15 units around _initPos; with Time.time times 2, one
        // cycle takes about 3.14 s. It also overrides any other height change while active.
        enemy.transform.position = _initPos + Vector3.up * 0.15f * Mathf.Sin(Time.time * 2f);
        
        // The bob above keeps running while a shot is in progress.
        if(_isShooting)
            return;
        
        if (_sonicList.Count <= 0)
        {
            _ellapsed = 0;
            return;
        }
        
        if (_ellapsed >= durationBetweenShoot)
        {
            // Random.Range with int bounds never returns Count, so the index is always valid.
            GameObject vTargetSonic = _sonicList[UnityEngine.Random.Range(0, _sonicList.Count)];
            Vector3 vTargetDir = vTargetSonic.transform.position - enemy.transform.position;
            Vector3 vFlatTargetDir =
                new Vector3(vTargetSonic.transform.position.x, enemy.transform.position.y,
                    vTargetSonic.transform.position.z) - enemy.transform.position;

            // Fires only when the target's elevation from the robot is at most 45 degrees; the
            // timer resets either way.
            if (Mathf.Abs(Vector3.Angle(vTargetDir, vFlatTargetDir)) <= 45f)
            {
                // Sends the position rather than the object, so every client aims at the same
                // point.
                _photonView.RPC("CmdShoot", RpcTarget.All, vTargetSonic.transform.position);
            }
                
            _ellapsed = 0;
        }
        else
        {
            _ellapsed += Time.deltaTime;
        }
    }

    [PunRPC]
    public void CmdShoot(Vector3 pTargetPosition)
    {
        if(!_isShooting)
            StartCoroutine(Shooting(pTargetPosition));
    }
    
    private IEnumerator Shooting(Vector3 vTargetPos)
    {
        _isShooting = true;
        
        
        Vector3 vWantedDirection =
            new Vector3(vTargetPos.x, enemy.transform.position.y, vTargetPos.z) - enemy.transform.position;
        // The target is flattened to the robot's height, so the body only yaws.
        Quaternion vWantedRotation = Quaternion.LookRotation(vWantedDirection, Vector3.up);
        Quaternion vInitRotation = enemy.transform.rotation;

        // Arm pitch is measured from rocketArmsRef rather than from the moving arms, then applied
        // as a local X rotation to rocketArms.
        Vector3 vArmWantedDirection = vTargetPos - rocketArmsRef.position;
        Quaternion vArmWantedRotation = Quaternion.Euler(Quaternion.LookRotation(vArmWantedDirection).eulerAngles.x, 0f, 0f);
        Quaternion vArmInitRotation = rocketArms.localRotation;
        
        float vEllapsed = 0.0f;
        // Turn time is angle divided by rotateSpeed; 180 degrees at 20 takes 9 s, and a zero angle
        // skips the loop.
        float vDuration = Mathf.Abs(Quaternion.Angle(enemy.transform.rotation, vWantedRotation)) / rotateSpeed;
        while (vEllapsed < vDuration)
        {
            vEllapsed += Time.deltaTime;
            enemy.transform.rotation = Quaternion.Lerp(vInitRotation, vWantedRotation, vEllapsed / vDuration);
            rocketArms.localRotation = Quaternion.Lerp(vArmInitRotation, vArmWantedRotation, vEllapsed / vDuration);
            yield return null;
        }
        
        // No charge effects start if the body was hidden during the turn.
        if (enemy.activeSelf)
        {
            spawnFX.Play();

            _chargingEvent = FMODUnity.RuntimeManager.CreateInstance("event:/Ambiant/robot_charging_loop");
            _chargingEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(rocketArms.position));
            _chargingEvent.start();
        }
        
        vEllapsed = 0.0f;
        vDuration = 1f;
        // A one-second charge that ends early if a respawn hides the body.
        while (enemy.activeSelf && vEllapsed < vDuration)
        {
            vEllapsed += Time.deltaTime;
            yield return null;
        }
        
        if (enemy.activeSelf)
        {
            Instantiate(rockerPrefab, rocketSpawnTransform.position, rocketSpawnTransform.rotation);
        }

        _chargingEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        _chargingEvent.release();
        
        _isShooting = false;
    }

    public void AddSonic(GameObject vSonic)
    {
        // Only the owner tracks targets, and only after StartMoving.
        if (_photonView.IsMine && _isMoving)
        {
            _sonicList.Add(vSonic);
        }
    }
    
    public void RemoveSonic(GameObject vSonic)
    {
        if (_photonView.IsMine && _isMoving)
        {
            // Removes only the first matching entry.
            for (int vIndex = 0; vIndex < _sonicList.Count; vIndex++)
            {
                if (_sonicList[vIndex] == vSonic)
                {
                    _sonicList.RemoveAt(vIndex);
                        
                    break;
                }
            }
        }
    }

    public override void RespawnEnemy()
    {
        // CmdRespawnEnemy ignores the bool argument.
        _photonView.RPC("CmdRespawnEnemy", RpcTarget.All, false);
    }
    
    /// <summary>
    /// Runs on every client: hide the body, wait respawnDuration, spawn the respawn effect, and
    /// show it one second later with the shot timer cleared.
    /// </summary>
    protected override IEnumerator RespawningEnemy()
    {
        FMODUnity.RuntimeManager.PlayOneShot("event:/Ambiant/mob_destroy", transform.position);
        Instantiate(deathFX, transform.position, transform.rotation);
        enemy.SetActive(false);
        
        yield return new WaitForSeconds(respawnDuration);
        
        Instantiate(respawnFX, transform.position, transform.rotation);
        yield return new WaitForSeconds(1f);
        enemy.SetActive(true);
        _ellapsed = 0f;
    }
    
    [PunRPC]
    private void CmdRespawnEnemy(bool pActivate)
    {
        StartCoroutine(RespawningEnemy());
    }
}
