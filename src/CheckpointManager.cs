/*
 * Keeps at most one child checkpoint lit: each activation blacks out the emission of every child,
 * then tints the chosen one with an HDR colour.
 */
using UnityEngine;

public class CheckpointManager : MonoBehaviour
{
    /// <summary>
    /// No alpha picker, HDR enabled, so emission intensity can go above 1.
    /// </summary>
    [ColorUsage(false, true)]
    public Color checkpointActiveColor;

    public void SetCheckpoint(GameObject pCheckpoint)
    {
        foreach (Transform vCheckpoint in transform)
        {
            vCheckpoint.GetComponent<Checkpoint>().ResetColor();
        }
        
        pCheckpoint.GetComponent<Checkpoint>().SetColor(checkpointActiveColor);
    }

    public void ResetCheckpoints()
    {
        foreach (Transform vCheckpoint in transform)
        {
            vCheckpoint.GetComponent<Checkpoint>().ResetColor();
        }
    }
}
