/*
 * Ties the player's child controllers together and turns their callbacks into a single outward
 * move event. Awake finds the touch collector, animator, flatten, hubble and move controllers
 * among the children, sets them up, subscribes to their events and places the player on the
 * level's start waypoint. While enabled, each frame's movement from the move controller is handed
 * straight to the animator. Show and Hide switch rendering, touch, shadow and event subscriptions
 * together. Two coroutines share a frame counter to fade the base material's _ColorScale in either
 * direction.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level.Objects;

using System.Collections.Generic;
using System;
using Assets.Scripts.Level;
using Event = Assets.Scripts.Level.Objects.Event;

public class Player : Singleton<Player> {

	/// <summary>
	/// Raised with Event.PlayerStartMove and an empty dictionary, or with Event.PlayerEndMove and
	/// the keys "waypoint" and "pos", so listeners must read values by those keys.
	/// </summary>
	public System.Action<Event, Dictionary<string, object>> PlayerMoveEvent;

	public Waypoint ParentWaypoint {
		get {
			return _moveController.ParentWaypoint;
		}
	}

    public Material BaseMaterial;
    public Material InkMaterial;

    public Renderer RenderObject;

    private PlayerAnimator _playerAnimator;

	private FlattenController _flattenController;
	private HubbleController _hubbleController;
	private PlayerMoveController _moveController;
	private PlayerTouchCollector _touchCollector;

    private CapsuleCollider _touchCollider;
    private PlayerShadow _shadow;    

    private MovePerFrame _movePerFrame;
    private Spline _currentSpline;

	private bool _subscribed;

	private bool _enabled = true;

    /// <summary>
    /// Direction flag shared by Paint and Grayscale: each loop runs only while the flag holds its
    /// own value, so starting one stops the other at its next step.
    /// </summary>
    private bool _color;
    /// <summary>
    /// Position in the fade shared by both coroutines, so a reversed fade can carry on from the
    /// step where the other one stopped.
    /// </summary>
    private int _curFrame;
    private int _frameCount;

    public bool isHidden
    {
        get { return !_enabled; }
    }

	/// <summary>
	/// The move controller is set up before JumpToWaypoint runs, because the jump calls its
	/// PassByWaypoint and Align.
	/// </summary>
	void Awake () {

		_touchCollector = GetComponentInChildren<PlayerTouchCollector>() as PlayerTouchCollector;
		_playerAnimator = GetComponentInChildren<PlayerAnimator>() as PlayerAnimator;
		_flattenController = GetComponentInChildren<FlattenController>() as FlattenController;
		_hubbleController = GetComponentInChildren<HubbleController>() as HubbleController;
		_moveController = GetComponentInChildren<PlayerMoveController>() as PlayerMoveController;
        _touchCollider = GetComponentInChildren<CapsuleCollider>() as CapsuleCollider;
        _shadow = GetComponentInChildren<PlayerShadow>() as PlayerShadow;

       
		_playerAnimator.Setup ();
		// The touch collector receives the move controller and animator here, and the move
		// controller receives the collector next, so both must exist as children.
		_touchCollector.Setup(transform, _moveController, _playerAnimator);
		_flattenController.Setup (_playerAnimator.animator, transform);
		_hubbleController.Setup ();
		_moveController.Setup (transform, _touchCollector);

		Suscribe ();
        
		// place player at the location of start waypoinmt if it is present
		if (GameManager.instance.CurrentLevel != null) {
			var wp = GameManager.instance.CurrentLevel.StartWaypoint;
			JumpToWaypoint(wp);
		}

        _curFrame = 0;
        _frameCount = 31;
        // 1 matches the value Paint writes at frame 0, the start of its fade.
        BaseMaterial.SetFloat("_ColorScale", 1f);
	}

	/// <summary>
	/// Update stops first, then handlers are removed so the controllers and GameManager no longer
	/// call into this object, and any hubble interaction and touch are ended.
	/// </summary>
	void OnDestroy() {
		_enabled = false;
		Unsuscribe();
		StopHubleInteraction();
		StopMovement();
	}
	
	/// <summary>
	/// The _subscribed guard keeps repeated calls from Awake and Show(true) from adding each
	/// handler twice; the ending of a flatten enables the hubble and the start of an unflatten
	/// disables it.
	/// </summary>
	void Suscribe() {
		if (!_subscribed) {
			_subscribed = true;
			_flattenController.EndFlattenEvent += _hubbleController.Enable;
			_flattenController.StartUnflattenEvent += _hubbleController.Disable;

			_moveController.MoveStartEvent += MoveControllerMoveStartHandler;
			_moveController.MoveEndEvent += MoveControllerMoveEndEventHandler;

            GameManager.LevelCompleteEvent += HandleLevelComplete;
		}
	}

    /// <summary>
    /// Only GameState.Completed hides and destroys the player; Show(false) has already
    /// unsubscribed, so the later Unsuscribe in OnDestroy does nothing.
    /// </summary>
    void HandleLevelComplete(GameState gameState)
    {
        if (gameState == GameState.Completed)
        {
            _enabled = false;
            Show(false);
            Destroy(gameObject);
        }
    }

	void Unsuscribe() {
		if (_subscribed) {
			_subscribed = false;
			_flattenController.EndFlattenEvent -= _hubbleController.Enable;
			_flattenController.StartUnflattenEvent -= _hubbleController.Disable;
			
			_moveController.MoveStartEvent -= MoveControllerMoveStartHandler;
			_moveController.MoveEndEvent -= MoveControllerMoveEndEventHandler;
            
            GameManager.LevelCompleteEvent -= HandleLevelComplete;
		}
	}

    void MoveControllerMoveStartHandler()
    {
        if (PlayerMoveEvent != null) {
            PlayerMoveEvent(Event.PlayerStartMove, new Dictionary<string, object>());
        }
    }

    void MoveControllerMoveEndEventHandler(Waypoint waypoint, Vector3 playerPos) {
		if (PlayerMoveEvent != null) {
			PlayerMoveEvent(Event.PlayerEndMove, new Dictionary<string, object>() {
								{"waypoint", waypoint},
								{"pos", playerPos}
							});
		}
	}

    void MoveControllerMovedDistanceEventHandler(float distance)
    {
        if (PlayerMoveEvent != null)
        {
            PlayerMoveEvent(Event.PlayerDelta, new Dictionary<string, object>() 
            { 
                { "delta", distance }
            });
        }
    }

    public void StartHubleInteraction() {
		_hubbleController.StartInteraction ();
	}

	public void StopHubleInteraction() {
		_hubbleController.StopInteraction ();
	}

	/// <summary>
	/// Movement is computed and then animated in the same frame, so a hidden player neither moves
	/// nor animates.
	/// </summary>
	void Update () {
		if (_enabled) {
            _movePerFrame = _moveController.UpdatePlayerPosition();
            _playerAnimator.UpdateAnimation(_movePerFrame);
		}
	}

	public void SendMoveEvent(InteractiveItem item, bool isStart) {
		if (isStart) {
			_flattenController.StartItemMove (item);
		} else {
			_flattenController.EndItemMove(item);
		}
	}  

	public void StopMovement() {
        _touchCollector.EndTouch();
	}

	public void UpdateMovementTrajectory() {
		if (_enabled) {
			_moveController.RebuildTrajectory();
		}
	}

	/// <summary>
	/// Flips AnimMode by subtracting it from 1, so 0 becomes 1, 1 becomes 0 and 0.3 would become
	/// 0.7.
	/// </summary>
	public void TurnHeads() {
		float animMode = _playerAnimator.animator.GetFloat ("AnimMode");
		animMode = 1f - animMode;
		_playerAnimator.animator.SetFloat ("AnimMode", animMode);
	}

	public void RestartAutoPlayFlatten(InteractiveItem item) {
		_flattenController.RestartAutoPlayFlatten (item);
	}

	public void FlattenRestore() {
		_flattenController.FlattenRestore (true);
	}


	public void Hide() {
		Show (false);
	}

    public void Show()
    {
        Show(true);
    }

	/// <summary>
	/// A missing renderer, collider or shadow is logged rather than thrown, so the remaining parts
	/// are still switched.
	/// </summary>
	public void Show(bool state) {
		_enabled = state;
		if (state) {
			Suscribe();
		} else {
			Unsuscribe ();
		}

        if (RenderObject != null && RenderObject is Renderer)
        {
            RenderObject.enabled = state;
        }
        else
        {
            Debug.LogWarning("Can't find player renderrer!");
        }

        if (_touchCollider != null)
        {
            _touchCollider.enabled = state;
        }
        else
        {
            Debug.LogWarning("Can't find player touch collider!");
        }

        if (_shadow != null)
        {
            _shadow.EnableShadow(state);
        }
        else
        {
            Debug.Log("Shadow is null!!");
        }

        _hubbleController.Enable(_flattenController.Flatten);
	}

	/// <summary>
	/// The player's right axis is the direction toward the next waypoint, or toward the previous
	/// one at the end of a path; if neither exists it keeps the waypoint's own right. A null
	/// waypoint is only logged.
	/// </summary>
	public void JumpToWaypoint(Waypoint waypoint) {
		if (waypoint != null) {
			var lastForward = waypoint.transform.forward;
			var lastRight = waypoint.transform.right;
			transform.position = waypoint.transform.position;
			
			Waypoint nextWrapoint = waypoint.GetNext ();
			if (nextWrapoint == null) {
				nextWrapoint = waypoint.GetPrev ();
			}
			
			if (nextWrapoint != null) {
				lastRight = (nextWrapoint.transform.position - waypoint.transform.position).normalized;
			}
			
			_moveController.PassByWaypoint (waypoint);
			_moveController.Align (lastRight, lastForward);
			
			_hubbleController.OrientHubble ();
		} else {
			Debug.LogError("JumpInWaypoint: target waypoint is null!");
		}
	}
	
	/// <summary>
	/// Of the parent waypoint and its two neighbours, picks the one strictly closest, with a
	/// missing neighbour counted as infinitely far. Distances 2, 5 and none give the parent; a tie
	/// such as 3, 3 and none matches no branch and returns null, as does a null parent.
	/// </summary>
	public Waypoint NearWaypoint() {
		var newWaypoint = default(Waypoint);
		var wp = _moveController.ParentWaypoint;
		if (wp != null) {
			float posX = Vector3.Distance(transform.position, wp.transform.position);
			float nextWpX = wp.nextWp == null ? float.PositiveInfinity : Vector3.Distance(transform.position, wp.nextWp.transform.position);
			float prevWpX = wp.prevWp == null ? float.PositiveInfinity : Vector3.Distance(transform.position, wp.prevWp.transform.position);
			
			if (posX < nextWpX && posX < prevWpX) {
				newWaypoint = wp;
			} else if (nextWpX < posX && nextWpX < prevWpX) {
				newWaypoint = wp.nextWp;
			} else if (prevWpX < posX && prevWpX < nextWpX) {
				newWaypoint = wp.prevWp;
			}			
		} else {
			Debug.LogWarning("error: player wp is null");
		}
		return newWaypoint;
	}

	/// <summary>
	/// Needs a non-null parent waypoint whose transform has a parent carrying the Spline.
	/// </summary>
	public Spline CurrentSpline() {
		return _moveController.ParentWaypoint.transform.parent.GetComponent<Spline>() as Spline;
	}

    public void ChangeMaterial(LevelMode levelMode)
    {
        switch(levelMode)
        {
            case LevelMode.Night:
                RenderObject.sharedMaterial = InkMaterial;
                break;
            case LevelMode.Day:
                RenderObject.sharedMaterial = BaseMaterial;
                break;
            default:
                Debug.LogWarning("type of material is not known");
                break;
        }
    }

    /// <summary>
    /// Runs only while BaseMaterial is assigned, because both coroutines write to BaseMaterial's
    /// _ColorScale.
    /// </summary>
    public void Decorate()
    {
        if (RenderObject.sharedMaterial == BaseMaterial)
        {
            StartCoroutine(Grayscale());
        }
    }

    public void Discolor()
    {
        if(RenderObject.sharedMaterial == BaseMaterial)
        {
            StartCoroutine(Paint());
        }
    }

    /// <summary>
    /// Restarts at frame 0 and writes 1 - frame/31 about 31 times a second: frame 0 gives 1, frame
    /// 30 gives about 0.03, and the loop ends with _curFrame at 31.
    /// </summary>
    IEnumerator Paint()
    {
        _color = true;
        _curFrame = 0;
        while (_curFrame < _frameCount && _color)
        {            
            BaseMaterial.SetFloat("_ColorScale", (1 - (float)_curFrame / 31f));
            _curFrame++;
            yield return new WaitForSeconds(1f / 31f);
        }
    }

    /// <summary>
    /// At frame 0, as after Awake, or past 30, as after a finished Paint, it begins at frame 30.
    /// Otherwise it continues from a Paint stopped partway, and it counts down to frame 1, writing
    /// about 0.03 up to about 0.97.
    /// </summary>
    IEnumerator Grayscale()
    {
        _color = false;
        if (_curFrame == 0 || _curFrame > 30)
            _curFrame = _frameCount - 1;
        while (_curFrame > 0  && !_color)
        {
            BaseMaterial.SetFloat("_ColorScale", (1 - (float)_curFrame / 31f));
            _curFrame--;
            yield return new WaitForSeconds(1f / 31f);
        }
    }
}
