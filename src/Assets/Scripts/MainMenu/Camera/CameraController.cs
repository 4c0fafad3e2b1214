/*
 * Moves a menu camera between an overview pose and a detail pose, with drag panning, pinch zoom,
 * release inertia and gyroscope parallax. SetDefaultPos must run before ZoomingOut, which returns
 * to the pose it stores; ZoomTo and ZoomingOut animate through the ZoomByCurve coroutine and set
 * CurrentState. A detail drag runs StartTouchDetail, then UpdateTouchDetail each frame, then
 * OnDetailTouchEnded, which hands the last finger delta to MoveInertion. MoveInertion glides,
 * bounces or pulls the camera back inside the cameraSetup borders before the callback runs. Pinch
 * calls move z with similar damping, and FixedUpdate applies parallax only while CurrentState is
 * ZoomOut.
 */
using System.Collections;
using Assets.Scripts.Common.Etc;
using UnityEngine;

namespace Assets.Scripts.MainMenu.Camera
{
    /// <summary>
    /// The Singleton base supplies the instance that CameraSplineMover reaches through
    /// CameraController.instance.
    /// </summary>
    public class CameraController : Singleton<CameraController>
    {
        // movement
        private const float LocalBackSpeedFactor = 5f;
        /// <summary>
        /// Scales two things: the per-frame inertia step, which starts at 0.1 of the last finger
        /// delta and fades to 0, and the pinch damping once z is past its limits.
        /// </summary>
        private const float InertiaSpeedFactor = .1f;
        /// <summary>
        /// Upper bound, in seconds, on how long inertia runs after release; the value it caps
        /// starts out as a finger delta magnitude in pixels.
        /// </summary>
        private const float SmoothTimeLimit = .7f;

        // detail view
        private const float DETAIL_DOWN_DEGREE = 15f;
        /// <summary>
        /// Every ZoomTo target gets this z; DETAIL_DOWN_DEGREE above sets both the downward tilt of
        /// the detail look direction and the height lift in ProjectPointToBorder.
        /// </summary>
        private const float DETAIL_POS_Z = -500f;

        /// <summary>
        /// Pan borders and zoom limits read by every bounds check and clamp here; UpdateMultiTouch
        /// treats zPosZoomed as the upper z limit and zPosUnzoomed as the lower one.
        /// </summary>
        public CameraSetup cameraSetup;

        // parallax
        private float _parallaxGyroscopeThreshold = .1f;
        /// <summary>
        /// Gyroscope rates at or below _parallaxGyroscopeThreshold in absolute value count as zero;
        /// larger rates are scaled by this for position and by _parallaxRotationMultiplier for
        /// rotation.
        /// </summary>
        private float _parallaxMovingMultiplier = 1f;
        private float _parallaxRotationMultiplier = .03f;
        /// <summary>
        /// Position clamp for parallax: x is the max x, w the min x, y the max y and z the min y.
        /// </summary>
        private Vector4 _parallaxBorders = new Vector4(40, 460, 440, -30);
        /// <summary>
        /// Signed Euler clamp for parallax: x is the max pitch, w the min pitch, y the max yaw and
        /// z the min yaw.
        /// </summary>
        private Vector4 _parallaxRotationBorders = new Vector4(15f, 4f, -4f, 11f);

        // multitouch
        private float _localTouchCoef = .2f;
        /// <summary>
        /// Base pinch z gain per pixel of change in finger spread; Awake scales it and
        /// _localTouchCoef by 1000 / Screen.height.
        /// </summary>
        private float _multiTouchZoomCoefInit = .3f;
        /// <summary>
        /// Working pinch gain: StartMultiTouch resets it, and UpdateMultiTouch lowers it while z is
        /// past a limit; it carries over between calls.
        /// </summary>
        private float _multiTouchZoomCoef;

        // zooming
        private Vector3 _globalPosition;
        /// <summary>
        /// _globalPosition above and this direction form the overview pose stored by SetDefaultPos
        /// and used as the ZoomingOut target.
        /// </summary>
        private Vector3 _globalDirection;
        /// <summary>
        /// Look direction for detail view, derived in SetDefaultPos.
        /// </summary>
        private Vector3 _detailDirection;
        /// <summary>
        /// Target of the last ZoomTo, after projection and border offset.
        /// </summary>
        private Vector3 _detailPosition;

        /// <summary>
        /// Per-axis drag gains; they equal _localTouchCoef inside the borders and are smaller
        /// beyond them (see ClampTouchFator).
        /// </summary>
        private float _xLocalTouchCoef;
        private float _yLocalTouchCoef;

        /// <summary>
        /// Set from the magnitude of the last drag delta; once OnDetailTouchEnded caps it,
        /// MoveInertion uses it as its duration in seconds.
        /// </summary>
        private float _smoothMoveTime;
        /// <summary>
        /// Last finger delta; MoveInertion rewrites its components to bounce or to steer back
        /// inside.
        /// </summary>
        private Vector3 _lastDelta;
        /// <summary>
        /// Spread change of the last pinch frame in pixels, positive when the fingers separate; the
        /// CheckEndMultiTouch methods read its sign.
        /// </summary>
        private float _multiTouchValue;

        /// <summary>
        /// Other from Awake, Zooming during ZoomByCurve, then ZoomIn or ZoomOut when a zoom
        /// finishes; only ZoomOut enables parallax.
        /// </summary>
        public State CurrentState;

        /// <summary>
        /// Stores the overview pose and derives the detail look direction. Lerping forward to down
        /// by 15/90 gives (0, -0.167, 0.833), a tilt of about 11 degrees below horizontal. The
        /// vector is used only as a LookAt offset, so its length does not change the final view.
        /// </summary>
        public void SetDefaultPos(Vector3 position, Vector3 direction)
        {
            _globalPosition = position;
            _globalDirection = direction;
            _detailDirection = Vector3.Lerp(Vector3.forward, Vector3.down, Mathf.Abs(DETAIL_DOWN_DEGREE) / 90f);
        }

        /// <summary>
        /// Resets both drag gains and stops running coroutines (inertia, move-back, zoom), so the
        /// drag starts from a still camera.
        /// </summary>
        public void StartTouchDetail()
        {
            _xLocalTouchCoef = _localTouchCoef;
            _yLocalTouchCoef = _localTouchCoef;
            StopAllCoroutines();
        }

        /// <summary>
        /// Moves the camera opposite to the finger by delta times the per-axis gain. If the result
        /// lies past a border, ClampTouchFator lowers that axis' gain, and the move is recomputed
        /// from the unmoved position with the lowered gains. Example: gain 0.2 and a result 2 units
        /// past borderRight give 0.2 / (1 + 2 * 0.5) = 0.1, so the move halves.
        /// </summary>
        public void UpdateTouchDetail(iPhoneTouch t)
        {
            var position = transform.position;

            position.x -= t.deltaPosition.x * _xLocalTouchCoef;
            position.y -= t.deltaPosition.y * _yLocalTouchCoef;

            if (ClampTouchFator(position))
            {
                position = transform.position;

                position.x -= t.deltaPosition.x * _xLocalTouchCoef;
                position.y -= t.deltaPosition.y * _yLocalTouchCoef;
            }
            transform.position = position;

            // Stores the pixel magnitude of the delta as the uncapped inertia duration, and the
            // delta itself as the inertia direction.
            _smoothMoveTime = t.deltaPosition.magnitude;
            _lastDelta = t.deltaPosition;
        }

        /// <summary>
        /// Caps the inertia duration, so a 12-pixel last delta runs 0.7 s and a 0.3-pixel one runs
        /// 0.3 s. It then restarts MoveInertion, which invokes the callback when the camera
        /// settles.
        /// </summary>
        public void OnDetailTouchEnded(System.Action callback = null)
        {
            if (_smoothMoveTime > SmoothTimeLimit)
            {
                _smoothMoveTime = SmoothTimeLimit;
            }

            StopAllCoroutines();
            StartCoroutine(MoveInertion(callback));
        }

        /// <summary>
        /// Call before the first UpdateMultiTouch of a pinch, so the gain starts undamped.
        /// </summary>
        public void StartMultiTouch()
        {
            _multiTouchZoomCoef = _multiTouchZoomCoefInit;
        }
        /// <summary>
        /// Turns the change in finger distance into a z move; spreading the fingers raises z. If
        /// the move would pass zPosZoomed or drop below zPosUnzoomed, the gain is divided by 1 +
        /// overshoot * 0.1 and the move is recomputed, which gives resistance instead of a hard
        /// stop. Example: gain 0.3 and an overshoot of 20 give 0.3 / 3 = 0.1.
        /// </summary>
        public void UpdateMultiTouch(iPhoneTouch t1, iPhoneTouch t2)
        {
            var prevTouchDeltaMag = (t1.prevPosition - t2.prevPosition).magnitude;
            var touchDeltaMag = (t1.position - t2.position).magnitude;
            _multiTouchValue = touchDeltaMag - prevTouchDeltaMag;
            var zVal = transform.position.z + _multiTouchValue * _multiTouchZoomCoef;

            if (zVal > cameraSetup.zPosZoomed)
            {
                _multiTouchZoomCoef = _multiTouchZoomCoefInit / (1 + (zVal - cameraSetup.zPosZoomed) * InertiaSpeedFactor);
                zVal = transform.position.z + _multiTouchValue * _multiTouchZoomCoef;
            }
            else if (zVal < cameraSetup.zPosUnzoomed)
            {
                _multiTouchZoomCoef = _multiTouchZoomCoefInit / (1 + (cameraSetup.zPosUnzoomed - zVal) * InertiaSpeedFactor);
                zVal = transform.position.z + _multiTouchValue * _multiTouchZoomCoef;
            }
            else
            {
                // Back inside the range, the gain returns to its initial value.
                _multiTouchZoomCoef = _multiTouchZoomCoefInit;
            }

            var pos = transform.position;
            pos.z = zVal;
            transform.position = pos;
        }

        /// <summary>
        /// Stops coroutines and returns true in every case except z exactly equal to zPosUnzoomed,
        /// whatever the sign of the last pinch.
        /// </summary>
        public bool CheckEndMultiTouchGlobal()
        {
            if (transform.position.z > cameraSetup.zPosUnzoomed)
            {
                if (_multiTouchValue > 0)  // Zoom In
                {
                    StopAllCoroutines();
                    return true;
                }
                StopAllCoroutines();  // Default moveing
                return true;
            }
            if (transform.position.z < cameraSetup.zPosUnzoomed)
            {
                StopAllCoroutines();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops coroutines and returns true when z is below zPosZoomed and the last pinch frame
        /// brought the fingers closer.
        /// </summary>
        public bool CheckEndMultiTouchDetailOut()
        {
            if (transform.position.z < cameraSetup.zPosZoomed && _multiTouchValue < 0)
            {
                StopAllCoroutines();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Below zPosZoomed it returns true only if the last pinch frame spread the fingers, and
        /// above zPosZoomed it always returns true. It returns false at exactly zPosZoomed, or
        /// below it with a closing or zero pinch.
        /// </summary>
        public bool CheckEndMultiTouchDetailIn()
        {
            if (transform.position.z < cameraSetup.zPosZoomed)
            {
                if (_multiTouchValue > 0)
                {
                    StopAllCoroutines();
                    return true;
                }
            }
            else if (transform.position.z > cameraSetup.zPosZoomed)
            {
                StopAllCoroutines();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets Zooming and moves the tapped point to z = DETAIL_POS_Z, raised by
        /// ProjectPointToBorder. It then shifts the point inside the borders and animates there;
        /// the state becomes ZoomIn before the callback runs.
        /// </summary>
        public void ZoomTo(Vector3 point, System.Action callback = null, float zoomSpeed = 750f)
        {
            CurrentState = State.Zooming;
            var pointOnBorder = ProjectPointToBorder(point);
            _detailPosition = pointOnBorder + GetClampOffset(pointOnBorder);

            StartCoroutine(ZoomByCurve(_detailPosition, _detailDirection, zoomSpeed, () =>
            {
                CurrentState = State.ZoomIn;
                Actions.Exec(callback);
            }));
        }

        /// <summary>
        /// Animates back to the SetDefaultPos pose at 750 units per second. It then sets ZoomOut,
        /// which turns parallax on, and runs the callback.
        /// </summary>
        public void ZoomingOut(System.Action callback = null)
        {
            CurrentState = State.Zooming;
            StartCoroutine(ZoomByCurve(_globalPosition, _globalDirection, 750, () =>
            {
                CurrentState = State.ZoomOut;
                Actions.Exec(callback);
            }));
        }

        /// <summary>
        /// Moves linearly from the current pose to the target over distance / zoomSpeed seconds,
        /// lerping the look direction alongside; for example, 1500 units at 750 takes 2 s. A zero
        /// distance skips the loop. After the loop the exact target pose is set, because the time
        /// steps rarely land on zoomingTime.
        /// </summary>
        private IEnumerator ZoomByCurve(Vector3 finalPosition, Vector3 finalDirection, float zoomSpeed, System.Action callback)
        {
            var startPosition = transform.position;
            var startDirection = transform.forward;

            var distance = Vector3.Distance(finalPosition, startPosition);
            var zoomingTime = distance / zoomSpeed;

            var time = 0f;
            while (time < zoomingTime)
            {
                var progress = time / zoomingTime;
                var position = Vector3.Lerp(startPosition, finalPosition, progress);
                var direction = Vector3.Lerp(startDirection, finalDirection, progress);
                transform.position = position;
                transform.LookAt(position + direction, Vector3.up);
                yield return null;
                time += Time.deltaTime;
            }
            transform.position = finalPosition;
            transform.LookAt(finalPosition + finalDirection, Vector3.up);
            Actions.Exec(callback);
        }

        /// <summary>
        /// Keeps x and y, sets z to DETAIL_POS_Z, and raises y by the z distance times cos(75°) ≈
        /// 0.259. Example: (100, 200, 0) is 500 from z = -500, so the result is (100, ~329.4,
        /// -500).
        /// </summary>
        private static Vector3 ProjectPointToBorder(Vector3 point)
        {
            var vertical = point;
            vertical.z = DETAIL_POS_Z;

            var mag = Vector3.Distance(point, vertical);

            var heightFactor = mag * Mathf.Cos(Mathf.Deg2Rad * Mathf.Abs(90f - DETAIL_DOWN_DEGREE));
            return vertical + Vector3.up * heightFactor;
        }

        /// <summary>
        /// Handles three cases, chosen by the release position. Inside both axis ranges, the camera
        /// glides by the last delta times a factor that falls linearly from 0.1 to 0 over
        /// _smoothMoveTime; the first time an axis leaves its range, that axis' delta is reversed
        /// and halved. Outside both ranges, MoveBackLocal takes over. Outside one range, the delta
        /// on that axis is aimed back inside and zeroed once the axis re-enters; leaving the other
        /// range ends the glide.
        /// </summary>
        private IEnumerator MoveInertion(System.Action callback)
        {
            var startPos = transform.position;
            var xInBounds = IsInBoundsX(startPos.x);
            var yInBounds = IsInBoundsY(startPos.y);
            if (xInBounds && yInBounds)
            {
                var changedX = false;
                var changedY = false;
                // Example: a last delta x of 20 moves x by -2 on the first frame and by -1 halfway
                // through.
                for (var t = 0f; t < _smoothMoveTime; t += Time.smoothDeltaTime)
                {
                    var factor = (1f - t / _smoothMoveTime) * InertiaSpeedFactor;
                    var newPos = transform.position;

                    newPos.x -= _lastDelta.x * factor;
                    newPos.y -= _lastDelta.y * factor;

                    // The changed flags limit the bounce to once per axis, so a second crossing
                    // keeps the current direction.
                    if (!IsInBoundsX(newPos.x) && !changedX)
                    {
                        _lastDelta.x *= -.5f;
                        changedX = true;
                    }

                    if (!IsInBoundsY(newPos.y) && !changedY)
                    {
                        _lastDelta.y *= -.5f;
                        changedY = true;
                    }

                    transform.position = newPos;
                    yield return null;
                }
            }
            else
            {
                if (!xInBounds && !yInBounds)
                {
                    StartCoroutine(MoveBackLocal(callback));
                    // MoveBackLocal invokes the callback, so this path must not reach the final
                    // callback.
                    yield break;
                }
                if (!xInBounds)
                {
                    // x decreases by the delta each step, so a non-negative delta would carry the
                    // camera further left; it is replaced by half the overshoot, negated. Example:
                    // borderLeft 0 and x -10 give a delta of -5, moving x right by 0.5 on the
                    // first frame.
                    if (startPos.x < cameraSetup.borderLeft && _lastDelta.x >= 0f)
                    {
                        _lastDelta.x = -(cameraSetup.borderLeft - startPos.x) * .5f;
                    }
                    else if (startPos.x > cameraSetup.borderRight && _lastDelta.x <= 0f)
                    {
                        _lastDelta.x = (startPos.x - cameraSetup.borderRight) * .5f;
                    }

                    var xDirReseted = false;
                    for (var t = 0f; t < _smoothMoveTime; t += Time.smoothDeltaTime)
                    {
                        var factor = (1f - t / _smoothMoveTime) * InertiaSpeedFactor;
                        var newPos = transform.position;
                        newPos.x -= _lastDelta.x * factor;
                        newPos.y -= _lastDelta.y * factor;

                        if (IsInBoundsY(newPos.y))
                        {
                            // Once x is back in range, its delta is zeroed, so the camera stops
                            // moving sideways while the y glide continues.
                            if (!xDirReseted && IsInBoundsX(newPos.x))
                            {
                                xDirReseted = true;
                                _lastDelta.x = 0f;
                            }
                        }
                        else
                        {
                            if (IsInBoundsX(newPos.x))  // Clamp by local border and return inertial.
                            {
                                transform.position = ClampLocalPosotion(newPos);
                                Actions.Exec(callback);
                            }
                            else
                            {
                                StartCoroutine(MoveBackLocal(callback));
                            }
                            yield break;
                        }
                        transform.position = newPos;
                        yield return null;
                    }

                    if (!IsInBoundsX(transform.position.x))
                    {
                        // Ends without calling back here, because MoveBackLocal runs the callback.
                        StartCoroutine(MoveBackLocal(callback));
                        yield break;
                    }
                }
                else  // !yInBounds
                {
                    // Same steering as for x: y decreases by the delta each step, so the delta is
                    // replaced by half the overshoot, signed to point back inside.
                    if (startPos.y < cameraSetup.borderBottom && _lastDelta.y >= 0f)
                    {
                        _lastDelta.y = -(cameraSetup.borderBottom - startPos.y) * .5f;
                    }
                    else if (startPos.y > cameraSetup.borderTop && _lastDelta.y <= 0f)
                    {
                        _lastDelta.y = (startPos.y - cameraSetup.borderTop) * .5f;
                    }

                    var yDirReseted = false;
                    for (var t = 0f; t < _smoothMoveTime; t += Time.smoothDeltaTime)
                    {
                        var factor = (1f - t / _smoothMoveTime) * InertiaSpeedFactor;
                        var newPos = transform.position;
                        newPos.x -= _lastDelta.x * factor;
                        newPos.y -= _lastDelta.y * factor;

                        // Mirror of the x branch with the axes swapped.
                        if (IsInBoundsX(newPos.x))
                        {
                            if (!yDirReseted && IsInBoundsY(newPos.y))
                            {
                                yDirReseted = true;
                                _lastDelta.y = 0f;
                            }
                        }
                        else
                        {
                            if (IsInBoundsY(newPos.y))
                            {
                                transform.position = ClampLocalPosotion(newPos);
                                Actions.Exec(callback);
                            }
                            else
                            {
                                StartCoroutine(MoveBackLocal(callback));
                            }
                            yield break;
                        }
                        transform.position = newPos;
                        yield return null;
                    }

                    // The glide ended still outside in y; MoveBackLocal finishes the move and runs
                    // the callback.
                    if (!IsInBoundsY(transform.position.y))
                    {
                        StartCoroutine(MoveBackLocal(callback));
                        yield break;
                    }
                }
            }
            // Reached only by paths that neither handed the callback to MoveBackLocal nor ran it
            // in a clamp branch.
            Actions.Exec(callback);
        }

        /// <summary>
        /// Moves in a straight line to GetBackPosition at LocalBackSpeedFactor times the distance
        /// per second, so every return takes about 0.2 s; for example, 30 units away moves at 150
        /// units/s. It stops once the travelled distance reaches the start distance, without
        /// setting the target exactly. A zero distance runs the callback at once.
        /// </summary>
        private IEnumerator MoveBackLocal(System.Action callback)
        {
            var backPosition = GetBackPosition();  // is inBounds
            var startPosition = transform.position;

            var backDirection = backPosition - startPosition;
            var finalLength = backDirection.magnitude;
            var delta = backDirection.normalized * LocalBackSpeedFactor * finalLength;  // speed

            while (Vector3.Distance(transform.position, startPosition) < finalLength)
            {
                transform.position += delta * Time.deltaTime;
                yield return null;
            }
            Actions.Exec(callback);
        }

        /// <summary>
        /// Gives the nearest point inside the x/y borders, with z set to zPosZoomed instead of the
        /// current z, so returning also restores the zoom level.
        /// </summary>
        private Vector3 GetBackPosition()
        {
            var local = new Vector3(0, 0, cameraSetup.zPosZoomed);

            if (transform.position.x > cameraSetup.borderRight)
            {
                local.x = cameraSetup.borderRight;
            }
            else if (transform.position.x < cameraSetup.borderLeft)
            {
                local.x = cameraSetup.borderLeft;
            }
            else
            {
                local.x = transform.position.x;
            }

            if (transform.position.y > cameraSetup.borderTop)
            {
                local.y = cameraSetup.borderTop;
            }
            else if (transform.position.y < cameraSetup.borderBottom)
            {
                local.y = cameraSetup.borderBottom;
            }
            else
            {
                local.y = transform.position.y;
            }

            return local;
        }

        /// <summary>
        /// Recomputes both drag gains from how far value lies past the borders, and returns true if
        /// either axis is past. Each gain is _localTouchCoef / (1 + overshoot * 0.5), and an axis
        /// inside its range gets the full gain back. A position exactly on a border gives an
        /// overshoot of 0 and counts as inside.
        /// </summary>
        private bool ClampTouchFator(Vector3 value)
        {
            float xDelta = 0, yDelta = 0;
            var ret = false;

            if (value.x >= cameraSetup.borderRight)
            {
                xDelta = value.x - cameraSetup.borderRight;
            }
            else if (value.x <= cameraSetup.borderLeft)
            {
                xDelta = cameraSetup.borderLeft - value.x;
            }

            if (value.y <= cameraSetup.borderBottom)
            {
                yDelta = cameraSetup.borderBottom - value.y;
            }
            else if (value.y >= cameraSetup.borderTop)
            {
                yDelta = value.y - cameraSetup.borderTop;
            }

            if (xDelta > 0)
            {
                _xLocalTouchCoef = _localTouchCoef / (1 + xDelta * .5f);
                ret = true;
            }
            else
            {
                _xLocalTouchCoef = _localTouchCoef;
            }

            if (yDelta > 0)
            {
                _yLocalTouchCoef = _localTouchCoef / (1 + yDelta * .5f);
                ret = true;
            }
            else
            {
                _yLocalTouchCoef = _localTouchCoef;
            }
            return ret;
        }

        /// <summary>
        /// Clamps x and y into the borders; z is unchanged.
        /// </summary>
        private Vector3 ClampLocalPosotion(Vector3 value)
        {
            if (value.x < cameraSetup.borderLeft)
            {
                value.x = cameraSetup.borderLeft;
            }
            else if (value.x > cameraSetup.borderRight)
            {
                value.x = cameraSetup.borderRight;
            }
            if (value.y < cameraSetup.borderBottom)
            {
                value.y = cameraSetup.borderBottom;
            }
            else if (value.y > cameraSetup.borderTop)
            {
                value.y = cameraSetup.borderTop;
            }
            return value;
        }

        /// <summary>
        /// Gives the offset that moves a point inside the borders, zero on axes already inside.
        /// Example: borderLeft 0 and x -25 give o.x = 25.
        /// </summary>
        private Vector3 GetClampOffset(Vector3 point)
        {
            var o = Vector3.zero;
            if (point.x < cameraSetup.borderLeft)
            {
                o.x = cameraSetup.borderLeft - point.x;
            }
            else if (point.x > cameraSetup.borderRight)
            {
                o.x = cameraSetup.borderRight - point.x;
            }

            if (point.y < cameraSetup.borderBottom)
            {
                o.y = cameraSetup.borderBottom - point.y;
            }
            else if (point.y > cameraSetup.borderTop)
            {
                o.y = cameraSetup.borderTop - point.y;
            }

            return o;
        }

        /// <summary>
        /// Inclusive on both ends, matching ClampLocalPosotion.
        /// </summary>
        private bool IsInBoundsX(float x)
        {
            return x >= cameraSetup.borderLeft && x <= cameraSetup.borderRight;
        }

        private bool IsInBoundsY(float y)
        {
            return y >= cameraSetup.borderBottom && y <= cameraSetup.borderTop;
        }

        /// <summary>
        /// Drops rates at or below the threshold, then swaps axes: rotation about y moves the
        /// camera in x at the full multiplier, and rotation about x moves it in y at a quarter of
        /// it. Example: a rate of (0.4, 0.05, 0) gives (0, 0.1).
        /// </summary>
        private Vector2 GetParallaxOffset(Vector3 rotationRate)
        {
            float x = Mathf.Abs(rotationRate.x) > _parallaxGyroscopeThreshold ? rotationRate.x : 0f;
            float y = Mathf.Abs(rotationRate.y) > _parallaxGyroscopeThreshold ? rotationRate.y : 0f;

            y *= _parallaxMovingMultiplier;
            x *= _parallaxMovingMultiplier / 4f;

            return new Vector2(y, x);
        }

        /// <summary>
        /// Applies a negated gain of 0.03 to pitch and 0.0075 to yaw. Example: a rate of (1, 2, 0)
        /// gives (-0.03, -0.015) degrees per FixedUpdate.
        /// </summary>
        private Vector2 GetParallaxRotationOffset(Vector3 rotationRate)
        {
            var x = Mathf.Abs(rotationRate.x) > _parallaxGyroscopeThreshold ? rotationRate.x : 0f;
            var y = Mathf.Abs(rotationRate.y) > _parallaxGyroscopeThreshold ? rotationRate.y : 0f;

            x *= -_parallaxRotationMultiplier;
            y *= -_parallaxRotationMultiplier / 4f;

            return new Vector2(x, y);
        }

        /// <summary>
        /// Scales the touch and pinch gains by 1000 / Screen.height, so a drag over the same share
        /// of the screen moves the camera equally at any resolution. Example: a 2000-pixel-high
        /// screen halves both, 0.2 to 0.1 and 0.3 to 0.15.
        /// </summary>
        private void Awake()
        {
            CurrentState = State.Other;
            var scale = 1000.0f / Screen.height;
            _localTouchCoef *= scale;
            _multiTouchZoomCoefInit *= scale;
        }

        /// <summary>
        /// Runs only in ZoomOut: each physics step, it offsets position and rotation from the
        /// gyroscope rate and clamps both to the parallax borders.
        /// </summary>
        private void FixedUpdate()
        {
            if (CurrentState != State.ZoomOut)
            {
                return;
            }
            var rotationRate = Input.gyro.rotationRate;
            Vector3 offset3 = GetParallaxOffset(rotationRate);
            Vector3 newPosition = transform.position + offset3;
            if (newPosition.x > _parallaxBorders.x)
            {
                newPosition.x = _parallaxBorders.x;
            }
            else if (newPosition.x < _parallaxBorders.w)
            {
                newPosition.x = _parallaxBorders.w;
            }
            if (newPosition.y > _parallaxBorders.y)
            {
                newPosition.y = _parallaxBorders.y;
            }
            else if (newPosition.y < _parallaxBorders.z)
            {
                newPosition.y = _parallaxBorders.z;
            }
            var offset = GetParallaxRotationOffset(rotationRate);
            Vector3 eulerAngles = transform.rotation.eulerAngles + new Vector3(offset.x, offset.y, 0f);

            //normalize euler because it transfotm to camera.rotation
            if (eulerAngles.x >= 180f)
            {
                // eulerAngles reports 0 to 360, so values are mapped to -180..180 before clamping;
                // otherwise a pitch of -1, read as 359, would be clamped to 15.
                eulerAngles.x -= 360f;
            }
            else if (eulerAngles.x <= -180f)
            {
                eulerAngles.x += 360f;
            }
            if (eulerAngles.y >= 180f)
            {
                eulerAngles.y -= 360f;
            }
            else if (eulerAngles.y <= -180f)
            {
                eulerAngles.y += 360f;
            }

            //clamp by borders
            if (eulerAngles.x > _parallaxRotationBorders.x)
            {
                // Example: a pitch of 2 is below the minimum of 11 and becomes 11, so the pitch
                // stays within 11..15 on every step.
                eulerAngles.x = _parallaxRotationBorders.x;
            }
            else if (eulerAngles.x < _parallaxRotationBorders.w)
            {
                eulerAngles.x = _parallaxRotationBorders.w;
            }
            if (eulerAngles.y > _parallaxRotationBorders.y)
            {
                eulerAngles.y = _parallaxRotationBorders.y;
            }
            else if (eulerAngles.y < _parallaxRotationBorders.z)
            {
                eulerAngles.y = _parallaxRotationBorders.z;
            }
            //set new rotation
            transform.rotation = Quaternion.Euler(eulerAngles);
            transform.position = newPosition;
        }
        /// <summary>
        /// Other is the startup value set by Awake.
        /// </summary>
        public enum State
        {
            Other = -1,
            ZoomIn = 0,
            ZoomOut = 1,
            Zooming = 2
        }
    }
}
