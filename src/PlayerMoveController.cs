/*
 * Moves the player along a chain of waypoints by consuming world-space points queued in a
 * PlayerTouchCollector. Setup must run first to supply the transform and collector.
 * UpdatePlayerPosition is called per frame and advances a MoveState machine from INITIAL through
 * MANUAL, AUTO, TRIMMER, MAGNET and their POST states to COMPLETION and back to NONE. On INITIAL,
 * and whenever a multi waypoint is passed, the trajectory is rebuilt as segments walked outward
 * from that waypoint, and the current segment is located. Each queued point is projected onto the
 * current segment to slide along it, step to a neighbouring segment or stop at an end. The
 * controller also queues its own points for trimming and magnet snapping.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class PlayerMoveController : MonoBehaviour
{
	/// <summary>
	/// Copies the waypoint's position and magnetic flag when built, so a trajectory reflects
	/// waypoint positions only as of its last rebuild.
	/// </summary>
	public struct TrajectoryPoint 
	{
		public Waypoint waypoint;
		public Vector3 position;
		public bool magnetic;
		public TrajectoryPoint(Waypoint wp)
		{
			waypoint = wp;
			position = waypoint.transform.position;
			magnetic = wp.isMagnetic;
		}
	}

	/// <summary>
	/// Directed from start to end; transition is true only when both end waypoints are edged, and
	/// the TRIMMER state uses it to push the player on to the segment's far end.
	/// </summary>
	public struct TrajectorySegment
	{
		public bool transition;

		public TrajectoryPoint start;
		public TrajectoryPoint end;

		public TrajectorySegment(TrajectoryPoint startPoint, TrajectoryPoint endPoint)
		{
			start  = startPoint;
			end    = endPoint;

			transition = startPoint.waypoint.isEdged && endPoint.waypoint.isEdged ? true : false;
		}

		public TrajectorySegment(TrajectoryPoint startPoint, TrajectoryPoint endPoint, bool trans)
		{
			start  = startPoint;
			end    = endPoint;
			transition = trans;
		}
		
		/// <summary>
		/// For the zero-length segment that CreateTrajectory builds from a lone waypoint,
		/// normalized yields the zero vector and lenght is 0.
		/// </summary>
		public Vector3 direction
		{
			get { return (end.position - start.position).normalized; }
		}

		public float lenght 
		{
			get { return (end.position - start.position).magnitude; }
		}
	}

	//Const
	const float DISTANCE_APOINT = 15;

	//Events
	public System.Action MoveStartEvent;
	public Action<Waypoint, Vector3> MoveEndEvent;
	
	//private
	PlayerTouchCollector 	_touchCollector;

	// PlayerPosition
	Vector2 				_touchOffset;
	float 					_cameraOffset;
	Waypoint 				_parentWaypoint;
	Waypoint 				_lastPassedWP;

	int 					_segmentIndex;
	bool 					_initDirReady;

	PointProjState         prevProjState;
	TrajectorySegment[]    _trajectory;

	MoveState				_moveState;
	bool                    _faceToForward;

	bool starPassed;

	Transform _trans;
	
	float     	              _achWalkDistance;
	bool                          _locatedOnSingleWP;
	List<TrajectorySegment[]> _variosTrajectors;
	
	Vector3 _prevPlayerPos = Vector3.zero;

	void OnMoveStart ()
	{
		if (null != MoveStartEvent) {
			MoveStartEvent ();
		}
	}

	public Waypoint ParentWaypoint
	{ 
		get { return _parentWaypoint; }  
	}

	public MoveState moveState 
	{ 
		get 
		{ 
			return _moveState; 
		} 
		set 
		{ 
			_moveState = value; 
		} 
	}

	/// <summary>
	/// True when the parent waypoint is multi or not Alone; OnTouchBegan refuses to start a move
	/// otherwise.
	/// </summary>
	public bool CanMove
	{
		get 
		{
			bool result = false;
            if (_parentWaypoint.isMulti)
            {
                result = true;
            }
            else if (!_parentWaypoint.Alone) 
            {
                result = true;
            }
            return result;
		}
	}

	public void Setup (Transform trans, PlayerTouchCollector tc)
	{
		_trans = trans;

		_touchCollector = tc;
	}
	
	/// <summary>
	/// Reparenting under the waypoint's parent makes the player follow whatever object carries that
	/// waypoint.
	/// </summary>
	void SetParentWp (Waypoint wp)
	{
		_parentWaypoint = wp;
        _trans.parent = _parentWaypoint.transform.parent.transform;
	}

	/// <summary>
	/// Spot and sticky waypoints are skipped when they are already the last passed one, so resting
	/// on them does not call Passed again; every other waypoint is passed each time.
	/// </summary>
	public void PassByWaypoint (Waypoint wp)
	{
		if(wp.OnSpot || wp.OnStickyPoint)
		{
			if (_lastPassedWP != wp) 
			{
				PassWP (wp);
			}
		}
		else
		{
			PassWP (wp);
		}
	}

	/// <summary>
	/// Passing a multi waypoint rebuilds the trajectory, which resets _segmentIndex and picks the
	/// onward road from the current drag direction.
	/// </summary>
	private void PassWP (Waypoint wp)
	{
		SetParentWp (wp);
		wp.Passed ();

		_lastPassedWP = wp;
		if (wp.isMulti) 
		{
			TrajectoryCreate (wp);
		}
	}

	public bool FaceToForwaed ()
	{
		return _faceToForward;
	}

	/// <summary>
	/// The direction is flattened onto the horizontal plane; forward false turns the player 180
	/// degrees.
	/// </summary>
	public void LookTo (Vector3 dir, bool forward = true)
	{
		dir = new Vector3 (dir.x, 0, dir.z).normalized * (forward ? 1 : -1);
		Quaternion q = Quaternion.LookRotation (dir);
		_trans.rotation = q;
	}

	public void Align (Vector3 lookDir, Vector3 upDir)
	{
		Quaternion q = Quaternion.LookRotation (lookDir, upDir);
		_trans.rotation = q;
	}
	
	// Moving player 
	public MovePerFrame UpdatePlayerPosition ()
	{
		// Filled in below with length, dir, forward, obstacle and notBlock; stays default on the
		// early returns.
		MovePerFrame result = new MovePerFrame ();
		
		// Taken before any early return so that length and dir always measure this call's
		// displacement.
		_prevPlayerPos = _trans.position;

		if (_moveState == MoveState.NONE) 
		{
			return result;
		}
		
		// First frame of a drag: the trajectory is built from the parent waypoint, and facing is
		// left undecided until the player actually moves.
		if (_moveState == MoveState.INITIAL) 
		{
			OnMoveStart ();
			
			TrajectoryCreate (_parentWaypoint);
			
			_initDirReady = false;
			_moveState = MoveState.MANUAL;
		}
		
		if (_trajectory == null) 
		{
			Debug.LogError ("UpdatePlayerPosition trying to use uninicialized _trajectory");
			return result;
		}
		
		if (_trajectory.Length == 0) 
		{
			return result;
		}
			
		Vector3         pointProj = Vector3.zero;
		PointProjState  projState = PointProjState.DEFAULT;

		float           segLength2 = 0;
		// Movement budget of 900 units per second; at 60 fps deltaTime is about 0.0167, giving 15
		// units this frame, which the loop spends across queued points.
		float           moveDist = 900.0f * Time.deltaTime;

		Vector3         dir = Vector3.zero;

		// Points are peeked, not popped; one is removed only when reached or discarded, so a point
		// farther than the budget stays queued for the next frame.
		while(_touchCollector.Count > 0 && moveDist > 0)
		{
			TouchItem  touch = _touchCollector.GetNextItem();

			Vector3  plPos = touch.pos;
			// The code moves toward the segment's end for AHEAD and toward its start for BEHIND;
			// MIDDLE moves straight to the projected point.
			MathExt.ProjectToLineInfo (_trajectory[_segmentIndex].start.position, _trajectory[_segmentIndex].end.position, plPos, out pointProj, out projState);
			float toMoveLength = 0;

			switch (projState) {
			// Example: with 15 units of budget and the projection 10 away, the player moves 10,
			// the point is removed and 5 units remain for the next point.
			case PointProjState.MIDDLE:

				dir = (pointProj - _trans.position).normalized;
				segLength2 = (pointProj - _trans.position).magnitude;

				if(moveDist >= segLength2) 
				{
					toMoveLength = segLength2;
					_touchCollector.RemoveFirst ();
				} 
				else 
				{
					toMoveLength = moveDist;
				}
				moveDist -= toMoveLength;
				_trans.position += dir * toMoveLength;
				break;

			case PointProjState.AHEAD:

				dir = (_trajectory[_segmentIndex].end.position - _trans.position).normalized;
				segLength2 = (_trajectory[_segmentIndex].end.position - _trans.position).magnitude;

				// A point whose side flipped from BEHIND to AHEAD since the previous point is
				// discarded without moving the player; prevProjState persists across frames.
				if(prevProjState == PointProjState.BEHIND)
				{
					_touchCollector.RemoveFirst();
				}
				else
				{
					// When the end is reachable and more segments follow, the index advances
					// without removing the point, so the same point is projected again onto the
					// next segment.
					if(moveDist >= segLength2) 
					{
						Waypoint        nextWp;
						if (_segmentIndex < _trajectory.Length - 1) {
							moveDist -= segLength2;
							toMoveLength = segLength2;
							
							_segmentIndex++;

							nextWp = _trajectory [_segmentIndex].start.waypoint;
						} else {
							moveDist -= segLength2;
							toMoveLength = segLength2;
							nextWp = _trajectory [_segmentIndex].end.waypoint;

							_touchCollector.RemoveFirst();

							result.obstacle = true;
							if (nextWp.isTeleport || nextWp.isMulti || nextWp.OnSpot || nextWp.OnStickyPoint) {
								result.notBlock = true;
							}
						}
						// May rebuild the trajectory and reset _segmentIndex; a star zeroes the
						// budget and sets COMPLETION, which is handled at the end of this same
						// call.
						PassByWaypoint (nextWp);
						if (nextWp.isStar) {
							moveDist = 0;
							_moveState = MoveState.COMPLETION;
						}
					} 
					else
					{
						toMoveLength = moveDist;
						moveDist = 0;
					}
					// Uses dir computed before any segment change, so the player lands exactly on
					// the reached waypoint.
					_trans.position += dir * toMoveLength;
				}
			break;

			// Mirror of AHEAD toward the segment's start: the index steps down, and at index 0 the
			// player stops on the first waypoint as an obstacle.
			case PointProjState.BEHIND:

				dir = (_trajectory[_segmentIndex].start.position - _trans.position).normalized;
				segLength2 = (_trajectory[_segmentIndex].start.position - _trans.position).magnitude;

				if(prevProjState == PointProjState.AHEAD)
				{
					_touchCollector.RemoveFirst();
				}
				else
				{
					if(moveDist >= segLength2) 
					{
						Waypoint        nextWp;
						if (_segmentIndex > 0) 
						{
							moveDist -= segLength2;
							toMoveLength = segLength2;
							
							_segmentIndex--;

							nextWp = _trajectory [_segmentIndex].end.waypoint;
						} 
						else 
						{
							moveDist -= segLength2;
							toMoveLength = segLength2;
							nextWp = _trajectory [_segmentIndex].start.waypoint;

							_touchCollector.RemoveFirst();

							result.obstacle = true;
							if (nextWp.isTeleport || nextWp.isMulti || nextWp.OnSpot || nextWp.OnStickyPoint) {
								result.notBlock = true;
							}
						}
						PassByWaypoint (nextWp);
						if (nextWp.isStar) {
						moveDist = 0;
						_moveState = MoveState.COMPLETION;
					}
				}
				else
				{
					toMoveLength = moveDist;
					moveDist = 0;
				}
					_trans.position += dir * toMoveLength;
				}
				break;
			default:
				break;
			}
			prevProjState = projState;
		}
		// Straight-line displacement over the whole frame, not the path length along the segments
		// crossed.
		result.length = (_prevPlayerPos - _trans.position).magnitude;
		result.dir 	= (_trans.position - _prevPlayerPos).normalized;

		// Once the running total passes 2000 the whole total is reported, then reset; for example
		// 1995 plus 10 reports 2005.
		if (result.length > 0) {
			_achWalkDistance += result.length;
			if (_achWalkDistance > 2000f) {
				Assets.Scripts.Common.Etc.Singleton<Assets.Scripts.Common.Achievements>.instance.UpdateDistanceAchievment ((int)_achWalkDistance);
				_achWalkDistance = 0;
			}
		}

		// Facing is fixed once per move from the first nonzero displacement: it is forward when
		// that displacement does not oppose the current segment's direction.
		if (!_initDirReady && result.length > 0) {
			_faceToForward = Vector3.Dot (result.dir, _trajectory[_segmentIndex].direction) >= 0 ? true : false;
			_initDirReady = true;
		}

		// forward is true when the movement's alignment with the segment, judged by
		// MathExt.InSameDirections, matches the fixed facing.
		if (_initDirReady) {
			bool isForward = MathExt.InSameDirections (result.dir, _trajectory [_segmentIndex].direction);
			result.forward = isForward == _faceToForward ? true : false;
		}

		// rotate player 
		if (result.length > 0) {
			Vector3 curDir = _trajectory [_segmentIndex].direction;
			Vector3 prevDir = curDir;
			float lerpValue = (_trajectory [_segmentIndex].start.position - _trans.position).magnitude / _trajectory [_segmentIndex].lenght;
	
			if (_segmentIndex > 0 && _trajectory.Length > 1) {
				prevDir = _trajectory [_segmentIndex - 1].direction;
			}
				
			LookTo (Vector3.Lerp (prevDir, curDir, lerpValue), _faceToForward);
		}

		//Obstacle state
		if (result.obstacle) {
			result.length = 0;		
			// Facing is reversed only when _segmentIndex is 0.
			LookTo (_trajectory [_segmentIndex].direction, _segmentIndex > 0 ? true : false);
		}

		//Change moveState
		if (_moveState == MoveState.MANUAL && _touchCollector.isActive == false) {
			_moveState = MoveState.AUTO;
		}

		if (_moveState == MoveState.AUTO && _touchCollector.Count == 0) {
			_moveState = MoveState.TRIMMER;
			
		}

		// On a transition segment, a point at the end (or start, when facing backward) is queued.
		// POSTTRIMMER then waits for it to be consumed, since Count is now nonzero.
		if (_moveState == MoveState.TRIMMER && _touchCollector.Count == 0) {
			if (_trajectory [_segmentIndex].transition) {
				TrajectoryPoint add = _faceToForward ? _trajectory [_segmentIndex].end : _trajectory [_segmentIndex].start;
				_touchCollector.Add (add.position);			
				_moveState = MoveState.POSTTRIMMER;
			} else {
				 _moveState = MoveState.MAGNET;			
			}
		}

		if (_moveState == MoveState.POSTTRIMMER && _touchCollector.Count == 0) {
			_moveState = MoveState.MAGNET;
		}

		// Queues the nearest magnetic waypoint found nearby and waits in POSTMAGNET until it is
		// reached; otherwise the move completes.
		if (_moveState == MoveState.MAGNET && _touchCollector.Count == 0) 
		{
			TrajectoryPoint tPoint = new TrajectoryPoint ();
			if (CheckNearMagneticWaypoint (out tPoint)) {
				_touchCollector.Add (tPoint.position);
				_moveState = MoveState.POSTMAGNET;
			} else {
				_moveState = MoveState.COMPLETION;
			}
		}

		if (_moveState == MoveState.POSTMAGNET && _touchCollector.Count == 0) 
		{
			_moveState = MoveState.COMPLETION;
		}

		//End move
		if (_moveState == MoveState.COMPLETION) 
		{
			// Clears the collector's queue and active flag; returning to NONE lets OnTouchBegan
			// start a new move.
			_touchCollector.EndTouch();
			if (null != MoveEndEvent) {
				MoveEndEvent (_parentWaypoint, _trans.position);
			}

			_moveState = MoveState.NONE;
		}

		return result;
	}

	public void RebuildTrajectory ()
	{
		TrajectoryCreate(_parentWaypoint);
	}

	/// <summary>
	/// Order matters: FindPlayerStartPosition reads the new _trajectory and, as its fallback, the
	/// _segmentIndex that CreateTrajectory sets.
	/// </summary>
	void TrajectoryCreate(Waypoint wp)
	{
		_trajectory = CreateTrajectory (wp);
		_segmentIndex = FindPlayerStartPosition ();
	}

	/// <summary>
	/// Only the waypoints and transition flag of nextSeg are filled; positions stay default, and on
	/// false nextSeg is entirely default.
	/// </summary>
	bool GetNextTrajectorySegment (out TrajectorySegment nextSeg, TrajectorySegment prevSeg, PointProjState projState, Vector3 touchesDir)
	{ 
		bool        result = false;

		Waypoint   prevWp1 = prevSeg.start.waypoint;
		Waypoint   prevWp2 = prevSeg.end.waypoint;

		Waypoint   nextWp = null;

		nextSeg = new TrajectorySegment ();

		switch (projState) {
		case PointProjState.AHEAD:
			nextWp = prevWp2.GetNext (prevWp1);
			
			if (nextWp != null) {
				result = true;
				nextSeg.start.waypoint = prevWp2;
				nextSeg.end.waypoint = nextWp;
			}
			break;

		case PointProjState.BEHIND:
			nextWp = prevWp1.GetNext (prevWp2);
			if (nextWp != null) {
				result = true;
				nextSeg.start.waypoint = nextWp;
				nextSeg.end.waypoint = prevWp1;
			}
			break;
		default:
			break;
		}

		if (result) {
			nextSeg.transition = nextSeg.start.waypoint.isEdged && nextSeg.end.waypoint.isEdged ? true : false;
		}

		return result;
	}

	/// <summary>
	/// Walks the chain from the given waypoint in both directions, each step asking the current
	/// waypoint for GetNext of the one visited before it. A walk stops at null, blocked, disabled
	/// or closed-door waypoints, or after 500 steps. The first walk starts away from nextWp; the
	/// second starts at FindValidRoad for multi waypoints, otherwise at GetNext(prevWp).
	/// </summary>
	TrajectorySegment[] CreateTrajectory (Waypoint currentWaypoin)
	{
		List<Waypoint> first = new List<Waypoint> ();
		List<Waypoint> second = new List<Waypoint> ();

		Waypoint curWP      = currentWaypoin;
        Waypoint nextWP     = currentWaypoin.nextWp;

		Waypoint prevWP     = currentWaypoin;

		int     iter = 0;

		while (curWP != null && 
		       !curWP.isBlocked && 
		       !curWP.isDisabled && 
		       !curWP.isDoorClosed &&
		       iter < 500) {

			first.Add (curWP);
			prevWP = curWP.GetNext (nextWP); 
			nextWP = curWP;
			curWP = prevWP;
			iter++;
		}

		iter = 0;
		// After the reverse below, the start waypoint sits at index first.Count - 1, which is
		// therefore the index of the segment leaving it; with 3 items that is segment 2.
		_segmentIndex = first.Count - 1;

		if (currentWaypoin.isMulti) 
		{
			curWP = FindValidRoad(currentWaypoin);
		}
		else
		{
			curWP = currentWaypoin.GetNext(currentWaypoin.prevWp);
		}

		nextWP  = currentWaypoin;
	
		while (curWP != null && 
		       !curWP.isBlocked && 
		       !curWP.isDisabled && 
		       !curWP.isDoorClosed &&
		       iter < 500) 
		{

			second.Add (curWP);
			prevWP  = curWP.GetNext (nextWP);
			nextWP  = curWP;
			curWP   = prevWP;
			iter++;
		}

		first.Reverse (); 

		first.AddRange(second);

		// A lone waypoint is doubled so that one zero-length segment exists; with no waypoints at
		// all the result is empty.
		if(first.Count == 1)
		{
			first.Add(first[0]); 
		}
			
		TrajectorySegment[] result = new TrajectorySegment [0];
		if (first.Count > 1) {
			result = new TrajectorySegment [first.Count - 1];

			for (int i = 0; i < first.Count - 1; i++) 
			{
				TrajectoryPoint   start = new TrajectoryPoint (first [i]);
				TrajectoryPoint   end = new TrajectoryPoint (first [i + 1]);

				bool              trans = start.waypoint.isEdged && end.waypoint.isEdged ? true : false;

				result [i] = new TrajectorySegment (start, end, trans);
			}
		}
		return result;
	}

	/// <summary>
	/// Picks the side whose direction from wp best matches the drag direction. For a drag along
	/// (1,0,0), sides toward (1,0,1) and (-1,0,0) score 0.707 and -1, so the first wins. Returns
	/// null when there are no sides, and a side scoring exactly -1 is never chosen.
	/// </summary>
	Waypoint FindValidRoad(Waypoint wp)
	{
		List<Waypoint> sides = wp.GetSides ();
		float val = -1;
		int index = -1;

		for (int i = 0; i < sides.Count; i++) {
			Vector3 sideDir = (sides [i].transform.position - wp.transform.position).normalized;
			float sideDot = Vector3.Dot (sideDir, _touchCollector.direction);
			if (sideDot > val) {
				index = i;
				val   = sideDot;
			}
		}
		return index >= 0 ? sides[index] : null;
	}

	/// <summary>
	/// Multi waypoints start at segment 0. Otherwise, among segments touching the parent waypoint,
	/// the last one whose span contains the player's projection is chosen; if none does, the index
	/// from CreateTrajectory is kept. The result is then clamped into 0..Length-1.
	/// </summary>
	int FindPlayerStartPosition ()
	{
		int result = _segmentIndex;
		if (_parentWaypoint.isMulti) 
		{
			return 0;
		}
		
		Vector3 pointProj;
		PointProjState   pState;
		
		int[] segments = GetSegmentIndexByWaypoin (_parentWaypoint);
		for (int i = 0; i < segments.Length; i++) {
			MathExt.ProjectToLineInfo (_trajectory [segments [i]].start.position, _trajectory [segments [i]].end.position, _trans.position, out pointProj, out pState);
			if (pState == PointProjState.MIDDLE) 
			{
				result = segments [i];
			}
		}

		while(result < 0)
		{
			result++;
		}
		while(result >= _trajectory.Length)
		{
			result--;
		}
		return result;
	}

	/// <summary>
	/// A segment is listed twice when both of its ends are wp, as with a doubled lone waypoint.
	/// </summary>
	int[] GetSegmentIndexByWaypoin (Waypoint wp)
	{
		List<int>       result = new List<int> ();
		for (int i = 0; i < _trajectory.Length; i++) {
			if (_trajectory [i].start.waypoint == wp) {
				result.Add (i);
			}
			if (_trajectory [i].end.waypoint == wp) {
				result.Add (i);
			}
		}
		return result.ToArray ();
	}

	/// <summary>
	/// Searches forward over segment ends, then backward over segment starts, summing distances
	/// along the chain from the player. A search stops at the first magnetic point or once the sum
	/// reaches 30. Because the check precedes the addition, the point that crosses 30 is still
	/// examined: with gaps of 12 and 25, both are checked. The forward search excludes the parent
	/// waypoint; the backward one does not.
	/// </summary>
	bool CheckNearMagneticWaypoint(out TrajectoryPoint tPoint)
	{
		//constants;
		const float DIST_TO_NEAR_WP = 30f;

		bool result = false;
		Vector3 curPos = _trans.position;
		float distFromCurPosItarative = 0f;
		tPoint = new TrajectoryPoint ();

		for (int i = _segmentIndex; i < _trajectory.Length && !result && distFromCurPosItarative < DIST_TO_NEAR_WP; i++) {

			TrajectoryPoint endTPoint = _trajectory [i].end;
			float curDist = (endTPoint.position - curPos).magnitude;

			if (endTPoint.magnetic && endTPoint.waypoint != _parentWaypoint) 
			{	
				result = true;
				tPoint = endTPoint;
			}

			distFromCurPosItarative += curDist;
			curPos	 = _trajectory [i].end.position;
			curPos    = endTPoint.position;
		}

		curPos = _trans.position;
		distFromCurPosItarative = 0f;

		for (int i = _segmentIndex; i >= 0 && !result && distFromCurPosItarative < DIST_TO_NEAR_WP; i--) {

			TrajectoryPoint startTPoint = _trajectory [i].start;
			float curDist = (startTPoint.position - curPos).magnitude;

			if (startTPoint.magnetic) {	
				result = true;
				tPoint = startTPoint;
			}
			
			distFromCurPosItarative += curDist;
			curPos	 = _trajectory [i].start.position;
			
			
			curPos    = startTPoint.position;
		}

		return result;
	}

	/// <summary>
	/// True when plDir points strictly along the current segment's start-to-end direction.
	/// </summary>
	bool IsForwardMoving (Vector3 plDir)
	{
		Vector3 d1 = (_trajectory [_segmentIndex].end.position - _trajectory [_segmentIndex].start.position).normalized;
		return Vector3.Dot (plDir, d1) > 0 ? true : false;
	}
}
