/*
 * Cycles an enemy through an idle wait, a flashing warning and a lightning phase in which its body
 * is tagged "Trap" instead of "Enemy". Every wait goes through Waiting, which ends early once the
 * body is disabled. Killing the enemy therefore plays out the rest of the cycle at once, and the
 * Lightning loop exits. Death and respawn are broadcast by RPC to all clients, and each respawn
 * starts a new Lightning run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class EnemyHiwatt : Enemy
{
    [Header("Enemy parameters")]
    public GameObject enemy;
    public GameObject respawnFX;
    public GameObject deathFX;
    [Space]
    public float durationBetweenAttacks = 6f;
    public float attackDuration = 2f;
    public float flashDuration = 0.25f;
    [Header("FX")]
    public Renderer enemyRenderer;
    public ParticleSystem lightningParticles;

    private PhotonView _photonView;

    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        enemy.GetComponent<EnemyCollision>().SetEnemyController(this);
    }

    public override void StartMoving()
    {
        if (!_isMoving)
        {
            StartCoroutine(Lightning());
        }
    }

    private IEnumerator Lightning()
    {
        _isMoving = true;
        gameObject.tag = "Enemy";
        // Resets the second material's _light value and the particles, so each run starts idle,
        // including after a death that cut off an attack.
        enemyRenderer.materials[1].SetFloat("_light", 0f);
        lightningParticles.Stop();

        while(enemy.activeSelf)
        {
            // After death these waits return at once, so the remaining steps run without delay
            // before the while check ends the loop.
            yield return StartCoroutine(Waiting(durationBetweenAttacks));

            yield return StartCoroutine(AnticipatingAttack());
            lightningParticles.Play();
            // The tag stays "Trap" only for attackDuration and goes back to "Enemy" even if that
            // wait is cut short.
            enemy.tag = "Trap";
            yield return StartCoroutine(Waiting(attackDuration));
            enemy.tag = "Enemy";

            enemyRenderer.materials[1].SetFloat("_light", 0f);
            lightningParticles.Stop();
        }
    }

    /// <summary>
    /// Blinks the light at shorter and shorter intervals. With flashDuration 0.25, each on and off
    /// half lasts 0.25, about 0.167, 0.125, 0.1 and about 0.083 seconds, 1.45 seconds in all. The
    /// light is then left at 0.8 for the attack.
    /// </summary>
    private IEnumerator AnticipatingAttack()
    {
        enemyRenderer.materials[1].SetFloat("_light", 0.5f);
        yield return StartCoroutine(Waiting(flashDuration));
        enemyRenderer.materials[1].SetFloat("_light", 0f);
        yield return StartCoroutine(Waiting(flashDuration));
        enemyRenderer.materials[1].SetFloat("_light", 0.5f);
        yield return StartCoroutine(Waiting(flashDuration / 1.5f));
        enemyRenderer.materials[1].SetFloat("_light", 0f);
        yield return StartCoroutine(Waiting(flashDuration / 1.5f));
        enemyRenderer.materials[1].SetFloat("_light", 0.5f);
        yield return StartCoroutine(Waiting(flashDuration / 2f));
        enemyRenderer.materials[1].SetFloat("_light", 0f);
        yield return StartCoroutine(Waiting(flashDuration / 2f));
        enemyRenderer.materials[1].SetFloat("_light", 0.5f);
        yield return StartCoroutine(Waiting(flashDuration / 2.5f));
        enemyRenderer.materials[1].SetFloat("_light", 0f);
        yield return StartCoroutine(Waiting(flashDuration / 2.5f));
        enemyRenderer.materials[1].SetFloat("_light", 0.5f);
        yield return StartCoroutine(Waiting(flashDuration / 3f));
        enemyRenderer.materials[1].SetFloat("_light", 0f);
        yield return StartCoroutine(Waiting(flashDuration / 3f));
        enemyRenderer.materials[1].SetFloat("_light", 0.8f);
    }

    /// <summary>
    /// A frame-based timer on deltaTime that stops when pDuration is reached or the body is
    /// disabled. A duration of zero or less never enters the loop.
    /// </summary>
    private IEnumerator Waiting(float pDuration)
    {
        float vEllapsed = 0;
        while (vEllapsed < pDuration && enemy.activeSelf)
        {
            vEllapsed += Time.deltaTime;
            yield return null;
        }
    }

    public override void RespawnEnemy()
    {
        // Sent to all clients, this one included, so every copy runs the same death and respawn.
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

        // Started directly rather than through StartMoving, because _isMoving stays true.
        StartCoroutine(Lightning());
    }

    [PunRPC]
    private void CmdRespawnEnemy(bool pActivate)
    {
        StartCoroutine(RespawningEnemy());
    }
}
