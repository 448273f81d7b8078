using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Base for the level's moving hazards and enemies; they stay still until StartMoving, which the
/// race countdown calls, or their own Start in the Hub.
/// </summary>
public class MovingObject : MonoBehaviour
{
    protected bool _isMoving;

    protected virtual void Start()
    {
        // The Hub has no countdown and QuickLauncher skips it, so nothing else would start these
        // objects there.
        if (SceneManager.GetActiveScene().name == "Hub")
        {
            StartMoving();
        }
    }

    public virtual void StartMoving()
    {
        _isMoving = true;
    }
}
