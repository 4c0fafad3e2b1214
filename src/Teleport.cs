using System;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Objects;
using Object = UnityEngine.Object;
using Event = Assets.Scripts.Level.Objects.Event;
using System.Collections;

/// <summary>
/// Телепорт
///</summary>
public class Teleport : LevelObject
{
	//За какой сплайн телепортируемся.
	public Spline startSpline;
	/// <summary>
	/// Shared by every teleport on the level: a hint teleport sets it so the return trip does not
	/// fire, and OnStart and OnDestroy clear it.
	/// </summary>
	public Spline endSpline;
	static bool BlockTeleport = false;

	public event Action TeleportationCompleteEvent = () => { };
	public static event Action<LevelObject> HintTeleportCreateEvent = (a) => { };

	public List<Waypoint> PointsLeftSide;
	public List<Waypoint> PointsRightSide;
	private List<Waypoint> _wpList;
	private List<GameObject> _teleportMark;

	private float teleportTime = 1f; //Время телепортации.
	private bool _teleportActive;
	private bool _disabled = false; //Если вайпоинт пройден но спираль не включается, то отменяем телепортации успавшие в очередь

	private ParticleSystem _psInEffect;
	private Dictionary<string, object> _psTeleports;

	//Подсказки
	private bool _isHint;

	private float elpTime;
	/// <summary>
	/// Static, so the colour pool is shared across teleports and each non-hint teleport removes one
	/// colour. OnDestroy clears the flag so the pool is rebuilt for the next level.
	/// </summary>
	static bool _colorSet = false;
	static List<Color> _colors;

	public void IsHint()
	{
		_isHint = true;
	}

	protected override void OnStart()
	{
		_wpList = new List<Waypoint>();
		_teleportMark = new List<GameObject>();
		_teleportActive = true;
		CreateTeleportationEffect();

		if (!_colorSet)
			CreateListColor();

		PlaceTeleport();
		MarkTeleport(true);

		Suscribe();
		if (!_isHint)
		{
			// if we have, for example, 3 teleports on one level,
			// teleport effect will be disabled if all splines are closed
			SubscribeSplineEnable(true);
		}

		// Если чейто вдруг остался (точно не помню с чем связано)
		BlockTeleport = false;

		// Фикс бага когда после телепорта игрок полностью меняет свое направление
		// Например телепорт напротив стены могли пройти пробег куда кривая не может свернуть
		// Теперь при удачном телепорте кривая как бы считается пройденной, но без открытия впереди и т.п.... все свойсвта сохраняются
		if (Singleton<Player>.instance != null && Singleton<Player>.instance.ParentWaypoint.isTeleport)
			Singleton<Player>.instance.ParentWaypoint.Passed();
	}

	private void Update()
	{
		RotateTeleport();
	}

	/// <summary>
	/// Создаем список цветов для телепортации
	///</summary>
	private void CreateListColor()
	{
		// Four colours, so at most four non-hint teleports can draw a colour. A fifth would call
		// Random.Range(0, 0) and then index an empty list.
		_colors = new List<Color>();
		_colors.Add(new Color(1f, 0.101960786f, 0f));//красный
		_colors.Add(new Color(0.28235295f, 1f, 0f));//зеленый
		_colors.Add(new Color(0f, 0.95686275f, 1f));//синий
		_colors.Add(new Color(0.9019608f, 0f, 1f));//фиолетово.
		_colorSet = true;
	}

	/// <summary>
	/// Создаем эффект телепортации
	///</summary>
	private void CreateTeleportationEffect()
	{
		var nObj = Resources.Load("Prefabs/Teleport/TeleportEffect") as GameObject;
		var effect = Instantiate(nObj, Vector3.zero, Quaternion.Euler(-90, 0, 0)) as GameObject;
		_psInEffect = effect.GetComponent<ParticleSystem>();
		_psInEffect.transform.parent = this.gameObject.transform;
	}

	private void TeleportTo(Waypoint targetWP)
	{
		// звук перемещения сигнала по телепорту
		SoundManager.PlaySound("teleport", false);
		// The string overload only stops coroutines started by name. This coroutine is started
		// with an IEnumerator, so the call does not cancel a teleport already running.
		StopCoroutine("Teleportation");
		StartCoroutine(Teleportation(targetWP));
	}

	//Телепортация 
	private IEnumerator Teleportation(Waypoint targetWP)
	{
		// Отключаем управление у игрока
		Singleton<InputManager>.instance.SetEnable(false, false);
		Singleton<InputManager>.instance.BlockGUI(true);

		// если это телепорт с подсказки, то ставим блок на использование, чтобы не срабатывала телепортация в обратную сторону
		if (_isHint)
		{
			BlockTeleport = true;
		}

		Singleton<Player>.instance.StopMovement();
		Singleton<InputManager>.instance.SetEnable(false, false);
		Effect(Singleton<Player>.instance.transform.position);

		// The teleport is split into three equal thirds of teleportTime. With 1 second each third
		// is about 0.33 s: effect at the start, hide and move, effect at the target, then show.
		yield return new WaitForSeconds(teleportTime / 3);

		Singleton<Player>.instance.Show(false);

		Event state = Event.Teleport;
		Dictionary<string, object> disc = new Dictionary<string, object>();
		disc.Add("waypoint", targetWP);
		disc.Add("hint", _isHint);
		disc.Add("levelObject", this);
		// Moving the player is left to the Teleport listener, and it happens while the
		// player is hidden.
		OnChangeState(state, disc);

		yield return new WaitForSeconds(teleportTime / 3);

		// Буст телепорта, если при телепортации сеть сглаживается, то маркеры не появяться.
		if (!Singleton<FlattenController>.instance.Flatten)
			Effect(targetWP.transform.position);

		yield return new WaitForSeconds(teleportTime / 3);

		Singleton<Player>.instance.Show(true);

		// Re-armed only after the whole sequence, so passing the arrival waypoint during the
		// teleport does not bounce the player back.
		_teleportActive = true;

		TeleportationCompleteEvent();
	}

	private void Effect(Vector3 pos)
	{
		_psInEffect.transform.position = pos;
		_psInEffect.Play();
	}

	private void Suscribe()
	{
		TeleportationCompleteEvent += TeleportationCompleteHandler;
		// Only the first point of each side triggers a teleport and serves as the arrival target.
		// Both lists must hold at least one point.
		PointsLeftSide[0].Passed_Event += OnPassedLeftHandler;
		PointsRightSide[0].Passed_Event += OnPassedRightHandler;
		
		// _wpList is filled in PlaceTeleport, which runs before Suscribe in OnStart, so the block
		// handlers cover every point.
		foreach (var wp in _wpList)
		{
			wp.BlockEvent += OnBlockTeleport;
		}
	}
	private void Unsuscribe()
	{
		PointsLeftSide[0].Passed_Event -= OnPassedLeftHandler;
		PointsRightSide[0].Passed_Event -= OnPassedRightHandler;
		foreach (var wp in _wpList)
		{
			wp.BlockEvent -= OnBlockTeleport;
		}

		TeleportationCompleteEvent -= TeleportationCompleteHandler;
	}

	private void SubscribeSplineEnable(bool state)
	{
		if (state)
		{
			PointsLeftSide[0].ParentSpline.EnabledEvent += SplineEnabledHandler;
			PointsRightSide[0].ParentSpline.EnabledEvent += SplineEnabledHandler;
		}
		else
		{
			PointsLeftSide[0].ParentSpline.EnabledEvent -= SplineEnabledHandler;
			PointsRightSide[0].ParentSpline.EnabledEvent -= SplineEnabledHandler;	
		}
	}

	protected override void OnDestroy()
	{
		// Resets the shared colour pool when any teleport is destroyed.
		_colorSet = false;
		Unsuscribe();
		if (!_isHint)
		{
			SubscribeSplineEnable(false);
		}
		
		// Снимаем с точек отметку телепорта
		MarkTeleport(false);
		BlockTeleport = false;
	}

	private void OnPassedRightHandler(Waypoint waypoint)
	{
		if (_teleportActive && !BlockTeleport)
		{
			if (!_disabled)
			{
				_teleportActive = false;

				TeleportTo(PointsLeftSide[0]);
			}
		}
	}
	private void OnPassedLeftHandler(Waypoint waypoint)
	{
		if (_teleportActive && !BlockTeleport)
		{
			// Просто до конца не уверен, так что слегка проверяем
			if (!_disabled)
			{
				_teleportActive = false;

				TeleportTo(PointsRightSide[0]);
			}
		}
	}

	private void TeleportationCompleteHandler()
	{
		Singleton<InputManager>.instance.SetEnable(true, false);
		Singleton<InputManager>.instance.BlockGUI(false);

		// Hint teleports are never disabled here. Others switch off once both of their splines are
		// disabled.
		if (!_isHint && (!PointsLeftSide[0].ParentSpline.IsEnabled && !PointsRightSide[0].ParentSpline.IsEnabled))
		{
			DisableTeleport();
		}
	}

	private void SplineEnabledHandler(bool state)
	{
		if (!state && !PointsLeftSide[0].ParentSpline.IsEnabled && !PointsRightSide[0].ParentSpline.IsEnabled)
		{
			DisableTeleport();
		}
	}

	private void RotateTeleport()
	{
		for (int i = 0; i < _teleportMark.Count; i++)
			_teleportMark[i].transform.Rotate(new Vector3(0, 0, 5));
	}

	//Сообщает что точки являются как телепорты или обычные
	private void MarkTeleport(bool state)
	{
		foreach (Waypoint g in PointsLeftSide)
		{
			g.isTeleport = state;
			g.isMagnetic = state;

		}
		foreach (Waypoint g in PointsRightSide)
		{
			g.isTeleport = state;
			g.isMagnetic = state;
		}
	}

	/// <summary>
	/// Отключает телепорт и все его эффекты на сцене
	///</summary>
	private void DisableTeleport()
	{
		_disabled = true;
		foreach (GameObject g in _teleportMark)
		{
			g.SetActive(false);
		}

		foreach (KeyValuePair<string, object> t in _psTeleports)
		{
			var go = t.Value as GameObject;
			if (go != null) go.SetActive(false);
		}
	}

	public void DestroyTeleport()
	{
		// i++ and i-- cancel out, so index 0 is destroyed and removed until the list is empty.
		for (int i = 0; i < _teleportMark.Count; i++,i--)
		{
			// Each stored mark is child 0 of the instantiated prefab, so destroying its parent
			// removes the whole prefab, disc included.
			Destroy(_teleportMark[i].transform.parent.gameObject);
			_teleportMark.RemoveAt(i);
		}
	}

	/// <summary>
	/// Размещаем телепорт
	///</summary>
	private void PlaceTeleport()
	{
		var nObj = _isHint ? Resources.Load<GameObject>("Solutions/Objects/Teleport") : Resources.Load<GameObject>("Objects/Teleport");
		if (nObj != null)
		{
			_wpList.AddRange(PointsLeftSide.ToArray());
			_wpList.AddRange(PointsRightSide.ToArray());
			_psTeleports = new Dictionary<string, object>();
			Color color = new Color(0f, 0.95686275f, 1f); //синий

			// Для подсказок не случайный цвет, а основной синий.
			if (!_isHint)
			{
				// Removing the drawn colour keeps two teleports on one level from sharing a
				// colour.
				var id = UnityEngine.Random.Range(0, _colors.Count);
				color = _colors[id];
				_colors.RemoveAt(id);
			}

			foreach (Waypoint wp in _wpList)
			{
				var mark = Instantiate(nObj, wp.transform.position, Quaternion.identity) as GameObject;
				mark.transform.parent = wp.transform;
				mark.transform.localPosition = new Vector3(0, 0, 0.2f);

				mark.transform.Rotate(new Vector3(90, 0, 0)); //Скорректировано
				// Если направление в сторону пола то переворачиваем на 180
				if (wp.transform.forward.y < 0)
					mark.transform.Rotate(new Vector3(180, 0, 0)); //Скорректировано

				var psList = mark.GetComponentsInChildren<ParticleSystem>();
				foreach (var p in psList)
					p.startColor = color;


				// The prefab must have the spinning mark as child 0 and the particle disc as child
				// 1.
				var obj = mark.transform.GetChild(0).gameObject;
				_teleportMark.Add(obj);

				var disc = mark.transform.GetChild(1).gameObject;
				// Keyed by waypoint name, so two points with the same name would throw on Add.
				_psTeleports.Add(wp.name, disc);
				// Проверяю если есть блокировка телепорта или нет (например своеобразный телепорт с подсказки)
				OnBlockTeleport(wp.name, wp.isBlocked);

			}

			if (_isHint)
				HintTeleportCreateEvent(this);
		}
	}

	/// <summary>
	/// Делает телепорт твердым или проходимым
	///</summary>
	private void OnBlockTeleport(string waypoint, bool state)
	{
		// Throws for a name that PlaceTeleport did not register. Inactive discs are left alone, so
		// a disabled teleport stays dark.
		var psObj = _psTeleports[waypoint] as GameObject;
		if (psObj.activeSelf)
		{
			var ps = psObj.GetComponent<ParticleSystem>();
			// если телепрот стал непроходим то stop
			if (state)
			{
				ps.Stop();
			}
			else
			{
				ps.Play();
			}
		}
	}
}
