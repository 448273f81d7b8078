/*
 * Plays a one-off spawn effect as soon as it is created, then destroys its own object. While the
 * particles play, a sphere grows from zero to sphereScaleMax over fxDuration. Over half that time,
 * it then fades its material alpha to zero while doubling in scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyRespawnFX : MonoBehaviour
{
    [Header("Objects")]
    public GameObject spawnSphere;
    public ParticleSystem spawnParticles;
    [Header("Parameters")]
    public float sphereScaleMax = 1f;
    public float fxDuration = 0.5f;

    private void Start()
    {
        StartCoroutine(SpawningFX());
    }

    private IEnumerator SpawningFX()
    {
        spawnParticles.Play();
        spawnSphere.SetActive(true);

        float vEllapsed = 0;
        float vDuration = fxDuration;

        while (vEllapsed < vDuration)
        {
            vEllapsed += Time.deltaTime;

            // Elapsed time can pass the duration on the last frame, but Lerp clamps, so the scale
            // never exceeds sphereScaleMax.
            spawnSphere.transform.localScale = Vector3.one * Mathf.Lerp(0f, sphereScaleMax, vEllapsed / vDuration);

            yield return null;
        }

        spawnParticles.Stop();

        Renderer vRenderer = spawnSphere.GetComponent<Renderer>();
        // Renderer.material hands back a per-renderer copy, so the fade changes only this sphere.
        Color vColor = vRenderer.material.color;
        float vAlpha = vColor.a;

        vEllapsed = 0;
        vDuration = fxDuration / 2;

        while(vEllapsed < vDuration)
        {
            vEllapsed += Time.deltaTime;

            vColor.a = Mathf.Lerp(vAlpha, 0, vEllapsed / vDuration);
            vRenderer.material.color = vColor;

            spawnSphere.transform.localScale = Vector3.one * Mathf.Lerp(sphereScaleMax, sphereScaleMax * 2f, vEllapsed / vDuration);

            yield return null;
        }

        Destroy(gameObject);
    }
}
