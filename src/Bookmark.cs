/*
 * Drives a piece (Bone) that either slides through the points in positions or turns to face the
 * directions in positions, depending on type. A touch begin raises BookmarkStartMove, and
 * OnStartMove either ends the motion at once when blocked or prepares the drag segment, screen
 * offset and grab angle and sets ActiveManual. Touch moves then drag or turn the piece, and a
 * touch end or tap calls Closer, which picks a target index and raises BookmarkWillMoveToState.
 * StartSmooth runs a coroutine that glides there and finishes in MotionEnd, which compares the
 * index with _startPos and releases the touch.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Level.Objects;
using UnityEngine;
#pragma warning disable CS0108
public class Bookmark : InteractiveItem
{
    public BookmarkType type;
    /// <summary>
    /// For Moving these are points whose x and z the piece follows with its height kept; for
    /// Rotating they are look directions. OnAwake reads index 1, so at least two entries are
    /// required.
    /// </summary>
    public Vector3[] positions;

    /// <summary>
    /// Set by Tap so that the following touch end does not call Closer a second time; cleared in
    /// OnStartMove and MotionEnd.
    /// </summary>
    private bool _isTap;

    /// <summary>
    /// Segment vector between _backPosition and _forwardPosition; each drag step is projected onto
    /// it so the piece stays on the segment.
    /// </summary>
    private Vector3 _currentPath;
    private Vector3 _hitProjection = Vector3.zero;
    private Vector2 _touchPosition = Vector2.zero;
    /// <summary>
    /// Screen offset from the finger to the piece, added to every touch so the piece does not jump
    /// under the finger.
    /// </summary>
    private Vector2 _offsetVector;

    /// <summary>
    /// Angle in the range 0–360 measured once in OnStartMove and reapplied on every RotateBookmark.
    /// </summary>
    private float _touchRotAngle;
    /// <summary>
    /// Screen depth of the piece, reused so ScreenToWorldPoint maps touches onto the piece's own
    /// depth.
    /// </summary>
    private float _zOffsetFromCamera;

    /// <summary>
    /// Indices of the current drag segment; _forwardIndex is always _backIndex + 1.
    /// </summary>
    private int _backIndex;
    private int _forwardIndex;

    private Vector3 _backPosition;
    private Vector3 _forwardPosition;

    private Vector3 _newPos;

    /// <summary>
    /// Index held when the gesture began; MotionEnd compares it with the final index.
    /// </summary>
    private int _startPos;

    /// <summary>
    /// Rotation loops add deltaTime * 10 per frame, so each loop lasts about 0.1 s. A move has
    /// needTime = distance / 10, but time grows by deltaTime * 150, so a 3-unit move (needTime 0.3)
    /// completes after 0.002 s of deltaTime.
    /// </summary>
    readonly int speedBookmark = 10;

    #region Properties

    public int CurrentPosition
    {
        get { return _currentState; }
    }

    #endregion

    #region InteractiveItem

    protected override void OnAwake()
    {
        // Starts on the first segment; OnStartMove later picks the segment for the current index.
        _backIndex = 0;
        _forwardIndex = 1;
        _backPosition = positions[_backIndex];
        _forwardPosition = positions[_forwardIndex];

        if (type == BookmarkType.Rotating)
        {
            Vector3 vec = positions[_currentState];
            var dot = Vector3.Dot(transform.forward, Vector3.up);
            Vector3 main = transform.forward;
            // The stored direction is negated unless transform.forward has an upward component.
            vec *= dot > 0 ? 1 : -1;
            Bone.SetLookDirection(vec, main);
        }
    }

    protected override void OnStart()
    {
    }
   
    public override void StartMove(iPhoneTouch t, RaycastHit hit)
    {
        // Recorded before any motion, so MotionEnd can tell whether the index changed.
        _startPos = CurrentState;
        _hitProjection = hit.point;
        _touchPosition = t.position;

        if (hit.collider.gameObject != this)
        {
            // When set, MotionEnd clears this listener's touch instead of Lisener's.
            SubPart = hit.collider.gameObject.GetComponent<InputListener>();
        }

        OnActionStart(this);
        OnChangeState(Assets.Scripts.Level.Objects.Event.BookmarkStartMove, new Dictionary<string, object> { { "bookmark", this } });
    }

    public void OnStartMove(bool block)
    {
        if (block)
        {
            // A blocked start still goes through MotionEnd, so the end events fire and the state
            // returns to Inactive.
            MotionEnd();
            return;
        }

        // The drag segment starts at the current position and the next one (the last position
        // pairs with the one before it), wherever a tap or a snap left the piece.
        _backIndex = System.Math.Min(CurrentPosition, positions.Length - 2);
        // With 4 positions, index 3 gives segment 2–3 and index 1 gives segment 1–2.
        _forwardIndex = _backIndex + 1;
        _backPosition = positions[_backIndex];
        _forwardPosition = positions[_forwardIndex];
        _currentPath = Utils.CalculatePath(_backPosition, _forwardPosition);

        // Lifting the hit point to the piece's height keeps the angle below measured in the
        // horizontal plane.
        _hitProjection.y = Bone.transform.position.y;
        var touchVec = (_hitProjection - Bone.transform.position).normalized;

        // The angle runs from the piece's left axis to the touch direction; Vector3.Angle only
        // gives 0–180.
        var controlVector = -Bone.transform.right;
        _touchRotAngle = Vector3.Angle(touchVec, controlVector);
        Vector3 cross = Vector3.Cross(controlVector, touchVec);
        if (Vector3.Dot(cross, Vector3.up) > 0)
        {
            // When the cross product points up, the angle is mirrored, so 90 becomes 270 and the
            // two sides of the axis get distinct values.
            _touchRotAngle = 360 - _touchRotAngle;
            }
        Vector3 vec = Camera.main.WorldToScreenPoint(Bone.transform.position);
        // Screen position of the piece minus the touch position; the z value is kept as the depth
        // for later touches.
        _offsetVector = new Vector2(vec.x - _touchPosition.x, vec.y - _touchPosition.y);
        _zOffsetFromCamera = vec.z;
            State = ControlState.ActiveManual;
        _isTap = false;
    }
    
    protected override void OnTouchBegan(iPhoneTouch t, RaycastHit hit)
    {
        StartMove(t, hit);
    }

    protected override void OnTouchMoved(iPhoneTouch t)
    {
        // Moves are ignored until OnStartMove has accepted the drag, and also during the
        // ActiveAuto glide.
        if (State == ControlState.ActiveManual)
        {
        switch (type)
        {
            case BookmarkType.Moving:
                    MoveBookmark(t.position);
                    break;
            case BookmarkType.Rotating:
                    RotateBookmark(t.position);
                break;
            }
        }
    }

    protected override void OnTouchEnded(iPhoneTouch t)
    {
        if (State == ControlState.ActiveManual)
        {
            // After a tap, Tap has already called Closer.
            if (!_isTap)
            {
            Closer();
        }
    }
    }

    protected override void OnTouchTaped(iPhoneTouch t, RaycastHit hit)
    {
        Tap(t, hit);
    }
    #endregion

    #region Touch-methods
    public override void Tap(iPhoneTouch t, RaycastHit hit)
    {
        _isTap = true;

        _startPos = CurrentState; 
        OnActionTap(this);
        // A tap only advances the piece while a drag is active; otherwise it just records the tap.
        if (State == ControlState.ActiveManual)
        {
            var destIndex = CurrentPosition + 1;
            if (destIndex >= positions.Length)
            {
                // The index wraps around: with 3 positions, index 2 goes to 3, which becomes 0.
                destIndex = 0;
            }
            Closer(destIndex);
        }
    }

    /// <summary>
    /// Snaps at once without a glide or any events, and updates only _currentState.
    /// </summary>
    public void MoveBookmarkInPosition(int posIndex)
    {
        switch (type)
        {
            case BookmarkType.Rotating:
            {
                var vec1 = Bone.GetLookDir();
                var vec2 = positions[posIndex];
                // A Lerp with t = 1 yields vec2, so the piece faces positions[posIndex] exactly.
                var vec = Vector3.Lerp(vec1, vec2, 1);
                Bone.SetLookDirection(vec, Vector3.up);
                    break;
                }
            case BookmarkType.Moving:
            {
                var posX = positions[posIndex].x;
                var posZ = positions[posIndex].z;
                // Only x and z come from the stored point; the current height is kept.
                var height = Bone.transform.position.y;
                var vec = new Vector3(posX, height, posZ);
                Bone.transform.position = vec;

                    break;
                }
            }
        _currentState = posIndex;
    }

    private void MoveBookmark(Vector2 touchPos)
    {
        var np = touchPos + _offsetVector;
        _newPos = Camera.main.ScreenToWorldPoint(new Vector3(np.x, np.y, _zOffsetFromCamera));
        // Only the part of the drag along the segment is kept, so the piece cannot leave the path.
        var _motionVec = Vector3.Project((_newPos - Bone.transform.position), _currentPath);
        _newPos = Bone.transform.position + _motionVec;
        bool moveOrStop = true;
        bool destEdge = Utils.IsMovingForward(_currentPath, _motionVec);
        Vector3 dest = destEdge ? _forwardPosition : _backPosition;
        // If the step would pass the end it heads for, the piece stops exactly on that point and
        // the rest of the step is dropped. For example, with the piece 0.2 from the forward point
        // and a 0.5 step, it lands on the point and the segment moves on.
        if (_newPos != Bone.transform.position && _motionVec.magnitude > Vector3.Distance(Bone.transform.position, dest))
        {
            Bone.transform.position = new Vector3(dest.x, Bone.transform.position.y, dest.z);

            if (destEdge)
            {
                // At the last segment the indices stay, so the piece waits at the final point.
                if (_forwardIndex < positions.Length - 1)
                {
                    _backPosition = positions[++_backIndex];
                    _forwardPosition = positions[++_forwardIndex];
                }
            }
            else
            {
                // At the first segment the indices stay as well.
                if (_backIndex > 0)
                {
                    _backPosition = positions[--_backIndex];
                    _forwardPosition = positions[--_forwardIndex];
                }
            }

            _currentPath = Utils.CalculatePath(_backPosition, _forwardPosition);
            moveOrStop = false;
        }
        if (moveOrStop)
        {
            // Height is never taken from the drag; only x and z follow the projection.
            Bone.transform.position = new Vector3(_newPos.x, Bone.transform.position.y, _newPos.z);
        }
    }
    
    private void RotateBookmark(Vector2 touchPos)
    {
        Vector3 vec;
        var np = touchPos;
        _newPos = Camera.main.ScreenToWorldPoint(new Vector3(np.x, np.y, _zOffsetFromCamera));
        
        // While _previousTouch is zero, the first move only records the touch and leaves the piece
        // unturned.
        if (_previousTouch != Vector2.zero)
        {
            vec = (_newPos - Bone.transform.position).normalized;
            Vector3 main = Vector3.up;
            Bone.SetLookDirection(vec, main);
            // Aims the piece at the finger, then turns it about world up by the angle measured at
            // drag start.
            Bone.transform.RotateAround(Bone.transform.position, Vector3.up, _touchRotAngle);
        }

        _previousTouch = touchPos;
    }
    /// <summary>
    /// destIndex -1 means pick the nearest position; any other value is used as given. Either way
    /// the actual glide starts only when a BookmarkWillMoveToState listener calls StartSmooth.
    /// </summary>
    private void Closer(int destIndex = -1)
    {
        switch (type)
        {
            case BookmarkType.Moving:
                {
                    // Nearest point by full 3D distance; i == 0 seeds delta, and on a tie the
                    // earlier index wins.
                    if (destIndex == -1)
                    {
                        var bonePos = Bone.transform.position;
                        int ind = 0;
                        float delta = 0;
                        for (int i = 0; i < positions.Length; i++)
                    {
                            float dist = Vector3.Distance(bonePos, positions[i]);
                            if (dist < delta || i == 0)
                        {
                                delta = dist;
                                ind = i;
                            }
                        }
                        // Set before the glide starts, so CurrentPosition already reports the
                        // target.
                        _currentState = ind;
                        destIndex = ind;
                    }
                    break;
                }
            case BookmarkType.Rotating:
                {
                    if (destIndex == -1)
                {
                        // calc closest position
                        Vector3 dir = Vector3.Cross(Bone.transform.forward, Bone.transform.up);
                        float delta = 0.0f;
                        int ind = 0;
                        for (int i = 0; i < positions.Length; i++)
                        {
                            Vector3 vec = positions[i];
                            float a = Vector3.Angle(vec, dir);
                            if (a < delta || i == 0)
                            {
                                ind = i;
                                delta = a;
                            }
                        }

                        // The sound plays only when the nearest direction was searched, not for a
                        // tap-given index.
                        SoundManager.PlaySound("turn_tab", false, 1f);
                        _currentState = ind;
                        destIndex = ind;
                    }
                    break;
                }
            default:
                break;
        }
        // The current look direction is passed on as startDir, so a rotation glide begins from
        // where the drag left the piece.
        var vec1 = Bone.GetLookDir();
        OnChangeState(Assets.Scripts.Level.Objects.Event.BookmarkWillMoveToState, new Dictionary<string, object> { { "item", this }, { "state", destIndex }, { "startDir", vec1 } });
    }

    /// <summary>
    /// endHeight is the final y of the piece; type chooses between the slide and the turn
    /// coroutine.
    /// </summary>
    public void StartSmooth(int destIndex, float endHeight, Vector3 startDir)
    {
        if (type == BookmarkType.Moving)
        {
                StartCoroutine(SmoothMoveBookmark(destIndex, endHeight));
        }
        else
        {
                StartCoroutine(SmoothRotateBookmark(destIndex, endHeight, startDir));
            }
        }
    IEnumerator SmoothRotateBookmark(int destInd, float endHeight, Vector3 startDir)
    {
        // ActiveAuto makes OnTouchMoved and OnTouchEnded ignore input during the glide.
        State = ControlState.ActiveAuto;

        // calc rotation parameters
        Vector3 targetDir = positions[destInd];
        float startHeight = Bone.transform.position.y;
        // define hard movement if angle between positions - more than 179 degree
        bool hardMove = false;
        // Lerping between nearly opposite vectors passes close to zero length, which gives an
        // unstable look direction.
        if (Vector3.Angle(startDir, targetDir) > 179)
        {
            hardMove = true;
        }
        if (hardMove)
        {
            // first half
            Vector3 targetDirHalf = new Vector3(-targetDir.z, 
                                                targetDir.y,
                                                targetDir.x);
            for (float rate= 0; rate< 1; rate+= Time.deltaTime * speedBookmark)
            {
                Vector3 lookDir= Vector3.Lerp(startDir, targetDirHalf, rate);
                Bone.SetLookDirection(lookDir, Vector3.up);

                // The first half covers half the height change and the second half covers the
                // rest.
                float height= startHeight + (endHeight - startHeight) * rate/2;
                Bone.transform.position = new Vector3( Bone.transform.position.x, height, Bone.transform.position.z);

                yield return null;
            }

            // second half
            for (float rate= 0; rate< 1; rate+= Time.deltaTime * speedBookmark)
            {
                Vector3 lookDir= Vector3.Lerp(targetDirHalf, targetDir, rate);
                Bone.SetLookDirection(lookDir, Vector3.up);

                float height= startHeight + (endHeight - startHeight) * (0.5f + rate/2);
                Bone.transform.position = new Vector3(Bone.transform.position.x, height, Bone.transform.position.z);

                yield return null;
            }
        }
        else
        {
            // soft movement
            for (float rate= 0; rate< 1; rate+= Time.deltaTime * speedBookmark)
            {
                Vector3 lookDir= Vector3.Lerp(startDir, targetDir, rate);
                Bone.SetLookDirection(lookDir, Vector3.up);

                float height= startHeight + (endHeight - startHeight) * rate;
                Bone.transform.position = new Vector3( Bone.transform.position.x, height, Bone.transform.position.z);

                yield return null;
            }
        }
        // target
                Bone.SetLookDirection(Vector3.Lerp(startDir, targetDir, 1), Vector3.up);
        Bone.transform.position = new Vector3(Bone.transform.position.x, endHeight, Bone.transform.position.z);

        _currentState = destInd;
        if (_currentState != _previousState)
        {
            _previousState = _currentState;
                    }
        MotionEnd();
                }

    IEnumerator SmoothMoveBookmark(int destInd, float height)
    {
                State = ControlState.ActiveAuto;
        var start = Bone.transform.position;
        // Unlike the drag, the glide also moves the height to the given value.
        var end = new Vector3(positions[destInd].x, height, positions[destInd].z);
        var distance = Vector3.Distance(start, end);
        var time = 0f;
        var needTime = distance / speedBookmark;

        Bone.transform.position = start;
        while(time / needTime < 1f)
        {
            time += Time.deltaTime * 150;
            Bone.transform.position = Vector3.Lerp(start, end, time / needTime);
            yield return null;
        }
            _currentState = destInd;
        _previousState = _currentState;

        MotionEnd();
    }

    public void MotionEnd()
    {
        // For example, a tap that wraps from 2 to 0 raises AcChangeState, but a drag that snaps
        // back to its start does not.
        if(_startPos != CurrentPosition)
        {
            OnChangeState(Assets.Scripts.Level.Objects.Event.AcChangeState, null);
        }
        State = ControlState.Inactive;
        _isTap = false;
        OnChangeState(Assets.Scripts.Level.Objects.Event.BookmarkEndMove, new Dictionary<string, object> { { "items", new List<InteractiveItem> { this } }, { "firstTime", true } });
        OnActionEnd(this);

        // A touch begun on another collider is cleared on that listener; otherwise it is cleared
        // on Lisener.
        if (SubPart != null)
        {
            SubPart.OnClearTouch();
            SubPart = null;
        }
        else
        {
                    Lisener.OnClearTouch();
                }
            }
    #endregion
    #region Position

    public Vector3 GetPosition()
    {
        return Bone.transform.position;
    }

    public void SetPosition(Vector3 position)
    {
        // Moves the piece only and leaves the index and drag segment unchanged.
        Bone.transform.position = position;
    }

    #endregion
}
