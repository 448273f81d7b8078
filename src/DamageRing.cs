/*
 * A networked ring that blinks its visual on and off. Photon destroys it either after a fixed
 * lifetime or when DestroyRing is called, which first spawns a particle burst on every client.
 */
using Photon.Pun;
using UnityEngine;

public class DamageRing : MonoBehaviour
{
    [Space]
    public float damageDuration = 3f;
    public float blinkDuration = 0.1f;

    [Space] 
    public GameObject ringVisual;
    public GameObject ringParticlePrefab;

    private float _damageEllapsed;
    private float _blinkEllapsed;
    
    private PhotonView _photonView;

    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
    }

    private void Update()
    {
        // The visual toggles each time the timer passes blinkDuration, so at 0.1 s it goes on or
        // off about ten times a second.
        if (_blinkEllapsed < blinkDuration)
        {
            _blinkEllapsed += Time.deltaTime;
        }
        else
        {
            _blinkEllapsed = 0f;
            ringVisual.SetActive(!ringVisual.activeSelf);
        }
        
        _damageEllapsed += Time.deltaTime;

        // Only the owner calls PhotonNetwork.Destroy; other clients keep counting and wait for the
        // network removal.
        if (_damageEllapsed >= damageDuration && _photonView.IsMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }

    public void DestroyRing()
    {
        _photonView.RPC("CmdDestroyRing", RpcTarget.All);
    }

    [PunRPC]
    private void CmdDestroyRing()
    {
        Instantiate(ringParticlePrefab, transform.position, transform.rotation);
        
        if (_photonView.IsMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }
}
