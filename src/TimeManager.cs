/*
 * Switches the local player between a past and a future copy of the level that sit apart along X.
 * TravelTime fades to white and back. At full white it shifts the player and cameras by the offset
 * and swaps the static objects, skybox, ambient light and fog. _isInFuture, set only by SetPast
 * and SetFuture, decides which way the next jump goes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TimeManager : MonoBehaviour
{
    /// <summary>
    /// Start replaces this with the future root's world X, and each jump shifts by exactly that
    /// amount.
    /// </summary>
    private float _offset = 5000f;

    public Image fade;
    
    [Header("Past")] 
    public GameObject past;
    public GameObject pastStaticObjects;
    public Material pastSkybox;
    public Color pastColor;
    public Color pastFog;
    
    [Header("Future")]
    public GameObject future;
    public GameObject futureStaticObjects;
    public Material futureSkybox;
    public Color futureColor;
    public Color futurefog;

    private bool _isTraverling;
    private SonicManager _manager;
    private bool _isInFuture;

    private void Awake()
    {
        _manager = FindObjectOfType<SonicManager>();
    }

    private void Start()
    {
        _offset = future.transform.position.x;
            
        // Every session begins in the past, whatever the scene had active.
        SetPast();
    }

    public void TravelTime()
    {
        // Calls during a running transition are ignored.
        if (!_isTraverling)
        {
            StartCoroutine(TravelingTime());
        }
    }

    private IEnumerator TravelingTime()
    {
        _isTraverling = true;

        fade.gameObject.SetActive(true);
        
        float vEllapsed = 0;
        // Each half of the fade takes 0.15 s, so the swap happens behind a fully white screen.
        float vDuration = 0.15f;
        while (vEllapsed < vDuration)
        {
            vEllapsed += Time.deltaTime;
            fade.color = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, vEllapsed / vDuration));
            yield return null;
        }
        
        fade.color = new Color(1f, 1f, 1f, 1f);

        SwitchTime();
            
        vEllapsed = 0;
        while (vEllapsed < vDuration)
        {
            vEllapsed += Time.deltaTime;
            fade.color = new Color(1f, 1f, 1f, Mathf.Lerp(1f, 0f, vEllapsed / vDuration));
            yield return null;
        }

        fade.gameObject.SetActive(false);
        _isTraverling = false;
    }

    private void SwitchTime()
    {
        if (_isInFuture)
        {
            // The player and the cameras move by the same vector, so the view keeps its framing.
            SonicController.LocalPlayerInstance.transform.position -= Vector3.right * _offset;
            _manager.cameraManager.WarpCameras(Vector3.right * -_offset);
            SetPast();
        }
        else
        {
            SonicController.LocalPlayerInstance.transform.position += Vector3.right * _offset;
            _manager.cameraManager.WarpCameras(Vector3.right * _offset);
            SetFuture();
        }
    }

    public void SetPast()
    {
        pastStaticObjects.SetActive(true);
        futureStaticObjects.SetActive(false);
        RenderSettings.skybox = pastSkybox;
        RenderSettings.ambientLight = pastColor;
        RenderSettings.fogColor = pastFog;
        _isInFuture = false;
    }

    public void SetFuture()
    {
        pastStaticObjects.SetActive(false);
        futureStaticObjects.SetActive(true);
        RenderSettings.skybox = futureSkybox;
        RenderSettings.ambientLight = futureColor;
        RenderSettings.fogColor = futurefog;
        _isInFuture = true;
    }
}
