/*
 * Serves as the base for every popup. Awake finds the PopupRoot child and subscribes to the
 * back-button event. That event reaches Back only while both the root and this object are active.
 * PopupManager calls Opened and Closed, and Enable and Disable toggle only the root.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups.Common
{
    public abstract class Popup : MonoBehaviour
    {
        /// <summary>
        /// Assigned by PopupManager.Open from its closed argument and run after the popup is
        /// closed.
        /// </summary>
        public Action PopupClosed;
        private GameObject _root;

        public virtual void Opened(System.Collections.Generic.Dictionary<string, object> args)
        {
        }

        public virtual void Closed()
        {
        }

        protected void Close()
        {
            PopupManager.Close(this);
        }

        public virtual void Enable()
        {
            if (_root == null)
            {
                Debug.LogError("Enabling null popup!!! " + GetType().FullName);
            }
            // Only the root child is toggled, so this object stays active and its coroutines keep
            // running while the popup is covered.
            _root.SetActive(true);
        }

        public virtual void Disable()
        {
            _root.SetActive(false);
        }

        protected virtual void Back()
        {
            Close();
        }

        private void BackPressedHandler()
        {
            // Covered popups (root disabled) ignore the back button, so only the top popup reacts.
            if (!_root.activeSelf || !gameObject.activeSelf)
                return;

            Back();
        }

        private void Awake()
        {
            _root = transform.Find("PopupRoot").gameObject;
            InputManager.BackButtonPressedEvent += BackPressedHandler;
        }

        private void OnDestroy()
        {
            if (PopupManager.CheckForError(this))
            {
                Debug.LogError(string.Format("Destroing opened popup!! {0}", GetType().Name));
                Debug.LogError(string.Format("Stack: '{0}'", Environment.StackTrace));
            }
            // Unsubscribes from the static event, which would otherwise keep referencing this
            // destroyed popup.
            InputManager.BackButtonPressedEvent -= BackPressedHandler;
            Destroy(gameObject);
        }
    }
}
