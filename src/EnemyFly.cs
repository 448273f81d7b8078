/*
 * Bobs an enemy body up and down around its rest point and runs a networked death-and-respawn
 * cycle. RespawnEnemy sends an RPC to every client. Each client then hides the body, waits, plays
 * the respawn effect, shows the body again and restarts the bobbing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class EnemyFly : Enemy
{
    [Header("Enemy parameters")]
    public GameObject enemy;
    public GameObject respawnFX;
    public GameObject deathFX;
    [Space]
    public float speed = 3f;
    public float heightOffset = 1f;
    
    private PhotonView _photonView;
    private Vector3 _initPos;

    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        enemy.GetComponent<EnemyCollision>().SetEnemyController(this);
    }

    public override void StartMoving()
    {
        if (!_isMoving && speed > 0)
        {
            StartCoroutine(Flying());
        }
    }

    private IEnumerator Flying()
    {
        _isMoving = true;
        _initPos = enemy.transform.position;
        // Gives each run a random phase between 0 and π, so enemies started together bob out of
        // step.
        float vStartTime = Time.time + Random.Range(0, Mathf.PI);

        while(enemy.activeSelf)
        {
            // The sine swings the body up to heightOffset above and below _initPos. At speed 3,
            // one full cycle takes about 2.1 seconds.
            enemy.transform.position = _initPos + Vector3.up * Mathf.Sin(Time.time * speed - vStartTime) * heightOffset;

            yield return new WaitForFixedUpdate();
        }

        // Once the body is disabled the loop ends and the body returns to its rest point, so the
        // next Flying run reads the right _initPos.
        enemy.transform.position = _initPos;
    }

    public override void RespawnEnemy()
    {
        _photonView.RPC("CmdRespawnEnemy", RpcTarget.All, false);
    }

    protected override IEnumerator RespawningEnemy()
    {
        FMODUnity.RuntimeManager.PlayOneShot("event:/Ambiant/mob_destroy", transform.position);
        Instantiate(deathFX, transform.position, transform.rotation);
        enemy.SetActive(false);

        yield return new WaitForSeconds(respawnDuration);

        Instantiate(respawnFX, transform.position, transform.rotation);

        yield return new WaitForSeconds(1f);

        enemy.SetActive(true);

        if (speed > 0)
        {
            // Started directly because _isMoving stays true after the first run, which makes
            // StartMoving do nothing.
            StartCoroutine(Flying());
        }
    }

    [PunRPC]
    private void CmdRespawnEnemy(bool pActivate)
    {
        StartCoroutine(RespawningEnemy());
    }
}
