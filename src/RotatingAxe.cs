/*
 * A pendulum that, once StartMoving is called, swings about its local Z axis between minus and
 * plus rotationRange from its starting rotation.
 */
using UnityEngine;

public class RotatingAxe : MovingObject
{
    public float speed = 3f;
    [Range(0f, 180f)]
    public float rotationRange = 45f;

    private Quaternion _minRotZ;
    private Quaternion _maxRotZ;
    
    [Space]
    [Range(0f, 1f)]
    public float startRotationNormalized;
    private float _startTime;
    
    protected override void Start()
    {
        // Subtracted from Time.time to shift where in the swing the axe starts.
        _startTime = startRotationNormalized * Mathf.PI;
        
        _minRotZ = transform.rotation * Quaternion.Euler(0f, 0f, -rotationRange);
        _maxRotZ = transform.rotation * Quaternion.Euler(0f, 0f, rotationRange);
        
        base.Start();
    }

    public override void StartMoving()
    {
        _isMoving = true;
    }

    private void FixedUpdate()
    {
        if (_isMoving)
        {
            // Maps the sine from -1..1 to 0..1 for the Lerp; at speed 3, one full swing back and
            // forth takes about 2.1 s.
            float vSwing = (Mathf.Sin((Time.time - _startTime) * speed) + 1f) / 2f;
            
            transform.rotation = Quaternion.Lerp(_minRotZ, _maxRotZ, vSwing);
        }
    }
}
