/*
 * Passes damage on the enemy body to its controller, which SetEnemyController must set before
 * TakeDamage is called.
 */
using UnityEngine;

public class EnemyCollision : MonoBehaviour
{
    private Enemy _enemyController;

    public void SetEnemyController(Enemy pController)
    {
        _enemyController = pController;
    }

    public void TakeDamage()
    {
        _enemyController.RespawnEnemy();
    }
}
