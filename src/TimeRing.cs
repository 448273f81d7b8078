/*
 * Forwards a time-travel request to the scene's TimeManager, found once in Awake.
 */
using UnityEngine;

public class TimeRing : MonoBehaviour
{
    private TimeManager _timeManager;
    
    void Awake()
    {
        _timeManager = FindObjectOfType<TimeManager>();
    }

    public void ChangeTimeline()
    {
        _timeManager.TravelTime();
    }
}
