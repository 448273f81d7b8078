/*
 * Fires its UnityEvent only when the local player's own object enters the trigger, not other
 * clients' avatars.
 */
using UnityEngine;
using UnityEngine.Events;

public class TimeTrigger : MonoBehaviour
{
    public UnityEvent timeEvent;
    
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == SonicController.LocalPlayerInstance)
        {
            timeEvent.Invoke();
        }
    }
}
