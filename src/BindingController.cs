/*
 * Owns every Binder in the scene, building each from three prefabs for a pair of impactors and
 * keeping them in one list. ConnectorsHandle is the entry point. It reuses the binder matching a
 * pair, or destroys the impactors' other binders and creates a new one, then shows and binds it
 * according to the current ink state. ChangeInkLayer keeps that state and toggles binder
 * visibility and materials. Binders that drift apart are removed through the DropConnectionEvent
 * subscribed in Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Level;
using Assets.Scripts.Common.Etc;

public class BindingController : Singleton<BindingController> {

    #region public fields

    public GameObject BinderPrefab;
    public GameObject ParticlePrefab;
    public GameObject ModelBindPrefab;

    #endregion
    #region private fields
    private bool _hideBinders;
    private bool _isInk;
    private readonly List<Binder> _binders = new List<Binder>();
    #endregion


    #region public methods

    /// <summary>
    /// A null second impactor means the first lost its partner, so only its binders are unbound. A
    /// disabled waypoint on either side makes the call do nothing.
    /// </summary>
    public void ConnectorsHandle(Impactor first, Impactor second)
    {
        if (first != null && first.Waypoint.isDisabled)
        {
            return;
        }
        if (second != null && second.Waypoint.isDisabled)
        {
            return;
        }

        if (second != null)
        {
            // Impactors whose transforms share a grandparent are treated as on the same object, so
            // both lose their links and no binder is made.
            if (first.transform.parent.parent == second.transform.parent.parent)
            {
                UnbindImpactorBinders(first);
                UnbindImpactorBinders(second);
                return;
            }



            Binder binder = FindBinder(first, second);
            bool par = false;
            // With no binder for this exact pair, every binder touching either impactor is
            // destroyed first, leaving each impactor in only the new one. par makes only newly
            // created binders play particles.
            if (binder == null)
            {
                RemoveImpactorsBinder(first, second);
                binder = CreateBinder(first, second);
                par = true;
            }

            // An already active binder is left as it is. Otherwise it is hidden outright when
            // _hideBinders is set, else shown only when its layer fits _isInk.
            if (!binder.isActive)
            {
                if (_hideBinders)
                {
                    binder.SetStateSkin(false);
                }
                else
                    if (binder.InkLayer == BinderLayer.Both)
                    {
                        binder.SetStateSkin(true);
                    }
                    else if (binder.InkLayer == BinderLayer.Day && !_isInk)
                    {
                        binder.SetStateSkin(true);
                    }
                    else if (binder.InkLayer == BinderLayer.Night && _isInk)
                    {
                        binder.SetStateSkin(true);
                    }
                    else
                    {
                        binder.SetStateSkin(false);
                    }
                binder.Bind(par, _isInk);
            }
        }
        else
        {
            UnbindImpactorBinders(first);
        }
    }

    private void RemoveImpactorsBinder(Impactor left, Impactor right)
    {
        for (int i = 0; i < _binders.Count; i++ )
        {
            if (_binders[i].ForImpactor(left) || _binders[i].ForImpactor(right))
            {
                Binder item = _binders[i];
                _binders.RemoveAt(i);
                // Stepping back after RemoveAt keeps the index on the element that slid into slot
                // i.
                i--;
                Destroy(item.gameObject);
            }
        }
    }
    #endregion

    #region private methods
    private Binder CreateBinder(Impactor leftImp, Impactor rightImp)
    {
        var obj = Instantiate(BinderPrefab) as GameObject;
        var binder = obj.GetComponent<Binder>();
        binder.InkLayer = IdentBindLayer(leftImp, rightImp);
        obj.transform.parent = this.gameObject.transform;
        obj.name = leftImp.name + " " + rightImp.name;
        binder.LeftImpactor = leftImp;
        binder.RightImpactor = rightImp;

        var lP = Instantiate(ParticlePrefab) as GameObject;
        var rP = Instantiate(ParticlePrefab) as GameObject;
        lP.transform.parent = obj.transform;
        rP.transform.parent = obj.transform;
        binder.LeftParticle = lP.GetComponent<ParticleSystem>();
        binder.RightParticle = rP.GetComponent<ParticleSystem>();

        var m = Instantiate(ModelBindPrefab) as GameObject;
        m.transform.parent = obj.transform;
        binder.Model = m;

        // Night binders start with the ink material, while Day and Both keep the model's own
        // material until ChangeMaterial runs.
        if(binder.InkLayer == BinderLayer.Night)
        {
            binder.ChangeMaterial(true);
        }

        // Waypoints must be set before Bind, which reads them in SetPosition.
        binder.UpdateWaypoints(leftImp.Waypoint, rightImp.Waypoint);

        _binders.Add(binder);
        return binder;
    }

    /// <summary>
    /// Both impactors on the ink layer give Night, neither gives Day, and a mixed pair gives Both.
    /// </summary>
    private BinderLayer IdentBindLayer(Impactor first, Impactor second)
    {
        if(first.InkLayer && second.InkLayer)
        {
            return BinderLayer.Night;
        }
        else if(!first.InkLayer && !second.InkLayer)
        {
            return BinderLayer.Day;
        }
        else
            return BinderLayer.Both;
    }

    private Binder FindBinder(Impactor left, Impactor right)
    {
        return _binders.FirstOrDefault(binder => binder.Identify(left, right));
    }

    /// <summary>
    /// Invoked through DropConnectionEvent from inside the binder's own Update.
    /// </summary>
    private void DestroyBinder(Binder binder)
    {
        _binders.Remove(binder);
        Destroy(binder.gameObject);
    }

    /// <summary>
    /// Unbinding keeps the binders in the list, so a later ConnectorsHandle for the same pair
    /// reuses them.
    /// </summary>
    private void UnbindImpactorBinders(Impactor impactor)
    {
        foreach (Binder binder in _binders)
        {
            if (binder.ForImpactor(impactor))
                binder.Unbind();
        }
    }

    public void DisableAllBinders()
    {
        foreach (Binder binder in _binders)
        {
            binder.Unbind();
        }
    }


    /// <summary>
    /// Both binders only swap material. Day binders show and Night binders hide outside ink, and
    /// the reverse in ink, whether or not they are currently bound.
    /// </summary>
    public void ChangeInkLayer(bool isInk)
    {
        _isInk = isInk;
        foreach (Binder binder in _binders)
        {
            if (binder.InkLayer == BinderLayer.Both)
            {
                binder.ChangeMaterial(_isInk);
            }
            else
            {
                if (isInk)
                {
                    if(binder.InkLayer == BinderLayer.Day)
                    {
                        binder.SetStateSkin(false);
                    }
                    else if (binder.InkLayer == BinderLayer.Night)
                    {
                        binder.SetStateSkin(true);
                    }
                }
                else
                {
                    if (binder.InkLayer == BinderLayer.Day)
                    {
                        binder.SetStateSkin(true);
                    }
                    else if (binder.InkLayer == BinderLayer.Night)
                    {
                        binder.SetStateSkin(false);
                    }
                }
                
            }
        }
    }

    #region MonoBehaviour

    private void Start()
    {
        Binder.DropConnectionEvent += DestroyBinder;
    }

    private void OnDestroy()
    {
        // Removing the handler keeps the static event from calling into a destroyed controller.
        Binder.DropConnectionEvent -= DestroyBinder;
    }

    #endregion
    #endregion
}
