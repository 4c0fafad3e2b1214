using System;

/// <summary>
/// A door key on the level. The player reaching KeyWaypoint passes the key; the door opens once
/// every one of its keys is passed.
/// </summary>
public class Key : CustomBehaviour
{
    /// <summary>
    /// The order is compared: None (untouched), then Lock (already offered by a teleport hint),
    /// then Pass (reached by the player, which is what the door waits for).
    /// </summary>
    public enum KeyState
    {
        None,
        Lock,
        Pass
    }

    public Waypoint KeyWaypoint;

    /// <summary>
    /// Raised only when State really changes.
    /// </summary>
    public event Action StateChangeEvent;

    private KeyState _state;

    public KeyState State
    {
        get { return _state; }
        set
        {
            if (_state == value)
                return;

            _state = value;
            if (StateChangeEvent != null)
                StateChangeEvent();
        }
    }

    void Start()
    {
        KeyWaypoint.Passed_Event += OnKeyWaypointPassed;
    }

    void OnDestroy()
    {
        KeyWaypoint.Passed_Event -= OnKeyWaypointPassed;
    }

    void OnKeyWaypointPassed(Waypoint waypoint)
    {
        State = KeyState.Pass;
    }
}
