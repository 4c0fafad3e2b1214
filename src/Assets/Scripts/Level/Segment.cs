/*
 * Turns a touch drag or tap on a segment into an animation progress from 0 to 1, and reports it
 * through SegmentMoved, SegmentUpdated and SegmentEndAnim events. A touch starts with StartMove,
 * which records the touch depth and first world point. The first real move without animation
 * raises SegmentMoved with the drag direction. Once SetupAnimation or SetupTapAnimation has been
 * called, later moves go through Manipulate, which maps the touch's distance from the bend origin
 * along the drag axis to a smoothed progress. On release the Trim coroutine drives progress to 0
 * or 1, and MotionEnd resets the touch state.
 */
using System;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.PreProcessing;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Event = Assets.Scripts.Level.Objects.Event;

namespace Assets.Scripts.Level
{
    public class Segment : InteractiveItem
    {
        private float _zOffsetFromCamera = 0f;
        /// <summary>
        /// While this list holds any animation, _currentState is 1, otherwise 0.
        /// </summary>
        private readonly List<AnimationItem> _closedAnimation = new List<AnimationItem>();

        private Vector3 _bendOrigin = Vector3.zero;
        private Vector3 _firstTouchWorldPos = Vector3.zero;
        private Vector3 _startTouchDir = Vector3.zero;
        private Vector3 _startOperDir = Vector3.zero;
        private float _startAnimProgress = 0f;
        private float _curAnimProgress = 0f;
        private float _prevAnimProgress = 0f;
        private float _deltaAnimProgress = 0f;
        private float _startOperDist = 0f;

        private float _smoothVelocity = 0f;

        private bool _wasMoved = false;
        private Vector3 _touchWorlPos;

        private bool _inAnimation = false;
        private List<InteractiveItem> _activeItems = new List<InteractiveItem>();

        private int IsClosed()
        {
            return _closedAnimation.Count > 0 ? 1 : 0;
        }

        public void AddClosedAnimation(AnimationItem animItem)
        {
            // Adding the same animation twice keeps one entry, so one RemoveClosedAnimation call
            // is enough to undo it.
            if (!_closedAnimation.Contains(animItem))
            {
                _closedAnimation.Add(animItem);
            }

            _currentState = IsClosed();
        }

        public void RemoveClosedAnimation(AnimationItem animItem)
        {
            _closedAnimation.Remove(animItem);
            _currentState = IsClosed();
        }

        /// <summary>
        /// Static, so every Segment shares it: MovedByTouch writes the latest drag axis here, and
        /// SetupAnimation and Manipulate project touches onto it.
        /// </summary>
        private static Vector3 _normalizeDirection = Vector3.zero;
        public static Vector3 NormalizeDirection { get { return _normalizeDirection; } }
        
        public override void StartMove(iPhoneTouch t, RaycastHit hit)
        {
            State = ControlState.ActiveManual;

            // This camera-to-hit distance is the depth TouchToWorldProj uses, so later touches are
            // placed at the same distance as the first one.
            _zOffsetFromCamera = Vector3.Distance(hit.point, Camera.main.transform.position);
            _firstTouchWorldPos = TouchToWorldProj(t.position);

            if (hit.collider.gameObject != this)
            {
                SubPart = hit.collider.gameObject.GetComponent<InputListener>();
            }
        }

        protected override void OnTouchBegan(iPhoneTouch t, RaycastHit hit)
        {
            _wasMoved = false;
            StartMove(t, hit);
        }

        protected override void OnTouchMoved(iPhoneTouch t)
        {
            if (State != ControlState.ActiveManual)
                return;

            _wasMoved = true;
            var delta = t.deltaPosition;
            // _wasMoved is already set, so a near-zero move still makes the release count as a
            // drag, not a tap.
            if (MathExt.FloatNearlyEqual(delta.magnitude, 0f, 0.1f) == true)
                return;

            if (!_inAnimation)
            {
                _touchWorlPos = TouchToWorldProj(t.position);
                MovedByTouch(t);
            }

            // This is a separate check, not an else, so if _inAnimation becomes true during
            // MovedByTouch, the same move is applied at once.
            if (_inAnimation)
            {
                Manipulate(t.position);
            }
        }

        protected override void OnTouchEnded(iPhoneTouch t)
        {
            if (State != ControlState.ActiveManual)
                return;

            if (!_wasMoved)
            {
                if (!_inAnimation)
                {
                    MovedByTap();
                }

                if (_inAnimation)
                {
                    // A tap during animation forces a large delta so Trim flips to the far side:
                    // at progress 0.7 the delta is -0.5, giving target 0.
                    _deltaAnimProgress = _curAnimProgress > 0.5f ? -0.5f : 0.5f;
                    StartCoroutine(Trim());
                }
                else
                {
                    MotionEnd();
                }
            }
            else
            {
                if (_inAnimation)
                {
                    // The final touch position is applied first so that _deltaAnimProgress
                    // reflects the last motion when Trim picks a target.
                    Manipulate(t.position);
                    StartCoroutine(Trim());
                }
                else
                {
                    MotionEnd();
                }
            }
        }

        public void SetupAnimation(List<InteractiveItem> items, IEnumerable<PolygonItem> polyItems, float progress)
        {
            _inAnimation = true;
            _activeItems = items;
            
            _bendOrigin = CalculateOrigin(polyItems);
            foreach (var item in _activeItems)
            {
                OnActionStart(item);
            }

            _startAnimProgress = progress;
            _curAnimProgress = _startAnimProgress;
            _prevAnimProgress = _curAnimProgress;

            _smoothVelocity = 0f;

            // The first touch's offset from the bend origin along the drag axis sets both the
            // start side and the half-range that Manipulate divides by.
            var v = Vector3.Project(_firstTouchWorldPos - _bendOrigin, _normalizeDirection);
            _startTouchDir = v.normalized;
            _startOperDist = v.magnitude;
            _startOperDir = Vector3.Project(_touchWorlPos - _firstTouchWorldPos, _normalizeDirection).normalized;
            // _startOperDir is flipped whenever it points the same way as the start side, so the
            // two never point the same way.
            if (Vector3.Dot(_startTouchDir, _startOperDir) > 0f)
            {
                _startOperDir *= -1f;
            }
        }

        public void SetupTapAnimation(List<InteractiveItem> items, float progress)
        {
            _inAnimation = true;
            _activeItems = items;
            _curAnimProgress = progress;
        }

        private void Manipulate(Vector2 tpos)
        {
            var touchPos = TouchToWorldProj(tpos);

            var operatorDirVector = Vector3.Project(touchPos - _bendOrigin, _normalizeDirection);
            // Touches on the _startOperDir side of the origin count negative, and those on the
            // opposite side count positive.
            int direction = Vector3.Dot(operatorDirVector.normalized, _startOperDir) >= 0f ? -1 : 1;

            if (MathExt.FloatNearlyEqual(_startAnimProgress, 0f, 0.01f))
            {
                direction *= -1;
            }

            // With _startOperDist 2, a touch at the origin gives 0.5, and one 1 unit out on the
            // negative side gives -1/4+0.5 = 0.25. A touch back at the start point gives 1, and
            // the flip above makes that 0 when the animation started at 0.
            var touchProgress = direction*operatorDirVector.magnitude/(_startOperDist*2f) + 0.5f;
            touchProgress = MathExt.Clamp(touchProgress, 0f, 1f);

            _curAnimProgress = MathExt.Curve(touchProgress);

            // Once Trim has ended the motion, touches still update _curAnimProgress but emit
            // nothing.
            if (State == ControlState.Inactive)
                return;

            var progress = Smoothing();
            _prevAnimProgress = progress;
            SetProgress(progress);
        }

        private void SetProgress(float progress)
        {
            // Here _prevAnimProgress is the last smoothed value, so the delta is the gap between
            // the raw target and what was shown. Trim reads it to choose a direction.
            _deltaAnimProgress = _curAnimProgress - _prevAnimProgress;
            Event state = Event.SegmentUpdated;
            Dictionary<string, object> disc = new Dictionary<string, object>();
            disc.Add("animationProgress", progress);
            OnChangeState(state, disc);

            // Listeners of SegmentUpdated get the unflipped progress. The position event gets 1 -
            // progress when the animation did not start at 0.
            if (!MathExt.FloatNearlyEqual(_startAnimProgress, 0f, 0.01f))
            {
                progress = 1f - progress;
            }

            GeneratePositionEvent(progress);
        }

        private void MotionEnd()
        {
            State = ControlState.Inactive;

            foreach (var item in _activeItems)
            {
                OnActionEnd(item);
            }

            _inAnimation = false;
            _wasMoved = false;

            // Only one listener is cleared: the touched sub-part if one was recorded, otherwise
            // the segment's own listener.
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

        private void MovedByTouch(iPhoneTouch t)
        {
            MoveDirection dir;
            MoveOrientation orientation;
            // The out parameter writes the shared static axis directly.
            Utils.GetTouchDirections(t.deltaPosition, out dir, out orientation, out _normalizeDirection);

            Event state = Event.SegmentMoved;
            Dictionary<string, object> disc = new Dictionary<string, object>();
            disc.Add("segment", this);
            disc.Add("byTap", false);
            disc.Add("direction", dir);
            disc.Add("orientation", orientation);
            OnChangeState(state, disc);
        }

        private void MovedByTap()
        {
            Event state = Event.SegmentMoved;
            Dictionary<string, object> disc = new Dictionary<string, object>();
            disc.Add("segment", this);
            disc.Add("byTap", true);
            disc.Add("direction", MoveDirection.ZERO);
            disc.Add("orientation", MoveOrientation.UNKNOW);
            OnChangeState(state, disc);
        }

        private IEnumerator Trim()
        {
            State = ControlState.ActiveAuto;

            int targetState;
            // A recent change above 0.03 decides the side by its sign, for example a delta of 0.05
            // gives 1. Otherwise position decides, for example 0.4 gives 0.
            if (Mathf.Abs(_deltaAnimProgress) > 0.03f)
            {
                targetState = _deltaAnimProgress < 0f ? 0 : 1;
            }
            else
            {
                targetState = _curAnimProgress > (0.5f) ? 1 : 0;
            }

            int multipler = targetState == 1 ? 1 : -1;

            while (true)
            {
                _prevAnimProgress = _curAnimProgress;
                // At 10 units per second a full 0-to-1 run takes about 0.1 s. The loop exits as
                // soon as progress leaves [0, 1].
                _curAnimProgress = _curAnimProgress + Time.deltaTime*multipler*10f;
                if (_curAnimProgress < 0f || _curAnimProgress > 1f)
                    break;

                _curAnimProgress = Smoothing();
                SetProgress(_curAnimProgress);
                yield return null;
            }

            // After leaving the loop, progress is snapped exactly to the target.
            _curAnimProgress = targetState == 1 ? 1f : 0f;

            State = ControlState.Inactive;

            SetProgress(_curAnimProgress);

            // Мы должны отобразить efect на след. кадре, поэтому задержка на 2 кадра
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            OnChangeState(Event.SegmentEndAnim, null);

            MotionEnd();
        }

        /// <summary>
        /// Finds the midpoint between start and final 2D positions, mapped onto x and z with y 0,
        /// for polygon items named after this object. Start (0,0) and final (4,2) give (2,0,1). The
        /// last match wins, and with no match the result is Vector3.zero.
        /// </summary>
        private Vector3 CalculateOrigin(IEnumerable<PolygonItem> destPolItems)
        {
            Vector3 orign = Vector3.zero;
            foreach (var item in destPolItems)
            {
                if (item.PaperpartName != gameObject.name)
                    continue;

                var sPos = item.StartPosition;
                Vector3 sPos3d = new Vector3(sPos.x, 0f, sPos.y);

                var fPos = item.FinalPosition;
                Vector3 fPos3d = new Vector3(fPos.x, 0f, fPos.y);

                var normal = (fPos3d - sPos3d).normalized;
                var len = Vector3.Distance(fPos3d, sPos3d)/2f;
                orign = sPos3d + normal*len;
            }

           return orign;
        }

        private Vector3 TouchToWorldProj(Vector2 touch)
        {
            var tpWorld = Camera.main.ScreenToWorldPoint(new Vector3(touch.x, touch.y, _zOffsetFromCamera));
            return MathExt.ProjectPoint(Camera.main.transform.position, tpWorld, 0f);
        }

        private float Smoothing()
        {
            // SmoothDamp is never started from rest: a velocity under 0.01 is raised to ±0.01,
            // keeping its sign.
            if (Math.Abs(_smoothVelocity) < 0.01f)
            {
                int m = _smoothVelocity >= 0f ? 1 : -1;
                _smoothVelocity = m*0.01f;
            }

            // It uses a smooth time of 0.04 s and a maximum speed of 6 progress units per second.
            var p = Mathf.SmoothDamp(_prevAnimProgress, _curAnimProgress, ref _smoothVelocity, 0.04f, 6f);
            // Values within 0.01 of either end snap to it and stop the velocity, so progress
            // settles exactly on 0 or 1.
            if (p < 0f || MathExt.FloatNearlyEqual(p, 0f, 0.01f))
            {
                p = 0f;
                _smoothVelocity = 0f;
            }

            if (p > 1f || MathExt.FloatNearlyEqual(p, 1f, 0.01f))
            {
                p = 1f;
                _smoothVelocity = 0f;
            }

            return p;
        }
    }
}
