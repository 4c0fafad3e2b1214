/*
 * Keeps a door waypoint closed until all its keys reach Pass. Start marks the waypoint closed,
 * spawns the door marker prefab under it, and subscribes to key state changes and to the spline's
 * enabled event. Each key change reruns CheckLock. The _isLocked setter acts only when the value
 * differs from the waypoint's flag. It then updates the flag, plays a sound and grants an
 * achievement on opening, and sets the marker's open animation.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Common.Etc;
using UnityEngine;

public class Door : CustomBehaviour
{
    public Waypoint DoorWaypoint;
    public List<Key> Keys;

    GameObject _doorPoint;
    Animator _animatorDoor;

    bool _isLock = true;

    bool _isLocked
    {
        set
        {
            _isLock = value;
            // Comparing against the waypoint flag keeps repeated key events from replaying the
            // sound or the achievement.
            if (_isLock != DoorWaypoint.isDoorClosed)
            {
                DoorWaypoint.isDoorClosed = _isLock;
                if (!DoorWaypoint.isDoorClosed)
                {
                    SoundManager.PlaySound("switch_move", false, 1f);
                }
                // The marker (and its animator) is gone once the door's path was hidden.
                if (_animatorDoor != null)
                    _animatorDoor.SetBool("open", !_isLock);

                if (!_isLock)
                {
                    Singleton<Achievements>.instance.TakeSkeletonKey();
                }
            }
        }
    }

    public bool IsLocked { get { return _isLock; }}
    
    void Start ()
    {
        DoorWaypoint.isDoorClosed = true;
        SetupMarkers();
        SubscribeKeysChangeState();
        SubscribeSplineHidded();
    }

    void OnDestroy()
	{
		UnsubscribeKeysChangeState();
	    UnsubscribeSplineHidded();
	}

    void SubscribeKeysChangeState()
    {
        foreach(var key in Keys)
            key.StateChangeEvent += CheckLock;
    }

    void UnsubscribeKeysChangeState()
    {
        foreach (var key in Keys)
            key.StateChangeEvent -= CheckLock;
    }

    void SubscribeSplineHidded()
    {
        DoorWaypoint.ParentSpline.EnabledEvent += OnDoorSplineHidded;
    }
    
    void UnsubscribeSplineHidded()
    {
        DoorWaypoint.ParentSpline.EnabledEvent -= OnDoorSplineHidded;
    }

    void OnDoorSplineHidded(bool state)
    {
        // Re-enabling the spline does not recreate the marker.
        if(!state && _doorPoint != null)
            Destroy(_doorPoint);
    }

    /// <summary>
    /// Runs on any key's state change; the door opens only when every key has reached at least
    /// Pass, and an empty key list counts as all done.
    /// </summary>
    void CheckLock()
    {
        var isAllKeysActivated = true;
        foreach (var key in Keys)
        {
            if ((int)key.State < (int)Key.KeyState.Pass)
                isAllKeysActivated = false;
        }

        _isLocked = !isAllKeysActivated;
    }

    void SetupMarkers()
    {
        var objPrefab = Resources.Load("Objects/Door") as GameObject;
        _doorPoint = Instantiate(objPrefab, DoorWaypoint.transform.position, Quaternion.identity) as GameObject;
        _doorPoint.transform.parent = DoorWaypoint.transform;
        _doorPoint.transform.localPosition = new Vector3(0, 0, 0.2f);

        // The identity local rotation on the next line overrides this world rotation, so the
        // marker takes the waypoint's orientation.
        _doorPoint.transform.rotation = Quaternion.Euler(90, 0, 0);
        _doorPoint.transform.localRotation = Quaternion.identity;

        _animatorDoor = _doorPoint.GetComponent<Animator>();
    }
}
