/*
 * A collectible ring whose pickup is broadcast to every client through Photon. Each client plays a
 * particle burst, hides the mesh and disables the collider, then restores both after 10 seconds
 * with a second burst.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class NormalRing : MonoBehaviour
{
    public GameObject ringMesh;
    public GameObject ringParticlesPrefab;

    private Collider _collider;
    private PhotonView _photonView;

    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        _collider = GetComponent<Collider>();
    }

    public void TakeRing()
    {
        // CmdTakeRing ignores the bool argument.
        _photonView.RPC("CmdTakeRing", RpcTarget.All, false);
    }
    
    private IEnumerator TakingRing()
    {
        Instantiate(ringParticlesPrefab, transform.position, Quaternion.identity);
        ringMesh.SetActive(false);
        _collider.enabled = false;
        
        yield return new WaitForSeconds(10f);
        
        ringMesh.SetActive(true);
        _collider.enabled = true;
        Instantiate(ringParticlesPrefab, transform.position, Quaternion.identity);
    }
    
    [PunRPC]
    private void CmdTakeRing(bool pActivate)
    {
        StartCoroutine(TakingRing());
    }
}
