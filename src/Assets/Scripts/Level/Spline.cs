/*
 * Links waypoints into route segments that the player walks along. Each spline listens to its own
 * waypoints' pass events. Through a static field shared by all splines, it reports when the player
 * steps onto a different spline. Splines form a chain through Next: in Awake each one adds itself
 * to its successor's PrevSplines and subscribes to the successor's enable changes, so disabling a
 * spline disables its predecessors in turn. Enabling also marks every waypoint as disabled or not
 * and sets mesh visibility, and night-mode splines also tie that visibility to the level mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

//Линии, которые связывают waypoints
namespace Assets.Scripts.Level {

    public class Spline : MonoBehaviour {
        #region Public Properties

        public RouteConnectionType RouteType;
        public LevelMode SplineLevelMode;
        public Spline Next;
        public List<Waypoint> Waypoints;
        public List<Spline> PrevSplines = new List<Spline>();
        public MeshRenderer SplineMeshRenderer;
        private bool _enabled = true;
        public bool IsEnabled {
            get { return _enabled; }
        }
        /// <summary>
        /// Events start with empty handlers so they can be raised without a null check.
        /// </summary>
        public event Action OnStepOnEvent = () => { };
        public event Action<bool> EnabledEvent = (bool a) => { };
        public static event Action<Spline, Spline> PlayerChangesSplineEvent = (Spline a, Spline b) => { };
        public static event Action<Spline, bool> SplineEnabledEvent = (Spline a, bool b) => { };
        #endregion

        #region Private Properties

        /// <summary>
        /// Shared by all splines: the spline of the most recently passed waypoint, null until the
        /// first pass.
        /// </summary>
        private static Spline _lastStepOnSpline;

        #endregion

        #region Public Methods

        //Проверка на то, связан ли с другим сплайном
        public bool IsConnectedWithSpline(Spline spline) {
            return ConnectionPoint(spline) != null;
        }

        public bool IsContainWaypoint(Waypoint waypoint) {
            return Waypoints.Contains(waypoint);
        }

        /// <summary>
        /// Returns the inclusive run of waypoints between the two, in list order whatever the
        /// argument order: indices 5 and 2 give start 2 and count 4, so waypoints 2 through 5.
        /// </summary>
        public IEnumerable<Waypoint> PointsBetween(Waypoint first, Waypoint second) {
            var firstIndex = Waypoints.IndexOf(first);
            var secondIndex = Waypoints.IndexOf(second);
            var count = System.Math.Abs(secondIndex - firstIndex) + 1;
            var start = System.Math.Min(firstIndex, secondIndex);
            return Waypoints.Skip(start).Take(count);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns this spline's first or last waypoint when its nextWp or prevWp is a waypoint of
        /// the given spline, checking the other spline's points in order. Returns null for a null
        /// spline or when there is no link. Needs a non-empty Waypoints list, as First and Last
        /// throw otherwise.
        /// </summary>
        Waypoint ConnectionPoint(Spline spline) {
            if (spline == null) {
                return null;
            }
            var firstPoint = Waypoints.First();
            var lastPoint = Waypoints.Last();
            foreach (var point in spline.Waypoints) {
                if (point == firstPoint.nextWp || point == firstPoint.prevWp) {
                    return firstPoint;
                }
                if (point == lastPoint.nextWp || point == lastPoint.prevWp) {
                    return lastPoint;
                }
            }
            return null;
        }

        #endregion

        public void Show(bool state) {
            if (SplineMeshRenderer != null) {
                SplineMeshRenderer.enabled = state;
            }
        }

        public void Enable(bool state) {
            // Events fire only on an actual change, but mesh visibility is applied on every call.
            if (_enabled != state) {
                _enabled = state;
                foreach (var anyPoint in Waypoints) {
                    anyPoint.isDisabled = !state;
                }
                EnabledEvent(state);
                SplineEnabledEvent(this, state);
            }
            Show(state);
        }

        public void OnLevelModeChanged(LevelMode levelMode) {
            // Only night splines react: they show in night mode and hide otherwise, while other
            // splines keep their visibility.
            if (SplineLevelMode == LevelMode.Night) {
                Show(levelMode == LevelMode.Night);
            }
        }

        void Subscribe() {
            foreach (var passPoint in Waypoints) {
                passPoint.Passed_Event += WaypointPassed;
            }
            if (Next != null) {
                Next.EnabledEvent += OnNextEnable;
            }
        }

        void WaypointPassed(Waypoint waypoint) {
            // Fires once per spline change rather than on every waypoint. The event passes this
            // spline as the new one, while the stored value is the waypoint's ParentSpline; on the
            // first pass the previous spline is null.
            if (_lastStepOnSpline != waypoint.ParentSpline) {
                OnStepOnEvent();
                PlayerChangesSplineEvent(_lastStepOnSpline, this);
                _lastStepOnSpline = waypoint.ParentSpline;
            }
        }

        void OnNextEnable(bool enabled) {
            // Only disabling cascades back along the chain; enabling Next leaves this spline as it
            // is.
            if (!enabled) {
                Enable(false);
            }
        }

        void Awake() {
            Subscribe();
            if (Next != null) {
                Next.PrevSplines.Add(this);
            }
            // Starts in day mode, so night splines begin hidden.
            OnLevelModeChanged(LevelMode.Day);
        }
        public enum RouteConnectionType
        {
            Serial,
            Branchy
        }
    }
}
