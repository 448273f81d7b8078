/*
 * Moves an enemy body around the child transforms of pathRoot as a closed loop: it slides between
 * each pair at a fixed speed, then turns over half a second. Movement advances in fixed-update
 * steps and stops at the end of a lap once the body is disabled. The body is then put back at the
 * start waypoint. Death and respawn are broadcast by RPC, and each respawn restarts the path from
 * startPath.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class EnemyMoving : Enemy
{
    [Header("Enemy parameters")]
    public GameObject enemy;
    public GameObject respawnFX;
    public GameObject deathFX;
    [Space]
    public int startPath;
    public Transform pathRoot;
    [Space]
    public float speed = 3f;

    private PhotonView _photonView;
    private Coroutine _moving;

    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        enemy.GetComponent<EnemyCollision>().SetEnemyController(this);
    }

    public override void StartMoving()
    {
        if (!_isMoving)
        {
            // Moving needs a waypoint to read and a positive speed to divide by, so an empty path
            // or zero speed never starts it.
            if (pathRoot.childCount > 0 && speed > 0)
            {
                _moving = StartCoroutine(Moving());
            }
        }
    }

    private IEnumerator Moving()
    {
        _isMoving = true;
        // Copied once, so the reset after the loop returns to the same waypoint this run started
        // from.
        int vStartIndex = startPath;
        enemy.transform.position = pathRoot.GetChild(vStartIndex).position;
        enemy.transform.rotation = pathRoot.GetChild(vStartIndex).rotation;
        int vLapStartIndex = vStartIndex;

        while(enemy.activeSelf)
        {
            // Only the first loop begins at startPath; later ones go on from the first waypoint,
            // where the wrap from the last one left the body.
            for (int i = vLapStartIndex; i < pathRoot.childCount; i++)
            {
                int vNextIndex = i + 1;
                // The last waypoint links back to the first, which closes the loop.
                if (vNextIndex >= pathRoot.childCount)
                {
                    vNextIndex = 0;
                }

                float vEllapsed = 0f;
                // Segment time is distance over speed. Waypoints 6 units apart at speed 3 take 2
                // seconds, which is 100 fixed steps at Unity's default 0.02.
                float vDuration = Vector3.Distance(pathRoot.GetChild(i).position, pathRoot.GetChild(vNextIndex).position) / speed;

                while (vEllapsed < vDuration)
                {
                    // Advances by fixedDeltaTime on each fixed-update wait, so segment timing
                    // follows the physics step rather than the frame rate.
                    vEllapsed += Time.fixedDeltaTime;
                    enemy.transform.position = Vector3.Lerp(pathRoot.GetChild(i).position, pathRoot.GetChild(vNextIndex).position,
                        vEllapsed / vDuration);

                    yield return new WaitForFixedUpdate();
                }

                // Also places the body on a zero-length segment, where the loop above never runs.
                enemy.transform.position = pathRoot.GetChild(vNextIndex).position;

                vEllapsed = 0f;
                vDuration = 0.5f;

                Quaternion vInitRotation = enemy.transform.rotation;
                // Points the body's forward from the waypoint just reached back toward the one it
                // came from.
                Quaternion vFinalRotation = Quaternion.LookRotation(pathRoot.GetChild(i).position - pathRoot.GetChild(vNextIndex).position, enemy.transform.up);

                while (vEllapsed < vDuration)
                {
                    vEllapsed += Time.fixedDeltaTime;

                    enemy.transform.rotation = Quaternion.Lerp(vInitRotation, vFinalRotation, vEllapsed / vDuration);

                    yield return new WaitForFixedUpdate();
                }

                enemy.transform.rotation = vFinalRotation;
            }

            vLapStartIndex = 0;
        }

        // Reached only when a lap ends with the body disabled. The body is put back on the start
        // waypoint.
        enemy.transform.position = pathRoot.GetChild(vStartIndex).position;
        enemy.transform.rotation = pathRoot.GetChild(vStartIndex).rotation;
    }

    public override void RespawnEnemy()
    {
        _photonView.RPC("CmdRespawnEnemy", RpcTarget.All);
    }

    protected override IEnumerator RespawningEnemy()
    {
        FMODUnity.RuntimeManager.PlayOneShot("event:/Ambiant/mob_destroy", transform.position);
        // The death effect appears at the body's current spot, while the respawn effect below uses
        // this object's position.
        Instantiate(deathFX, enemy.transform.position, enemy.transform.rotation);
        enemy.SetActive(false);

        yield return new WaitForSeconds(respawnDuration);

        Instantiate(respawnFX, transform.position, transform.rotation);

        yield return new WaitForSeconds(1f);

        enemy.SetActive(true);

        // A lap begun before the death may still be running, and would fight the new one.
        if (_moving != null)
        {
            StopCoroutine(_moving);
        }

        if (pathRoot.childCount > 0 && speed > 0)
        {
            _moving = StartCoroutine(Moving());
        }
    }

    [PunRPC]
    private void CmdRespawnEnemy()
    {
        StartCoroutine(RespawningEnemy());
    }
}
