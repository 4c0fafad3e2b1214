/*
 * Represents a point on a level path, linked to its neighbours through prevWp and nextWp and
 * placed under a spline object. It tracks a set of blocking items and turns changes in that set
 * into isBlocked changes, which raise BlockEvent with the waypoint's name. OnAwake creates hidden
 * hint and disable indicator objects that the show methods later activate. Passed plays spot and
 * sticky-point effects before notifying Passed_Event.
 */
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Waypoint : LevelObject
{
    /// <summary>
    /// Starts with a no-op handler, so CompleteUpdateState can invoke the event without a null
    /// check.
    /// </summary>
    public static event Action<LevelMode> CompleteUpdateStateEvent = new Action<LevelMode>(a => { });
    public event Action<string, bool> BlockEvent;

    private GameObject _hintIndicator;
    private GameObject _disableIndicator;

    public Waypoint prevWp;
    public Waypoint nextWp;
    public Action<Waypoint> Passed_Event;

    [HideInInspector]
    public bool isMagnetic = false;

    [HideInInspector]
    public bool isEdged = false;

    [HideInInspector]
    public bool isStar = false;

    [HideInInspector]
    public bool isTeleport = false;

    public bool OnSpot = false;
    public Spot SpotDep;

    public bool OnStickyPoint = false;
    public StickyPoint StickyPointDep;

    /// <summary>
    /// The setter raises BlockEvent on every assignment, even when the value is unchanged, and does
    /// so before the field is updated.
    /// </summary>
    public bool isBlocked
    {
        get { return _blocked; }
        set
        {
            OnBlock(value);
            _blocked = value;
        }
    }
    /// <summary>
    /// Disable particles play only on a change from false to true; setting the value back to false
    /// does not hide them.
    /// </summary>
    public bool isDisabled
    {
        get { return _disabled; }
        set
        {
            if (value == true && _disabled != value)
            {
                ShowDisablingParticles();
            }
            _disabled = value;
        }
    }
    public bool isDoorClosed { get; set; }
    public bool isMulti = false;
    public bool Alone
    {
        get { return prevWp == null && nextWp == null; }
    }

    //---particle---
    private ParticleSystem _particleSystem;


    private void OnBlock(bool state)
    {
        if (BlockEvent != null)
        {
            BlockEvent(name, state);
        }
    }

    public static void CompleteUpdateState(LevelMode levelMode) { CompleteUpdateStateEvent(levelMode); }

    /// <summary>
    /// Caches the grandparent GameObject on first use, so the waypoint must sit two levels below
    /// that object.
    /// </summary>
    public GameObject ParentObject
    {
        get
        {
            if (_parentGameObject == null)
            {
                _parentGameObject = transform.parent.parent.gameObject;
            }
            return _parentGameObject;
        }
    }
    /// <summary>
    /// Looks the component up on the parent on every call.
    /// </summary>
    public Spline ParentSpline { get { return transform.parent.GetComponent<Spline>(); } }

    public List<Waypoint> Sides;

    private bool _blocked;
    private bool _disabled;
    private GameObject _parentGameObject = null;

    /// <summary>
    /// Spot waypoints get the spot indicator prefab. Both indicators become children of the
    /// waypoint, placed at its pose and left inactive until shown.
    /// </summary>
    protected override void OnAwake()
    {
        //Create hint node 
        GameObject indicatorPref = OnSpot ? Resources.Load("Prefabs/IndicatorSpot") as GameObject : Resources.Load("Prefabs/Indicator") as GameObject;
        _hintIndicator = (GameObject)Instantiate(indicatorPref, transform.position, transform.rotation);
        _hintIndicator.transform.parent = transform;
        _hintIndicator.SetActive(false);

        //Create disable node 
        GameObject indicatorPref2 = Resources.Load("Prefabs/DisableIndicator") as GameObject;
        _disableIndicator = (GameObject)Instantiate(indicatorPref2, transform.position, transform.rotation);
        _disableIndicator.transform.parent = transform;
        _disableIndicator.SetActive(false);
    }

    public void ShowHintIndicator()
    {
        _hintIndicator.SetActive(true);
        ParticleSystem pSys = _hintIndicator.GetComponent<ParticleSystem>();
        pSys.Play();
    }
    /// <summary>
    /// Stops the hint particles but leaves the indicator object active.
    /// </summary>
    public void HideHintIndicator()
    {
        ParticleSystem pSys = _hintIndicator.GetComponent<ParticleSystem>();
        pSys.Stop();
    }

    public void ShowDisablingParticles()
    {
        _disableIndicator.SetActive(true);
        ParticleSystem pSys = _disableIndicator.GetComponent<ParticleSystem>();
        pSys.Play();
    }

    /// <summary>
    /// Returns the neighbour opposite the one the caller came from: coming from nextWp gives
    /// prevWp, and any other byWp, null included, gives nextWp.
    /// </summary>
    public Waypoint GetNext(Waypoint byWp)
    {
        if (byWp == nextWp)
            return prevWp;
        else
            return nextWp;
    }
    public Waypoint GetNext()
    {
        return nextWp;
    }
    public Waypoint GetPrev()
    {
        return prevWp;
    }

    public List<Waypoint> GetSides()
    {
        return Sides;
    }

    private List<InteractiveItem> _blockingItem = new List<InteractiveItem>();
    public List<InteractiveItem> BlockingItem
    {
        get { return _blockingItem; }
    }
    /// <summary>
    /// Sets isBlocked only when the list was empty before the call, so a second item raises no
    /// BlockEvent; an item already in the list is not added again.
    /// </summary>
    public void AddBlokingItem(InteractiveItem item)
    {
        int cnt = _blockingItem.Count;
        if (!_blockingItem.Contains(item))
        {
            _blockingItem.Add(item);
        }

        if (cnt == 0)
        {
            isBlocked = true;
        }
    }
    /// <summary>
    /// Clears isBlocked whenever the list ends up empty, even if the item was not in it, and that
    /// assignment raises BlockEvent again.
    /// </summary>
    public void RemoveBlokingItem(InteractiveItem item)
    {
        _blockingItem.Remove(item);
        if (_blockingItem.Count == 0)
        {
            isBlocked = false;
        }
    }
    /// <summary>
    /// Replaces the list with iList's items, keeping duplicates, and changes isBlocked only on a
    /// change between empty and non-empty.
    /// </summary>
    public void SetBlockList(List<InteractiveItem> iList)
    {
        int cnt = _blockingItem.Count;
        _blockingItem.Clear();

        foreach (InteractiveItem item in iList)
        {
            _blockingItem.Add(item);
        }

        if (cnt > 0 && _blockingItem.Count == 0)
        {
            isBlocked = false;
        }

        if (cnt == 0 && _blockingItem.Count > 0)
        {
            isBlocked = true;
        }
    }
    /// <summary>
    /// The effects start before Passed_Event runs, so handlers run after the splash and sound have
    /// begun.
    /// </summary>
    public void Passed()
    {
        //Spot logic
        if (OnSpot || OnStickyPoint)
        {
            SplashParticle();
        }

        //Sticky point logic
        if (OnStickyPoint)
        {
            SoundManager.PlaySound("glue_2", false, 1f);
        }
        if (Passed_Event != null)
        {
            Passed_Event(this);
        }
    }

    public bool PlayerOnIt { get { return PlayerOnIt_get(); } }
    /// <summary>
    /// True when the player reports this waypoint as its nearest waypoint or as its parent
    /// waypoint.
    /// </summary>
    private bool PlayerOnIt_get()
    {
        bool result = false;
        if (Singleton<Player>.instance.NearWaypoint() == this || (Singleton<Player>.instance.ParentWaypoint == this))
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Creates the splash particle object on first use, as a child at the waypoint's position, and
    /// replays the same system on later calls.
    /// </summary>
    public void SplashParticle()
    {
        if (!_particleSystem)
        {
            GameObject pref = Resources.Load("Prefabs/ParticleForSpot/ParticleForSpot") as GameObject;
            GameObject go = Instantiate(pref) as GameObject; 
            go.transform.parent = gameObject.transform;
            go.transform.position = gameObject.transform.position;
            _particleSystem = go.GetComponent<ParticleSystem>();
        }
        _particleSystem.Play();
    }
}
