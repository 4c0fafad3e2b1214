/*
 * Base class for level objects that receive touch input and raise state-change events. On Awake it
 * looks for an InputListener on the same game object and hands it this object as its bridge. Each
 * public Extern method forwards to a protected virtual handler that subclasses override.
 * Subclasses hook into Awake and Start through OnAwake and OnStart rather than declaring those
 * Unity messages, and report changes through OnChangeState.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Level.Objects
{
    public class LevelObject : CustomBehaviour, IListenerBridge, IChangeState
    {
        protected InputListener Lisener;       
        public event Action<Event, Dictionary<string, object>> ChangeStateEvent;       

        protected virtual void OnAwake() { }
        protected virtual void OnStart() { }
        protected virtual void OnDestroy() { }

        protected void OnChangeState(Event id, Dictionary<string, object> args = null)
        {
            // With no subscribers the event is null and nothing is raised; args stays null unless
            // the caller passes a dictionary.
            if (ChangeStateEvent != null) ChangeStateEvent(id, args);
        }
        
        public void OnTouchBeganExtern(iPhoneTouch t, RaycastHit hit)
        {
            OnTouchBegan(t, hit);
        }
        public void OnTouchMovedExtern(iPhoneTouch t)
        {
            OnTouchMoved(t);
        }
        public void OnTouchStationaryExtern(iPhoneTouch t)
        {
            OnTouchStationary(t);
        }
        public void OnTouchEndedExtern(iPhoneTouch t)
        {
            OnTouchEnded(t);
        }

        public void OnTouchTapedExtern(iPhoneTouch t, RaycastHit hit)
        {
            OnTouchTaped(t, hit);
        }

        protected virtual void OnTouchBegan(iPhoneTouch t, RaycastHit hit)
        {
        }

        protected virtual void OnTouchMoved(iPhoneTouch t)
        {
        }

        protected virtual void OnTouchStationary(iPhoneTouch t)
        {
        }

        protected virtual void OnTouchEnded(iPhoneTouch t)
        {
        }

        protected virtual void OnTouchTaped(iPhoneTouch t, RaycastHit hit)
        {
        }

        void Awake()
        {            
            Lisener = gameObject.GetComponent<InputListener>();
            if (Lisener != null)
            {                
                Lisener.SetBridge(this);
            }

            OnAwake();
        }

        void Start()
        {
            OnStart();
        }

        private void Destroy()
        {
            OnDestroy();
        }
    }
}
