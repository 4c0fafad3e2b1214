/*
 * Base touch receiver: Awake, Start and OnDestroy forward to the virtual hooks Init, LateInit and
 * CleanOnDestroy, which subclasses override. Each touch method passes its touch to the bridge set
 * by SetBridge, adding the raycast hit for began and tap, and does nothing while no bridge is set.
 * OnClearTouch raises ClearTouchEvent only when it has subscribers.
 */
using System;
using UnityEngine;

public class InputListener : CustomBehaviour
{
    public Action ClearTouchEvent;

    public bool isTouched;

    public IListenerBridge _bridge;

    void Awake()
    {
        Init();
    }

    void Start()
    {
        LateInit();
    }

    void OnDestroy()
    {
        CleanOnDestroy();
    }

    public void OnClearTouch()
    {
        if (ClearTouchEvent != null)
        {
            ClearTouchEvent();
        }
    }

    public void SetBridge(IListenerBridge bridge)
    {
        _bridge = bridge;
    }

    public virtual void OnTouchBegan(iPhoneTouch t, RaycastHit hit)
    {
        if (_bridge != null)
            _bridge.OnTouchBeganExtern(t, hit);
    }

    public virtual void OnTouchMoved(iPhoneTouch t)
    {
        if (_bridge != null)
            _bridge.OnTouchMovedExtern(t);
    }

    public virtual void OnTouchStationary(iPhoneTouch t)
    {
        if (_bridge != null)
            _bridge.OnTouchStationaryExtern(t);
    }

    public virtual void OnTouchEnded(iPhoneTouch t)
    {
        if (_bridge != null)
            _bridge.OnTouchEndedExtern(t);
    } 

    public virtual void OnTouchTaped( iPhoneTouch t, RaycastHit hit )
    {
        if (_bridge != null)
            _bridge.OnTouchTapedExtern(t, hit);
    }

    protected virtual void Init()
    {
    }

    protected virtual void LateInit()
    {
    }

    protected virtual void CleanOnDestroy()
    {
    }
}
