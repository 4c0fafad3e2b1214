/*
 * Puts an ink marker with day and night variants on a control waypoint and shows the variant
 * matching the level mode. OnStart subscribes to the waypoint spline's enabled event and spawns
 * the marker in day mode. Disabling the spline destroys the marker.
 */
using Assets.Scripts.Level;
using Assets.Scripts.Level.Objects;
using UnityEngine;

public class Ink : LevelObject
{
    public Waypoint ControlWaypoint;

    private GameObject _inkNight, _inkDay;
    private GameObject _inkPoint;

    private bool _disabled;

    protected override void OnStart()
    {
        Subscribe();
        SetupMarkers();
    }

    protected override void OnDestroy()
    {
        Unsubscribe();
    }

    private void Subscribe()
    {
        ControlWaypoint.ParentSpline.EnabledEvent += OnSplineHidding;
    }

    private void Unsubscribe()
    {
        ControlWaypoint.ParentSpline.EnabledEvent -= OnSplineHidding;
    }

    void OnSplineHidding(bool state)
    {
        _disabled = !state;
        if (_disabled && _inkPoint != null)
            Destroy(_inkPoint);
    }

    public void ChangeInk(LevelMode levelMode)
    {
        // The variants are null before SetupMarkers runs and compare equal to null once the marker
        // is destroyed, so the call then does nothing.
        if (_inkNight != null)
        {
            _inkNight.SetActive(levelMode == LevelMode.Night);
        }
        if (_inkDay != null)
        {
            _inkDay.SetActive(levelMode == LevelMode.Day);
        }
    }

    private void SetupMarkers()
    {
        var objPrefab = Resources.Load("Objects/Ink") as GameObject;
        _inkPoint = Instantiate(
            objPrefab,
            ControlWaypoint.transform.position,
            Quaternion.identity) as GameObject;

        _inkPoint.transform.parent = ControlWaypoint.transform;
        _inkPoint.transform.localPosition = new Vector3(0, 0, 0.2f);
        _inkPoint.transform.Rotate(new Vector3(90, 0, 0));

        // The prefab needs the day variant as its first child and the night variant as its second.
        _inkDay = _inkPoint.transform.GetChild(0).gameObject;
        _inkNight = _inkPoint.transform.GetChild(1).gameObject;

        ChangeInk(LevelMode.Day);
    }
}
