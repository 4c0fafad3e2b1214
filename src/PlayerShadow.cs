/*
 * Drives shadow projectors that follow the player's tracking transforms, hiding them when the
 * player's up side faces away from the camera. Awake destroys the object below HIGH hardware and
 * loads the projector prefab. Start spawns one projector per tracking transform and subscribes to
 * FlattenController events that turn shadows on when unflattening starts and off when flattening
 * ends. LateUpdate then moves the projectors onto their tracked transforms and aims them along the
 * player's down direction.
 */
using UnityEngine;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Platforms.Platforms;

public class PlayerShadow : Singleton<PlayerShadow> {
	private GameObject projectorPrefab;
	
	private Transform _playerTrans;

	//Projectors
	public Transform[] trackingTransforms;
	private Transform[] projectorsTransforms;
	private Projector[] projectors;
	private int  		projectorsCount;
	private bool		_transformUpdateEnabled;
	private bool        _hide;
	/// <summary>
	/// Captured once in Start, so later camera movement is not reflected.
	/// </summary>
	private Vector3     cameraPos = Vector3.zero;

	bool _enabled = true;
		
	private void Awake()
	{
		if(Platform.hardwareLevel != HardwareLevel.HIGH)
		{
			Destroy(gameObject);
		}

		projectorPrefab = (GameObject) Resources.Load("Objects/PlayerShadow");
		if(projectorPrefab == null){Debug.LogWarning("Error loading prefab");}
	}

	private void Start()
	{
		_playerTrans = Singleton<Player>.instance.transform;
		cameraPos =	   Camera.main.transform.position;
		
		projectorsCount = trackingTransforms.Length;

		projectorsTransforms = new Transform[projectorsCount];
		projectors = new Projector[projectorsCount];

		for(int i = 0; i < projectorsCount; i++) {

			GameObject go = 
				(GameObject)Instantiate (
				    projectorPrefab, 
				    Vector3.zero, 
				    Quaternion.Euler (90, 0, 0));
			
			Projector proj = go.GetComponent<Projector> ();
			
			projectorsTransforms[i] = go.transform;
			projectors[i] 			= proj;
		}

		Singleton<FlattenController>.instance.StartUnflattenEvent += OnStartUnflattenEvent;
		Singleton<FlattenController>.instance.EndFlattenEvent     += OnEndFlattenEvent;
	}

	private void OnStartUnflattenEvent()
	{
		EnableShadow (true);
	}

	private void OnEndFlattenEvent()
	{
		EnableShadow (false);
	}

	private void LateUpdate()
	{
		Vector3 dirToCamera = (cameraPos - _playerTrans.position ).normalized;
		float dot           = Vector3.Dot(dirToCamera, _playerTrans.up);
		
		// Once hidden, LateUpdate never re-enables the shadows; only EnableShadow(true), as from
		// the unflatten event, brings them back.
		_hide = dot < 0.0f ? true : false;
		
		if(_enabled && _hide)
		{
			EnableShadow(false);
		}

		if(_enabled)
		{
			for(int i = 0; i < projectorsCount; i++) {
				projectorsTransforms[i].position = trackingTransforms[i].position;
				Quaternion lookAt = Quaternion.LookRotation(-_playerTrans.up);
				projectorsTransforms[i].rotation = lookAt;
			}
		}
	}
	
	/// <summary>
	/// Toggles both the component and the game object of each projector.
	/// </summary>
	public void EnableShadow (bool state)
	{
		foreach(Projector proj in projectors) 
		{
			proj.enabled = state;
			proj.gameObject.SetActive(state);
		}
		_enabled = state;
	}
}
