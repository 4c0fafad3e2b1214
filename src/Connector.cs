/*
 * Coordinates a set of connectors that report one shared completion. Each connector joins a static
 * list and subscribes Reconnect to Waypoint.CompleteUpdateStateEvent on awake, and undoes both on
 * destroy. Setup stores the first main connection from ConnectController as a permanent link.
 * SendBindingState keeps that link while it is still offered and otherwise passes pairs to
 * BindingController. ConnectComplete marks one connector finished; once all are finished, the
 * static ConnectCompleteEvent fires once and the flags are reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Controllers;
using Assets.Scripts.Level.Objects;
using UnityEngine;

public class Connector : Impactor
{
    /// <summary>
    /// Static list shared by every connector, filled in OnAwake; each connector leaves it in
    /// OnDestroy.
    /// </summary>
    private static readonly List<Connector> Connectors = new List<Connector>();
    /// <summary>
    /// Set by ConnectComplete and reset for every connector once all have finished.
    /// </summary>
    private bool _finishConnect;
    private Impactor _permanentConnect;

    public static event Action<Assets.Scripts.Level.Objects.Event, Dictionary<string, object>> ConnectCompleteEvent;


    private void onConnectComplete()
    {
        if(ConnectCompleteEvent != null)
        {
            ConnectCompleteEvent(Assets.Scripts.Level.Objects.Event.CnConnect, null);
        }
    }

    protected override void OnAwake()
    {
        SaveEmptySide();
        Connectors.Add(this);
        Waypoint.CompleteUpdateStateEvent += Reconnect;
    }

    public void Setup()
    {
        SavePermanentConnect();
    }

    private void SavePermanentConnect()
    {
        List<Impactor> main, additional;
        NonScriptableSingleton<ConnectController>.instance.GetConnections(this, out main, out additional);
        // With no main connection, no permanent link is stored.
        if(main.Count <= 0)
        {
            return;
        }
        _permanentConnect = main[0];
        if(main.Count > 1)
        {
            Debug.LogWarning("problem - more that 1 connection. Save only first");
        }
    }

    protected override void OnDestroy()
    {
        Waypoint.CompleteUpdateStateEvent -= Reconnect;
        Connectors.Remove(this);
    }

    protected override void SendBindingState(Impactor main, Impactor additional, List<Impactor> list)
    {
        if(_permanentConnect)
        {
            // The permanent link is dropped when a different partner is offered or when it is
            // missing from the list.
            if(additional && additional != _permanentConnect)
            {
                _permanentConnect = null;
            }

            if(!list.Contains(_permanentConnect))
            {
                _permanentConnect = null;
            }

            if(_permanentConnect)
            {
                // While the permanent link holds, BindingController is not called.
                return;
            }
        }

        // Pairs are forwarded only when there is no additional impactor or both have the same
        // runtime type.
        if(!additional || main.GetType() == additional.GetType())
        {
            Singleton<BindingController>.instance.ConnectorsHandle(main, additional);
        }
    }

    protected override void ConnectComplete()
    {
        _finishConnect = true;
        CheckFinishConnect();
    }

    private void CheckFinishConnect()
    {
        // For example, with three connectors and two finished, nothing happens; the third
        // completion fires the event.
        var readyConnect = Connectors.All(connector => connector._finishConnect);
        if(!readyConnect)
        {
            return;
        }
        onConnectComplete();
        foreach(var connector in Connectors)
        {
            connector._finishConnect = false;
        }
    }
}
