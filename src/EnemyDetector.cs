/*
 * A trigger volume that forwards players entering or leaving it to the linked enemy's AddSonic and
 * RemoveSonic by SendMessage.
 */
using UnityEngine;

public class EnemyDetector : MonoBehaviour
{
    public Enemy enemy;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            enemy.SendMessage("AddSonic", other.gameObject);
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            enemy.SendMessage("RemoveSonic", other.gameObject);
        }
    }
}
