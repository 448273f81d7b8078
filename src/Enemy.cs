/*
 * Base for enemies that respawn after respawnDuration. RespawnEnemy and RespawningEnemy do nothing
 * here; subclasses override them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Enemy : MovingObject
{
    [Header("Respawn")]
    public float respawnDuration = 10f;

    public virtual void RespawnEnemy() { }

    protected virtual IEnumerator RespawningEnemy()
    {
        yield return null;
    }
}
