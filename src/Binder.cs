/*
 * A visible link between two impactors' waypoints: a model and two particle systems placed at the
 * waypoints' midpoint and raised above the higher one. BindingController fills in the impactors,
 * particles, model and waypoints, then calls Bind, which positions everything. Bind needs
 * UpdateWaypoints and the Model and particle setters to have run first. Each frame Update unbinds
 * the link when the waypoints drift apart or either one is blocked or disabled. A drift also
 * raises the static DropConnectionEvent.
 */
using UnityEngine;
using Assets.Scripts.Level;
using System;

public class Binder : CustomBehaviour {

    #region public fields
    public Material BaseMaterial;
    public Material InkMaterial;
    public BinderLayer InkLayer;
    /// <summary>
    /// Shared by every Binder and raised only by CheckGap, with the drifting binder as argument.
    /// </summary>
    public static event Action<Binder> DropConnectionEvent;
    #endregion

    #region private fields
    private bool _active;
    private bool _connect;
    private Impactor _leftImpactor;
    private Impactor _rightImpactor;
    private Waypoint _leftWaypoint;
    private Waypoint _rightWaypoint;
    private ParticleSystem _leftPartilce;
    private ParticleSystem _rightParticle;
    private GameObject _bindModel;
    /// <summary>
    /// Waypoint distance captured in SetPosition, the baseline that CheckGap compares against.
    /// </summary>
    private float _distanceBetweenWaypoint;
    private Renderer rend;
    #endregion


    #region properties

    public bool isActive
    {
        get
        {
            return _active;
        }
        set
        {
            _active = value;
        }
    }

    public bool isConnect
    {
        get
        {
            return _connect;
        }
        set
        {
            _connect = value;
        }
    }

    public Impactor LeftImpactor
    {
        get
        {
            return _leftImpactor;
        }
        set
        {
            _leftImpactor = value;
        }
    }

    public Impactor RightImpactor
    {
        get
        {
            return _rightImpactor;
        }
        set
        {
            _rightImpactor = value;
        }
    }

    public ParticleSystem LeftParticle
    {
        get
        {
            return _leftPartilce;
        }
        set
        {
            _leftPartilce = value;
        }
    }

    public ParticleSystem RightParticle
    {
        get
        {
            return _rightParticle;
        }
        set
        {
            _rightParticle = value;
        }
    }

    public GameObject Model
    {
        get
        {
            return _bindModel;
        }
        set
        {
            _bindModel = value;
        }
    }

    public bool IsHide { get; set; }

    #endregion

    private void OnDropConnection()
    {
        if (DropConnectionEvent != null)
            DropConnectionEvent(this);
    }

    /// <summary>
    /// The particles play only when requested and the layer matches the ink state: Night with ink,
    /// Day without ink, Both always. A Day binder bound with isInk true is placed but stays silent.
    /// </summary>
    public void Bind(bool particle, bool isInk)
    {
        isActive = true;              
        rend = _bindModel.transform.GetChild(0).GetComponent<Renderer>();
        SetPosition();

        if ((InkLayer == BinderLayer.Night && isInk) || InkLayer == BinderLayer.Both || (InkLayer == BinderLayer.Day &&!isInk))
        {
            if (particle)
            {
                _leftPartilce.Play();
                _rightParticle.Play();
            }
        }
    }

    public void UpdateWaypoints(Waypoint lWP, Waypoint rWP)
    {
        _leftWaypoint = lWP;
        _rightWaypoint = rWP;
    }

    /// <summary>
    /// Runs whether or not the binder is active. The checks short-circuit in order, so a drift that
    /// raises DropConnectionEvent skips the other two.
    /// </summary>
    private void Update()
    {
        if (CheckGap() || CheckHide() || CheckDisable())
        {
            Unbind();
        }
    }

    public void ChangeMaterial(bool isInk)
    {
        if (rend == null)
        {
            rend = _bindModel.transform.GetChild(0).GetComponent<Renderer>();
        }
        if (isInk)
        {
            rend.sharedMaterial = InkMaterial;
        }
        else
        {
            rend.sharedMaterial = BaseMaterial;

        }
    }

    private void SetPosition()
    {
        _distanceBetweenWaypoint = Vector3.Distance(_leftWaypoint.transform.position, _rightWaypoint.transform.position);
        transform.position = _leftWaypoint.transform.position + (_rightWaypoint.transform.position - _leftWaypoint.transform.position) / 2;
        // Parenting to the left waypoint's ParentObject makes the binder follow that object as it
        // moves.
        this.transform.parent = _leftWaypoint.ParentObject.transform;


        float maxHeight = _rightWaypoint.transform.position.y > _leftWaypoint.transform.position.y ?
            _rightWaypoint.transform.position.y : _leftWaypoint.transform.position.y;

        // For example, waypoints at y 1 and 2.5 put the particles and the model at y 3.
        maxHeight += 0.5f;


        _leftPartilce.transform.position = new Vector3(_leftWaypoint.transform.position.x, maxHeight, _leftWaypoint.transform.position.z);
        _rightParticle.transform.position = new Vector3(_rightWaypoint.transform.position.x, maxHeight, _rightWaypoint.transform.position.z);
        _leftPartilce.transform.LookAt(_rightParticle.transform, Vector3.up);
        _rightParticle.transform.LookAt(_leftPartilce.transform, Vector3.up);

        // The model is first snapped to its parent's origin, then lifted to maxHeight and turned
        // toward the right waypoint at that same height so it stays level.
        _bindModel.transform.localPosition = new Vector3(0, 0, 0);
        _bindModel.transform.position = new Vector3(_bindModel.transform.position.x, maxHeight, _bindModel.transform.position.z);
        _bindModel.transform.LookAt(new Vector3(_rightWaypoint.transform.position.x, maxHeight, _rightWaypoint.transform.position.z));
    }

    /// <summary>
    /// Only hides the link and marks it inactive; the object stays alive so ConnectorsHandle can
    /// bind it again.
    /// </summary>
    public void Unbind()
    {
        _leftPartilce.Clear();
        _rightParticle.Clear();

        SetStateSkin(false);

        isActive = false;
    }

    private bool CheckGap()
    {
        float tmpDistance = Vector3.Distance(_leftWaypoint.transform.position, _rightWaypoint.transform.position);
        // A change of more than 3 units from the bound distance counts as a break, for example
        // bound at 5 and now 8.5.
        if (Math.Abs(tmpDistance - _distanceBetweenWaypoint) > 3)
        {
            OnDropConnection();
            return true;
        }
        return false;
    }

    private bool CheckHide()
    {
        if (_leftWaypoint.isBlocked || _rightWaypoint.isBlocked)
        {
            return true;
        }
        return false;
    }

    private bool CheckDisable()
    {
        if (_leftWaypoint.isDisabled || _rightWaypoint.isDisabled)
        {
            return true;
        }
        return false;
    }

    public void SetStateSkin(bool state)
    {
        _bindModel.gameObject.SetActive(state);
        _rightParticle.gameObject.SetActive(state);
        _leftPartilce.gameObject.SetActive(state);
    }

    /// <summary>
    /// Matches the pair in either order.
    /// </summary>
    public bool Identify(Impactor left , Impactor right)
    {
        if ((_leftImpactor == left && _rightImpactor == right) || 
            (_rightImpactor == left && _leftImpactor == right))
        {
            return true;
        }
        return false;
    }

    public bool ForImpactor(Impactor impactor)
    {
        if (_leftImpactor == impactor || _rightImpactor == impactor)
        {
            return true;
        }
        return false;
    }
}
