/*
 * A ground enemy that turns toward a randomly chosen player in range and fires a rocket. On the
 * owning client, EnemyDetector fills a target list, and Update runs a shot timer. When the timer
 * expires and the target is within 45 degrees of the horizontal, Update broadcasts CmdShoot to all
 * clients. Each client then runs Shooting locally: turn, charge for one second with an FMOD loop,
 * spawn the rocket. Respawn is broadcast too, so every client hides and restores the body in step.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class EggRobot : Enemy
{
    public bool isDebug;
    
    [Header("Enemy objects")] 
    public GameObject enemy;
    public GameObject respawnFX;
    public GameObject deathFX;

    [Header("Rocket")] 
    public Transform rocketArms;
    public Transform rocketSpawnTransform;
    public ParticleSystem spawnFX;
    
    [Space]
    public GameObject rockerPrefab;
    
    [Space]
    public float durationBetweenShoot = 2f;
    
    [Header("Parameters")]
    public float rotateSpeed = 20f;

    /// <summary>
    /// The shot timer only advances while at least one target is listed and drops to zero when the
    /// list empties.
    /// </summary>
    private float _ellapsed;
    private PhotonView _photonView;
    private Animator _animator;
    /// <summary>
    /// Targets are added only on the owner, so on other clients this list stays empty and Update
    /// never fires a shot from there.
    /// </summary>
    private List<GameObject> _sonicList;
    /// <summary>
    /// Stays true for the whole Shooting coroutine; Update and CmdShoot both bail while it is set,
    /// so shots never overlap.
    /// </summary>
    private bool _isShooting;

    private FMOD.Studio.EventInstance _chargingEvent;

    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        _animator = enemy.GetComponent<Animator>();
        enemy.GetComponent<EnemyCollision>().SetEnemyController(this);
        
        _sonicList = new List<GameObject>();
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

        if (isDebug) Debug.Log("IS MOVING");
        
        if(_isShooting)
            return;
        
        if (_sonicList.Count <= 0)
        {
            _ellapsed = 0;
            return;
        }
        
        if (isDebug) Debug.Log("SONIC COUNT: " + _sonicList.Count);
            
        if (_ellapsed >= durationBetweenShoot)
        {
            if (isDebug) Debug.Log("CHOOSE SONIC");
            
            // Random.Range with int bounds excludes the upper one, so any index from 0 to Count-1
            // can be picked.
            GameObject vTargetSonic = _sonicList[UnityEngine.Random.Range(0, _sonicList.Count)];
            Vector3 vTargetDir = vTargetSonic.transform.position - enemy.transform.position;
            // The target with its height flattened to the robot's, so the angle between the two
            // vectors is the target's elevation. A player 10 units away horizontally and 10 up
            // gives 45 degrees and fires; 11 up gives about 48 and does not.
            Vector3 vFlatTargetDir =
                new Vector3(vTargetSonic.transform.position.x, enemy.transform.position.y,
                    vTargetSonic.transform.position.z) - enemy.transform.position;
            
            if(isDebug) Debug.Log("ANGLE: " + Mathf.Abs(Vector3.Angle(vTargetDir, vFlatTargetDir)));
            if (Mathf.Abs(Vector3.Angle(vTargetDir, vFlatTargetDir)) <= 45f)
            {
                // Sends the position rather than the object, so every client aims at the same
                // point.
                _photonView.RPC("CmdShoot", RpcTarget.All, vTargetSonic.transform.position);
            }
                
            // Resets even when the angle check fails, so the next attempt waits a full
            // durationBetweenShoot.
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
        
        if(isDebug)
            Debug.Log("START SHOOTING");
        
        _animator.SetBool("walk", true);
        
        // The target is projected onto the robot's height so the body only yaws and stays upright.
        Vector3 vWantedDirection =
            new Vector3(vTargetPos.x, enemy.transform.position.y, vTargetPos.z) - enemy.transform.position;
        Quaternion vWantedRotation = Quaternion.LookRotation(vWantedDirection, Vector3.up);
        Quaternion vInitRotation = enemy.transform.rotation;

        Vector3 vArmWantedDirection = vTargetPos - rocketArms.position;
        // The arms keep only the pitch of the look direction, applied as a local X rotation.
        Quaternion vArmWantedRotation = Quaternion.Euler(Quaternion.LookRotation(vArmWantedDirection).eulerAngles.x, 0f, 0f);
        Quaternion vArmInitRotation = rocketArms.localRotation;
        
        float vEllapsed = 0.0f;
        // Turn time scales with the angle: 90 degrees at rotateSpeed 20 takes 4.5 s. If the robot
        // already faces the target, the duration is 0 and the loop is skipped.
        float vDuration = Mathf.Abs(Quaternion.Angle(enemy.transform.rotation, vWantedRotation)) / rotateSpeed;
        while (vEllapsed < vDuration)
        {
            if (isDebug)
                Debug.Log("IS ROTATING");
            
            vEllapsed += Time.deltaTime;
            enemy.transform.rotation = Quaternion.Lerp(vInitRotation, vWantedRotation, vEllapsed / vDuration);
            rocketArms.localRotation = Quaternion.Lerp(vArmInitRotation, vArmWantedRotation, vEllapsed / vDuration);
            yield return null;
        }
        
        _animator.SetBool("walk", false);
        
        // If the body was hidden by a respawn during the turn, no charge effects start.
        if (enemy.activeSelf)
        {
            spawnFX.Play();

            _chargingEvent = FMODUnity.RuntimeManager.CreateInstance("event:/Ambiant/robot_charging_loop");
            _chargingEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(rocketArms.position));
            _chargingEvent.start();
        }
        
        vEllapsed = 0.0f;
        vDuration = 1f;
        // A one-second charge, cut short if the body is hidden.
        while (enemy.activeSelf && vEllapsed < vDuration)
        {
            if (isDebug)
                Debug.Log("IS CHARGING");
            
            vEllapsed += Time.deltaTime;
            yield return null;
        }
        
        if (enemy.activeSelf)
        {
            if (isDebug) Debug.Log("SHOOT");
            Instantiate(rockerPrefab, rocketSpawnTransform.position, rocketSpawnTransform.rotation);
        }

        _chargingEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        _chargingEvent.release();
        
        _isShooting = false;
    }

    public void AddSonic(GameObject vSonic)
    {
        // Only the owner tracks targets, and only after StartMoving; players already inside the
        // trigger before then are not recorded.
        if (_photonView.IsMine && _isMoving)
        {
            _sonicList.Add(vSonic);
            Debug.Log("ADD SONIC: " + vSonic.name);
        }
    }
    
    public void RemoveSonic(GameObject vSonic)
    {
        if (_photonView.IsMine && _isMoving)
        {
            // Removes just the first matching entry, so a player added twice needs two exits to
            // drop out.
            for (int vIndex = 0; vIndex < _sonicList.Count; vIndex++)
            {
                if (_sonicList[vIndex] == vSonic)
                {
                    _sonicList.RemoveAt(vIndex);
                    
                    Debug.Log("REMOVE SONIC: " + vSonic.name);
                    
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
    /// Runs on every client: hide the body, wait respawnDuration, spawn the respawn effect, then
    /// show the body one second later with a fresh shot timer.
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
        
        _animator.SetBool("walk", false);
    }
    
    [PunRPC]
    private void CmdRespawnEnemy(bool pActivate)
    {
        StartCoroutine(RespawningEnemy());
    }
}
