/*
 * A hazard that, once started, waits waitBeforeStart seconds, then repeatedly moves between its
 * own position and its first child's position. The path follows moveCurve, with a waitDuration
 * pause between runs.
 */
using System.Collections;
using UnityEngine;

public class LavaBall : MovingObject
{
    public float waitBeforeStart = 2f;
    
    [Space] 
    public float speed = 5f;
    public float waitDuration = 2f;
    [Space]
    public AnimationCurve moveCurve;
    
    [Space]
    public Transform pathNode;

    private Vector3 _initPos;
    private Vector3 _finalPos;
    private float _distance;
    private float _ellapsed;
    private float _duration;

    public override void StartMoving()
    {
        // A zero or negative speed would give an infinite or negative duration, so the ball never
        // starts.
        if(speed <= 0f)
            return;

        if (!_isMoving)
        {
            StartCoroutine(Moving());
        }
    }

    private IEnumerator Moving()
    {
        _isMoving = true;
        _initPos = transform.position;
        // Read once, so later moves of the child do not change the path.
        _finalPos = transform.GetChild(0).position;
        _distance = Vector3.Distance(_initPos, _finalPos);
        // Half of distance over speed: 10 units at speed 5 gives a 1 s run.
        _duration = _distance / speed / 2f;
        
        yield return new WaitForSeconds(waitBeforeStart);
        
        while (_isMoving)
        {
            _ellapsed = 0;
            FMODUnity.RuntimeManager.PlayOneShot("event:/Ambiant/lava ball", transform.position);
            while (_ellapsed < _duration)
            {
                // Steps by fixedDeltaTime and yields WaitForFixedUpdate, so the motion is tied to
                // the physics tick.
                _ellapsed += Time.fixedDeltaTime;
                transform.position = Vector3.Lerp(_initPos, _finalPos, moveCurve.Evaluate(_ellapsed / _duration));
                yield return new WaitForFixedUpdate();
            }
            
            yield return new WaitForSeconds(waitDuration);
        }
    }
}
