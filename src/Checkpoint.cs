/*
 * Lights up a child checkpoint by tinting the emission of its renderer's materials. Activation
 * goes through the CheckpointManager on the parent, which blacks out every sibling before tinting
 * this one.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    private CheckpointManager _checkpointManager;
    private Renderer _renderer;

    private void Awake()
    {
        _checkpointManager = transform.parent.GetComponent<CheckpointManager>();
        _renderer = GetComponent<Renderer>();
    }

    public void SetColor(Color pColor)
    {
        // Only material slots 0 and 2 get the active colour, while ResetColor blacks out every
        // slot.
        _renderer.materials[0].SetColor("_EmissionColor", pColor);
        _renderer.materials[2].SetColor("_EmissionColor", pColor);
    }

    public void ResetColor()
    {
        for (int vIndex = 0; vIndex < _renderer.materials.Length; vIndex++)
        {
            _renderer.materials[vIndex].SetColor("_EmissionColor", Color.black);
        }
    }

    public void SetCheckpoint()
    {
        _checkpointManager.SetCheckpoint(gameObject);
    }
}
