/*
 * Touch input types: a bridge with one callback per touch stage, where began and tap also receive
 * a RaycastHit, plus orientation, a touch record and touch phases.
 */
using UnityEngine;

public interface IListenerBridge
{
    void OnTouchBeganExtern(iPhoneTouch t, RaycastHit hit);
    void OnTouchMovedExtern(iPhoneTouch t);
    void OnTouchStationaryExtern(iPhoneTouch t);
    void OnTouchEndedExtern(iPhoneTouch t);
    void OnTouchTapedExtern(iPhoneTouch t, RaycastHit hit);
}

public enum iPhoneOrientation
{
    /// <summary>
    /// Starts at 1, so the zero default names no orientation.
    /// </summary>
    Unknown = 1,
    Portrait = 2,
    PortraitUpsideDown = 3,
    LandscapeLeft = 4,
    LandscapeRight = 5,
    FaceUp = 6,
    FaceDown = 7
}

public struct iPhoneTouch
{
    public int fingerId;
    public Vector2 position;
    public Vector2 prevPosition;
    public Vector2 deltaPosition;
    public float timeDelta;
    public int tapCount;
    public iPhoneTouchPhase phase;
}

public enum iPhoneTouchPhase
{
    Began = 0,
    Moved = 1,
    Stationary = 2,
    Ended = 3,
    Canceled = 4
}
