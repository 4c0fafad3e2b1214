/*
 * Turns a single finger drag into a queue of world-space points that PlayerMoveController
 * consumes. A drag starts only when no touch is active, CanMove is true and the controller is in
 * NONE; it then sets INITIAL. The screen offset between finger and player is kept, so the player
 * does not jump to the finger. Each move converts the offset-adjusted finger position to the world
 * at the player's depth and queues it. EndTouch clears the queue and the active flag.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;

public struct TouchItem 
{
	public Vector3    pos;
	public Vector3    dir;
	public TouchItem(Vector3 p, Vector3 d)
	{
		pos = p;
		dir = d;
	}
}

public class PlayerTouchCollector : InputListener {

	Vector2 _touchOffset;
	Vector2 _deltaTouch;
	float   _cameraOffset;
	
	Transform _playerTransform;
	PlayerMoveController _moveController;
	PlayerAnimator       _playerAnimator;

	bool _isActive;

	Vector3 _direction;

	List<TouchItem> _touchBuffer = new List<TouchItem>();

	public void Setup (Transform trans, PlayerMoveController moveCtrl, PlayerAnimator anim)
	{
		_playerTransform = trans;
		_moveController  = moveCtrl;
		_playerAnimator  = anim;
	}

	/// <summary>
	/// Peeks without removing; List indexing throws on an empty buffer, so callers check Count
	/// first.
	/// </summary>
	public TouchItem GetNextItem()
	{
		return _touchBuffer[0];
	}

	public int Count
	{
		get { return _touchBuffer.Count; }
	}
	
	public bool isActive
	{
		get { return _isActive; }
	}

	/// <summary>
	/// Screen x maps to world x and screen y to world z.
	/// </summary>
	public Vector3 direction
	{
		get
		{
			return new Vector3 (_deltaTouch.x, 0.0f, _deltaTouch.y).normalized;
		}
	}

	public void CancelTouch()
	{
	}

	/// <summary>
	/// Each point's dir points from the previous queued point; the first uses the last drag
	/// direction.
	/// </summary>
	public void Add(Vector3 wPos)
	{			
		Vector3 dir = Vector3.zero;
		if(_touchBuffer.Count > 0)
		{
			 dir = (wPos - _touchBuffer[_touchBuffer.Count  - 1].pos).normalized; 
		}
		else
		{
		    dir = new Vector3 (_deltaTouch.x, 0.0f, _deltaTouch.y).normalized;
		}
		_touchBuffer.Add(new TouchItem(wPos, dir));

	}

	public bool Empty()
	{
		return _touchBuffer.Count == 0;
	}

	public void RemoveFirst()
	{
		if(_touchBuffer.Count > 0)
		{
			_touchBuffer.RemoveAt(0);
		}
		else
		{
			Debug.LogWarning("Trying to remove toucj from empty buffer!!!!");
		}
	}

	public void Clear()
	{
		_touchBuffer.Clear();
	}

	public override void OnTouchBegan (iPhoneTouch t, RaycastHit hit)
	{	
		if(_isActive)
		    return;
	
		if(!_moveController.CanMove)
		{
			EndTouch();
			return;
		}

		if(_moveController.moveState != MoveState.NONE) 
		{
			return;		
		}

		_moveController.moveState = MoveState.INITIAL;

		_isActive = true;
		_touchBuffer.Clear();
		
		Vector3 np = Camera.main.WorldToScreenPoint (_playerTransform.position);
		// Example: player at screen (400,300) and finger at (380,250) give offset (20,50), so a
		// finger later at (390,260) maps to (410,310).
		_touchOffset = new Vector2 (np.x - t.position.x, np.y - t.position.y);
		_cameraOffset = np.z;
	}

	public override void OnTouchMoved(iPhoneTouch t)
	{
		if (_isActive) 
		{
			_deltaTouch = t.deltaPosition.normalized;

			Vector3 proj = TouchToWorldProj(t.position);
			Add(proj);
		}
	}

	/// <summary>
	/// Leaves queued points in place; the controller's AUTO state drains them.
	/// </summary>
	public override void OnTouchEnded(iPhoneTouch t)
	{	
		_isActive = false;
	}

	public override void OnTouchTaped(iPhoneTouch t, RaycastHit hit)
	{
		_playerAnimator.Taunt();
        Singleton<Assets.Scripts.Common.Achievements>.instance.UpdateTapOnPlayer();
	}
	
	public void EndTouch()
	{
		Clear ();
		OnClearTouch ();
		_isActive = false;
	}

	/// <summary>
	/// Depth is the player's camera-space z from touch begin; MathExt.ProjectPoint then maps the
	/// point along the camera ray.
	/// </summary>
	Vector3 TouchToWorldProj(Vector2 touch)
	{
		Vector2 screenPos = touch + _touchOffset;
		Vector3 dPos = Camera.main.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, _cameraOffset));
		
		return MathExt.ProjectPoint (Camera.main.transform.position, dPos, 0);
	}
}
