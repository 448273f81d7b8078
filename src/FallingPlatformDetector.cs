using System.Collections;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Trigger that drops its platform on every client when a player touches it, then puts the
/// platform back where it was.
/// </summary>
public class FallingPlatformDetector : MonoBehaviour
{
    public Transform platform;
    [Space]
    public float waitBeforeFall = 0.5f;
    public float fallDuration = 2f;
    public float fallSpeed = 5f;
    [Space]
    public float respawnDuration = 3f;

    private bool _isFalling;
    private PhotonView _photonView;

    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
    }

    public void StartFalling()
    {
        _photonView.RPC("CmdStartFalling", RpcTarget.All);
    }

    private IEnumerator Falling()
    {
        _isFalling = true;
        Vector3 vStartPosition = platform.position;

        // The short wait lets the player see the platform is about to go and jump off.
        yield return new WaitForSeconds(waitBeforeFall);

        float vEllapsed = 0f;
        while (vEllapsed < fallDuration)
        {
            vEllapsed += Time.deltaTime;
            platform.position += Vector3.down * fallSpeed * Time.deltaTime;

            yield return null;
        }

        yield return new WaitForSeconds(respawnDuration);

        // Snaps back to the position read before the fall, so falls never pile up.
        platform.position = vStartPosition;
        _isFalling = false;
    }

    [PunRPC]
    private void CmdStartFalling()
    {
        // Every touch during a fall sends the RPC again, so a running fall ignores it.
        if (!_isFalling)
        {
            StartCoroutine(Falling());
        }
    }
}
