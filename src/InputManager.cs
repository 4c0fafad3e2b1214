/*
 * Reads touch input every frame and routes the first touch, by phase, to one of four places:
 * tutorial bubbles, GUI buttons and events, a world InputListener and world events, or puzzle
 * colliders. Which route a touch takes is fixed at Began by raycasts against layer masks. It is
 * kept in _listenGui and _activeListener until the touch ends or the listener releases itself. The
 * flags set by SetEnable, BlockGUI and SetActiveTips decide which routes are open, and a tap is
 * told from a drag by the time and distance since Began. The Escape key raises the static
 * back-button event while GUI input is on.
 */
using UnityEngine;
using System;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Game;


public class InputManager : Singleton<InputManager>
{
    public Camera cam;
    public Camera guiCam;
    public bool multiTouchEnabled;


    /// <summary>
    /// Starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public static event Action BackButtonPressedEvent = () => { };

    public event Action<iPhoneTouch, RaycastHit> TouchBegan_Event;
    public event Action<iPhoneTouch> TouchMoved_Event;
    public event Action<iPhoneTouch> TouchStationary_Event;
    public event Action<iPhoneTouch, RaycastHit> TouchEnded_Event;
    public event Action<iPhoneTouch, RaycastHit> TouchTaped_Event;

    public event Action<iPhoneTouch, RaycastHit> GUI_TouchBegan_Event;
    public event Action<iPhoneTouch> GUI_TouchMoved_Event;
    public event Action<iPhoneTouch> GUI_TouchStationary_Event;
    public event Action<iPhoneTouch, RaycastHit> GUI_TouchEnded_Event;
    public event Action<iPhoneTouch, RaycastHit> GUI_TouchTaped_Event;

    public event Action<iPhoneTouch, RaycastHit> SimpleTouchEvent;

    public event Action<iPhoneTouch, iPhoneTouch> MultiTouchBegan_Event;
    public event Action<iPhoneTouch, iPhoneTouch> MultiTouchMoved_Event;
    public event Action MultiTouchEnded_Event;

    public event Action<iPhoneTouch, RaycastHit> TouchBeganBubble_Event;
    public event Action TouchTipsEnded_Event;

    #region private fields

    /// <summary>
    /// Time and position of the current touch's Began, the reference for IsSingleTouch.
    /// </summary>
    DateTime _startTime;
    Vector2 _startTouch;
    bool _hasMoved;
    InputListener _activeListener;
    Eon.Gui.Button _activeButton;
    RaycastHit _hitInfo;
    /// <summary>
    /// Last frame's position for each touch index, passed to ToEmulTouch along with the current
    /// touch.
    /// </summary>
    Vector2[] _prevTouchPos = new Vector2[2];
    /// <summary>
    /// True when the touch began over a GUI collider while GUI input was on; stays set until the
    /// touch ends so later phases keep going to the GUI events.
    /// </summary>
    bool _listenGui;
    int _prevTouchCount;

    bool _isActive;
    bool _isActiveGUI;
    bool _isActiveTip;
    bool _puzzle;
    #endregion

    #region private

    /// <summary>
    /// Both cameras fall back to the main camera when left unassigned.
    /// </summary>
    void Awake()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }
        if (guiCam == null)
        {
            guiCam = Camera.main;
        }

        Input.multiTouchEnabled = multiTouchEnabled;

        _isActive = true;
        _isActiveGUI = true;
        _isActiveTip = false;
    }

    void Update()
    {
        UpdateInput();
        UpdateBackButton();
    }

    #endregion

    #region public

    public bool moveWasDetected { get { return _hasMoved; } }

    public InputListener activeListener { get { return _activeListener; } }

    /// <summary>
    /// With world input off, puzzle still lets Began raise TouchBegan_Event for hits on the puzzle
    /// mask.
    /// </summary>
    public void SetEnable(bool enabled, bool puzzle = false)
    {
        _isActive = enabled;
        _puzzle = puzzle;
    }
    public void BlockGUI(bool state)
    {
        _isActiveGUI = !state;
    }

    /// <summary>
    /// Tips mode closes world and GUI input, so ended touches raise only TouchTipsEnded_Event.
    /// </summary>
    public void SetActiveTips(bool state)
    {
        _isActive = !state;
        _isActiveGUI = !state;
        _isActiveTip = state;
        Debug.Log("SetActiveTips " + state);
    }

    public bool IsActive { get { return _isActive; } }

    public bool IsActiveGUI { get { return _isActiveGUI; } }

    public bool IsActiveTip { get { return _isActiveTip; } }

    /// <summary>
    /// Escape is ignored while GUI input is off, including in tips mode.
    /// </summary>
    private void UpdateBackButton()
    {
        if (_isActiveGUI)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                BackButtonPressedEvent();
            }
        }
    }

    private void UpdateInput()
    {
        if (TouchExist())
        {
            if (GetTouchCount() == 1)
            {
                iPhoneTouch touch = GetTouch(0);
                switch (touch.phase)
                {
                    case iPhoneTouchPhase.Began:
                        _hasMoved = false;
                        _startTime = DateTime.Now;
                        _startTouch = touch.position;
                        // The _hitInfo from this GUI raycast is also what SimpleTouchEvent and the
                        // GUI handlers receive. It stays in place for later phases unless another
                        // raycast overwrites it.
                        _listenGui = Physics.Raycast(guiCam.ScreenPointToRay(touch.position), out _hitInfo, Mathf.Infinity, Layers.GuiMask) && _isActiveGUI;
                        if (SimpleTouchEvent != null)
                            SimpleTouchEvent(touch, _hitInfo);

                        RaycastHit bubble;
                        // A hit on the tutorial mask, cast from the world camera, takes the touch
                        // before GUI and world input.
                        if (Physics.Raycast(cam.ScreenPointToRay(touch.position), out bubble, Mathf.Infinity, Layers.TutorialMask))
                        {
                            if (TouchBeganBubble_Event != null)
                                TouchBeganBubble_Event(touch, bubble);
                        }
                        else if (_listenGui && _isActiveGUI)
                        {
                            // While a button is still held the method returns at once, skipping
                            // the position bookkeeping at the end.
                            if (_activeButton != null)
                                return;

                            Eon.Gui.Button but = _hitInfo.collider.gameObject.GetComponent<Eon.Gui.Button>();
                            if (but != null && but != _activeButton)
                            {
                                _activeButton = but;
                                _activeButton.OnTouchDown();
                            }

                            if (GUI_TouchBegan_Event != null)
                                GUI_TouchBegan_Event(touch, _hitInfo);
                        }
                        else if (_isActive)
                        {
                            // A hit on the puzzle mask stops the touch-collider raycast, so no
                            // listener is taken. A listener is also taken only when none is held
                            // from an earlier touch.
                            if (!Physics.Raycast(cam.ScreenPointToRay(touch.position), out _hitInfo, Mathf.Infinity, Layers.PuzzleMask) 
                                && Physics.Raycast(cam.ScreenPointToRay(touch.position), out _hitInfo, Mathf.Infinity, Layers.TouchColliderMask))
                            {
                                InputListenerHolder holder = _hitInfo.collider.gameObject.GetComponent<InputListenerHolder>();

                                if (holder != null && holder.listener != null && _activeListener == null)
                                {
                                    _activeListener = holder.listener;
                                    // The listener can release itself through ClearTouchEvent,
                                    // which runs ResetCurrent.
                                    _activeListener.ClearTouchEvent += ResetCurrent;
                                    _activeListener.isTouched = true;
                                    _activeListener.OnTouchBegan(touch, _hitInfo);
                                }
                            }
                            // Raised whether or not a collider was hit, with whatever the last
                            // raycast wrote to _hitInfo.
                            if (TouchBegan_Event != null)
                                TouchBegan_Event(touch, _hitInfo);

                        }
                        else if (_puzzle && Physics.Raycast(cam.ScreenPointToRay(touch.position), out _hitInfo, Mathf.Infinity, Layers.PuzzleMask)
                            && TouchBegan_Event != null)
                        {
                            TouchBegan_Event(touch, _hitInfo);
                        }

                        break;

                    case iPhoneTouchPhase.Moved:
                        if (_isActive)
                        {
                            if (!_listenGui)
                            {
                                // Moved counts as movement only once the touch leaves the tap
                                // window, so a slow drag inside the radius becomes a move after
                                // 400 ms.
                                _hasMoved = !IsSingleTouch(touch);

                                if (_hasMoved)
                                {
                                    if (_activeListener != null)
                                        _activeListener.OnTouchMoved(touch);

                                    if (TouchMoved_Event != null)
                                        TouchMoved_Event(touch);
                                }
                            }
                            else
                            {
                                // GUI touches track movement too but notify only
                                // GUI_TouchMoved_Event, never the world listener.
                                _hasMoved = !IsSingleTouch(touch);

                                if (_hasMoved && GUI_TouchMoved_Event != null)
                                    GUI_TouchMoved_Event(touch);
                            }
                        }

                        break;

                    case iPhoneTouchPhase.Stationary:
                        if (_isActive)
                        {
                            if (!_listenGui)
                            {
                                if (_activeListener != null)
                                    _activeListener.OnTouchStationary(touch);

                                if (TouchStationary_Event != null)
                                    TouchStationary_Event(touch);
                            }
                            else if (GUI_TouchStationary_Event != null)
                                GUI_TouchStationary_Event(touch);
                        }
                        break;

                    case iPhoneTouchPhase.Ended:
                    case iPhoneTouchPhase.Canceled:
                        if (_listenGui && _isActiveGUI)
                        {
                            // The end point is raycast again against the GUI mask; on a miss, no
                            // GUI tapped or ended event is raised.
                            if (Physics.Raycast(guiCam.ScreenPointToRay(touch.position), out _hitInfo, Mathf.Infinity, Layers.GuiMask))
                            {
                                Eon.Gui.Button but = _hitInfo.collider.gameObject.GetComponent<Eon.Gui.Button>();
                                // The button reports a completed press only when the finger lifts
                                // over the same button it went down on.
                                if (but != null && but == _activeButton)
                                {
                                    _activeButton.OnTouchUp(true);
                                }

                                if (IsSingleTouch(touch))
                                {
                                    if (GUI_TouchTaped_Event != null)
                                        GUI_TouchTaped_Event(touch, _hitInfo);
                                }

                                if (GUI_TouchEnded_Event != null)
                                    GUI_TouchEnded_Event(touch, _hitInfo);
                            }
                        }
                        else
                            if (_isActive)
                            {
                                // The tap event comes before OnTouchEnded. Both receive _hitInfo
                                // as last written, not a new raycast at the end point.
                                if (IsSingleTouch(touch))
                                {
                                    if (TouchTaped_Event != null)
                                        TouchTaped_Event(touch, _hitInfo);

                                    if (_activeListener != null)
                                        _activeListener.OnTouchTaped(touch, _hitInfo);
                                }
                                if (_activeListener != null)
                                    _activeListener.OnTouchEnded(touch);

                                if (TouchEnded_Event != null)
                                    TouchEnded_Event(touch, _hitInfo);

                            }
                            else if (_isActiveTip)
                            {
                                if (TouchTipsEnded_Event != null)
                                    TouchTipsEnded_Event();
                            }
                        // Runs for every ended touch, after any OnTouchUp(true) above, so the held
                        // button is always cleared here.
                        if (_activeButton != null)
                        {
                            _activeButton.OnTouchUp(false);
                        }
                        // _activeListener is not released at touch end. It stays until its
                        // ClearTouchEvent runs ResetCurrent, and until then Began picks up no
                        // other listener.
                        _activeButton = null;
                        _listenGui = false;
                        break;
                }
                // Only index 0 is stored, since this branch handles a single touch.
                _prevTouchPos[0] = touch.position;
            }
            else if (multiTouchEnabled && GetTouchCount() == 2)
            {
            }
        }
        // The count is recorded only outside GUI touches.
        if (!_listenGui)
            _prevTouchCount = GetTouchCount();

    }


    /// <summary>
    /// Expects a held listener: it unhooks itself, clears isTouched and frees the slot for the next
    /// Began.
    /// </summary>
    public void ResetCurrent()
    {
        _activeListener.ClearTouchEvent -= ResetCurrent;
        _activeListener.isTouched = false;
        _activeListener = null;
    }


    private bool TouchExist()
    {
        return Input.touchCount > 0;
    }

    private iPhoneTouch GetTouch(int touchNum)
    {
        if (touchNum > GetTouchCount() - 1)
        {
            Debug.LogError("Invalid touch num - " + touchNum);
        }

        // Pairs the engine touch with the stored previous position for that index.
        return Input.touches[touchNum].ToEmulTouch(_prevTouchPos[touchNum]);
    }

    /// <summary>
    /// Copies fields one to one and casts the phase by its numeric value.
    /// </summary>
    private iPhoneTouch ConvertFromTouch(Touch t)
    {
        return new iPhoneTouch()
        {
            position = t.position,
            deltaPosition = t.deltaPosition,
            timeDelta = t.deltaTime,
            phase = (iPhoneTouchPhase)t.phase,
        };
    }

    private int GetTouchCount()
    {
        return Input.touchCount;
    }

    /// <summary>
    /// A tap is a touch under 400 ms that stayed within 0.4 inch of its start, e.g. 128 px at 320
    /// dpi; where the engine reports no dpi (zero), 160 dpi is taken.
    /// </summary>
    private bool IsSingleTouch(iPhoneTouch t)
    {
        float deltaMaxTime = 400;
        float deltaMaxPixel = (Screen.dpi > 0 ? Screen.dpi : 160f) * 0.4f;

        // Time comes from the wall clock, not from frame time.
        bool flag =  (DateTime.Now - _startTime).TotalMilliseconds < deltaMaxTime &&
        (t.position - _startTouch).magnitude < deltaMaxPixel;
        return flag;
    }
    #endregion
}
