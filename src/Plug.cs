/*
 * Attaches a plug to a target waypoint and shows the levelModeObjects entry whose index equals the
 * current level mode, only while the waypoint's spline is enabled. Setting TargetWaypoint
 * subscribes to the spline and the current level's mode event, reparents the plug with a zeroed
 * local transform, and refreshes what is shown.
 */
using UnityEngine;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level;

public class Plug : CustomBehaviour {

    public GameObject[] levelModeObjects;

    LevelMode _levelMode;
    Waypoint _targetWayPoint;

    bool _isVisible = true;
    public Waypoint TargetWaypoint
    {
        set
        {
            Subscribe(value);
            _targetWayPoint = value;
            transform.parent = _targetWayPoint.transform;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            UpdateAppearance();
        }
        get
        {
            return _targetWayPoint;
        }
    }

    void Subscribe(Waypoint waypoint)
    {
        if(waypoint == null) return;
        // Reassigning the same waypoint adds no second set of handlers. Switching waypoints drops
        // the old subscriptions first.
        if (_targetWayPoint != waypoint)
        {
            if (_targetWayPoint != null)
            {
                Unsubscribe();
            }
            waypoint.ParentSpline.EnabledEvent += Enable;
            Singleton<GameManager>.instance.CurrentLevel.LevelModeChangeEvent += ChangeLevelMode;
        }
    }

    void Unsubscribe()
    {
        Singleton<GameManager>.instance.CurrentLevel.LevelModeChangeEvent -= ChangeLevelMode;
        _targetWayPoint.ParentSpline.EnabledEvent -= Enable;
    }
    
    void ChangeLevelMode(LevelMode levelMode)
    {
        _levelMode = levelMode;
        UpdateAppearance();
    }

    public void Enable(bool state)
    {
        if (_isVisible != state)
        {
            _isVisible = state;
            UpdateAppearance();
        }
    }

    void UpdateAppearance()
    {
        for (var i = 0; i < levelModeObjects.Length; i++)
        {
            if (levelModeObjects[i] != null)
            {
                // With mode index 1 and a visible spline, only element 1 is active; a hidden
                // spline deactivates every element.
                levelModeObjects[i].SetActive(i == (int)_levelMode && _isVisible);
            }
            else
            {
                Debug.LogWarning("LevelFinish model not configured!!");
            }
        }
    }
}
