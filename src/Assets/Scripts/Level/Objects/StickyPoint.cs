/*
 * Finds another sticky point that a player-held point can attach to and raises a
 * StickyPointTurnPlayer event naming it. Init stores all other points. Assigning CheckStickyPoints
 * arms a check, and LateUpdate runs Stick one frame later and then disarms it. Stick keeps
 * connected, connectable candidates with matching blockers, requires SendRechargeMessage first,
 * and picks the highest mutually facing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.Level.Objects;

namespace Assets.Scripts.Level.Objects
{
    public class StickyPoint : Impactor
    {
        /// <summary>
        /// Counts LateUpdate calls since arming. The first call raises the count from 0 to 1, and
        /// the second runs Stick.
        /// </summary>
        private int _waitFixCount;
        /// <summary>
        /// Set by SendRechargeMessage. Stick clears it on every path except when the candidate list
        /// is empty.
        /// </summary>
        private bool _activeForStick;

        public bool IsContainPlayer { private get; set; }

        private List<StickyPoint> _candidates;
        private List<StickyPoint> _others;

        private Spline SelfSpline;
        private bool _enabled = true;

        public List<StickyPoint> CheckStickyPoints { private get; set; }

        public bool IsEnabled
        {
            get { return _enabled; }
        }

        protected override void OnAwake()
        {
            SaveEmptySide();
            Waypoint.CompleteUpdateStateEvent += Reconnect;

            SelfSpline = GetComponent<Spline>();
            if (SelfSpline != null)
                SelfSpline.EnabledEvent += Enable;
        }

        protected override void OnDestroy()
        {
            Waypoint.CompleteUpdateStateEvent -= Reconnect;
            if (SelfSpline != null)
                SelfSpline.EnabledEvent -= Enable;
        }

        /// <summary>
        /// Must run before Stick, because CandidatsForStick reads _others.
        /// </summary>
        public void Init(IEnumerable<StickyPoint> all)
        {
            _others = all.Except(new[] { this }).ToList();
        }

        List<StickyPoint> CandidatsForStick()
        {
            return _others.Where(stickyPoint => ConnectController.CanConnect(this, stickyPoint)
                                                && ConnectController.IsConnected(this, stickyPoint)
												&& CanStick(stickyPoint)).ToList();
        }
        
        public void SendRechargeMessage()
        {
            _activeForStick = true;
        }

        bool CanStick(StickyPoint stickyPoint)
        {
            var selfItem = GetWaypointItem();
            var otherItem = stickyPoint.GetWaypointItem();

            // Two points on the same waypoint item never stick to each other.
            if (selfItem == otherItem)
                return false;
            Func<InteractiveItem, bool> WithoutSelfAndOthers = item => item != selfItem && item != otherItem;

            var selfBlocks = Waypoint.BlockingItem;
            selfBlocks = selfBlocks.Where(WithoutSelfAndOthers).ToList();

            var otherBlocks = stickyPoint.Waypoint.BlockingItem;
            otherBlocks = otherBlocks.Where(WithoutSelfAndOthers).ToList();

            // Only blockers shared by both sides are tolerated. Self {A,B} and other {B} leaves A
            // on self, giving false; {B} and {B} gives true.
            var intersectBlocks = selfBlocks.Intersect(otherBlocks).ToList();

            selfBlocks = selfBlocks.Except(intersectBlocks).ToList();
            otherBlocks = otherBlocks.Except(intersectBlocks).ToList();

            var areNotAccessible = selfBlocks.Any() || otherBlocks.Any();

            return !areNotAccessible;
        }

        void Stick()
        {
            // Candidates are recomputed only while the player is on this point; otherwise a list
            // kept from an earlier call is reused.
            if (IsContainPlayer)
            {
                _candidates = CandidatsForStick();
            }
            if (_candidates == null)
            {
                _activeForStick = false;
                return;
            }

            if (!_activeForStick)
            {
                _candidates.Clear();
                return;
            }
            if (!_candidates.Any()) return;

            // When this point is not among the checked points, only candidates inside
            // CheckStickyPoints remain.
            if (!CheckStickyPoints.Contains(this)) _candidates = _candidates.Intersect(CheckStickyPoints).ToList();
            // Of the mutually facing candidates, the one with the greatest world y wins.
            var stickyPoint = _candidates.Where(IsLookedToMe).OrderByDescending(sticky => sticky.transform.position.y).FirstOrDefault();
            _candidates.Clear();
            _activeForStick = false;

            if (stickyPoint == null) return; 
	            
			if (!stickyPoint.IsEnabled) return;

            SoundManager.PlayGlue();
			var eventId = (int)Event.StickyPointTurnPlayer;
			var eventArgs = new Dictionary<string, object>();
			eventArgs.Add("stickyPoint", stickyPoint);
            OnChangeState((Event)eventId, eventArgs);
        }
        
        /// <summary>
        /// Each point's forward vector must have a positive dot product with the direction to the
        /// other point, so each lies within 90 degrees of the other's facing.
        /// </summary>
        bool IsLookedToMe(StickyPoint stickyPoint)
        {
            var otherStickyObj = stickyPoint.gameObject;
            var self2OtherVector = otherStickyObj.transform.position - transform.position;
            self2OtherVector.Normalize();
            var otherForward = otherStickyObj.transform.forward;
            Vector3 other2SelfVector = transform.position - otherStickyObj.transform.position;
            other2SelfVector.Normalize();
            var selfForward = transform.forward;

            var areLookToOtherSticky = Vector3.Dot(self2OtherVector, selfForward) > 0;
            var areLookToMeSticky = Vector3.Dot(other2SelfVector, otherForward) > 0;
            return areLookToOtherSticky && areLookToMeSticky;
        }

        public void Enable(bool state)
        {
            _enabled = state;
        }

        void LateUpdate()
        {
            // Resetting CheckStickyPoints to null after Stick means one assignment triggers
            // exactly one attempt.
            if (CheckStickyPoints == null) return;
            if (_waitFixCount != 1)
            {
                _waitFixCount++;
                return;
            }
            Stick();
            CheckStickyPoints = null;
            _waitFixCount = 0;
        }
    }
}
