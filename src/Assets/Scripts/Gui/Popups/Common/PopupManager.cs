/*
 * Keeps a static stack of open popups and a cache of preloaded instances keyed by type name. Open
 * disables the current top, takes a cached instance or loads Prefabs/Popups/<TypeName>, pushes it,
 * assigns its closed callback, calls Opened and raises PopupOpened. Close removes the popup,
 * destroys it and re-enables the new top when the closed one was on top. Then it runs the popup's
 * callback and raises PopupClosed. The class name T must match the prefab file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Etc;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups.Common
{
    public static class PopupManager
    {
        /// <summary>
        /// Used as a stack: the last entry is the visible popup, and entries below it have their
        /// roots disabled.
        /// </summary>
        private static readonly List<Popup> Opened = new List<Popup>();
        private static readonly Dictionary<string, GameObject> Cache = new Dictionary<string, GameObject>();

        /// <summary>
        /// Both events start with an empty handler so they can be raised without subscribers.
        /// </summary>
        public static event Action PopupClosed = () => { };
        public static event Action PopupOpened = () => { };

        public static bool IsAnyPopupOpened
        {
            get { return Opened.Count > 0; }
        }

        public static T Open<T>(Dictionary<string, object> args = null, Action closed = null)
        {
            var type = typeof(T).Name;

            if (IsAnyPopupOpened)
            {
                try
                {
                    Opened.Last().Disable();
                }
                catch (NullReferenceException exception)
                {
                    Debug.LogError("Opened.Last() returns null;\n" + exception.Message);
                }
            }

            GameObject boxObject;
            // A cached instance is removed on use, so each Preload serves exactly one Open.
            if (Cache.TryGetValue(type, out boxObject))
            {
                Cache.Remove(type);
                boxObject.SetActive(true);
            }
            else
            {
                boxObject = LoadPopup(type);
            }

            var popup = boxObject.GetComponent<Popup>();
            // Without a Popup component nothing is pushed and default(T) is returned, which is
            // null for a reference T.
            if (popup == null)
            {
                Debug.LogError(string.Format("{0} popup prefab don't contain Popup script", type));
                return default(T);
            }

            Opened.Add(popup);
            popup.PopupClosed = closed;
            popup.Opened(args);
            Singleton<TextMeshScallerManager>.instance.UpdateTextSizeMulti();
            PopupOpened();
            return (T) Convert.ChangeType(popup, typeof(T));
        }

        public static void Close(Popup popup)
        {
            if (!Opened.Contains(popup))
            {
                Debug.LogWarning("Opened didn't contain popup " + popup.GetType().Name);
                return;
            }

            // Computed before removal, because Last() changes once the popup is removed.
            var lastPopupClosed = popup == Opened.Last();

            Opened.Remove(popup);
            Debug.Log("Popup was removed from opened " + popup.GetType().Name);
            ClosePopup(popup);

            // Closing a popup beneath the top leaves the visible one untouched, and only closing
            // the top reveals the one below.
            if (lastPopupClosed && IsAnyPopupOpened)
            {
                Opened.Last().Enable();
            }

            // The callback runs after Closed and the destroy request, so it sees the popup already
            // off the stack.
            Actions.Exec(popup.PopupClosed);
            PopupClosed();
            Debug.Log("Popup closing was successfully finished " + popup.GetType().Name);
        }

        public static void Close(Type popupType)
        {
            // Matches the exact type, not subclasses, and closes only the oldest open instance of
            // it.
            var pPause = Opened.FirstOrDefault(x => x.GetType() == popupType);

            if (pPause != null)
                Close(pPause);
        }

        public static void CloseLast()
        {
            if (Opened.Count > 0)
                Close(Opened.Last());
        }


        public static void CloseAll()
        {
            // The copy is needed because Opened is cleared before the callbacks run. No popup is
            // re-enabled, and PopupClosed fires once for the whole batch.
            var temp = new List<Popup>(Opened);
            foreach (var popup in Opened)
            {
                ClosePopup(popup);
            }
            Opened.Clear();

            foreach (var popup in temp)
            {
                Actions.Exec(popup.PopupClosed);
            }
            PopupClosed();
        }

        public static void Preload<T>()
        {
            var type = typeof(T).Name;

            // Preloading an already cached type destroys the old instance and replaces it.
            if (Cache.ContainsKey(type))
            {
                UnityEngine.Object.Destroy(Cache[type]);
                Cache.Remove(type);
            }

            var box = LoadPopup(type);
            box.SetActive(false);
            Cache[type] = box;
        }

        private static GameObject LoadPopup(string className)
        {
            var path = string.Format("Prefabs/Popups/{0}", className);
            return Utils.LoadPrefabObject(path);
        }

        private static void ClosePopup(Popup popup)
        {
            var typeName = popup.GetType().Name;

            if (Cache.ContainsKey(typeName))
            {
                Cache.Remove(typeName);
            }

            popup.Closed();
            // Destroying the component triggers Popup.OnDestroy. By then Close has already removed
            // the popup from Opened, so CheckForError finds nothing.
            UnityEngine.Object.Destroy(popup);
        }

        public static bool CheckForError(Popup p)
        {
            // Returns true only for a popup destroyed while still listed, and also unlists it so
            // the stack stays consistent.
            if (Opened.Contains(p))
            {
                Opened.Remove(p);
                return true;
            }
            return false;
        }
    }
}
