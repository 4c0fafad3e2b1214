// Stand-in for the Unity engine API: the world of objects and the frame loop behind it (internal), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The objects in the world and the frame loop. A frame: time advances by one step, then pending
    /// Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, WaitForEndOfFrame coroutines,
    /// deferred Destroy, pending level load.
    /// </summary>
    internal static class World
    {
        /// <summary>Live objects of the world in creation order (not destroyed, not prefab assets).</summary>
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        /// <summary>What the host registered for Resources paths.</summary>
        internal static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> Invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(Object obj, float time)> Destroys = new List<(Object, float)>();
        internal static readonly List<int> LoadedLevels = new List<int>();
        internal static readonly List<string> OpenedUrls = new List<string>();
        internal static bool QuitRequested;
        /// <summary>The frame running, or the last one run (0 before the first).</summary>
        internal static int Frame;
        private static int _pendingLevel = -1;
        private static bool _endOfFrame;
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static void Step()
        {
            Frame++;
            Input.BeginFrame();
            foreach (var mb in Behaviours())
            {
                if (mb._live && !mb._started)
                {
                    mb._started = true;
                    Send(mb, "Start", null);
                }
            }
            // In this stub FixedUpdate runs exactly once per frame, between the pending Start
            // calls and Update. Unity runs it zero or more times per frame, once for each fixed
            // time step that has passed.
            Call("FixedUpdate");
            Call("Update");
            RunCoroutines();
            RunInvokes();
            Call("LateUpdate");
            _endOfFrame = true;
            RunCoroutines();
            _endOfFrame = false;
            RunDestroys();
            RunLevelLoad();
        }

        internal static void Reset()
        {
            // The world ends as Unity ends it: every object gets OnDisable and OnDestroy, so the
            // game's static events let go of it.
            foreach (var go in new List<GameObject>(Objects))
                if (!go._destroyed && go.transform._parent is null)
                    DestroyHierarchy(go);
            foreach (var go in Objects)
                MarkDestroyed(go);
            foreach (var asset in Assets.Values)
                if (asset is GameObject go)
                    MarkDestroyed(go);
            Objects.Clear();
            Assets.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            Destroys.Clear();
            LoadedLevels.Clear();
            OpenedUrls.Clear();
            QuitRequested = false;
            Frame = 0;
            _pendingLevel = -1;
        }

        private static void MarkDestroyed(GameObject go)
        {
            go._destroyed = true;
            foreach (var c in go._components)
                c._destroyed = true;
        }

        internal static List<Component> ActiveComponents()
        {
            var list = new List<Component>();
            foreach (var go in Objects)
                if (go.activeInHierarchy)
                    list.AddRange(go._components);
            return list;
        }

        internal static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var c in ActiveComponents())
                if (c is MonoBehaviour mb)
                    list.Add(mb);
            return list;
        }

        private static void Call(string message)
        {
            foreach (var mb in Behaviours())
                if (mb._live && mb._started)
                    Send(mb, message, null);
        }

        /// <summary>Sends a message to every awoken MonoBehaviour of the active objects.</summary>
        internal static void Broadcast(string message, object[] args)
        {
            foreach (var mb in Behaviours())
                if (mb._awoken)
                    Send(mb, message, args);
        }

        /// <summary>Calls the method by name (private ones and base classes' included); an exception is logged.</summary>
        internal static bool Send(MonoBehaviour target, string method, object[] args)
        {
            var m = FindMethod(target.GetType(), method, args is null ? 0 : args.Length);
            if (m is null)
                return false;
            try
            {
                m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        /// <summary>The most derived instance method of the name taking at most argCount parameters (the most it can).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            MethodInfo found;
            if (_methods.TryGetValue(key, out found))
                return found;
            for (var t = type; found is null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int count = m.GetParameters().Length;
                    if (m.Name == name && count <= argCount && (found is null || count > found.GetParameters().Length))
                        found = m;
                }
            }
            _methods[key] = found;
            return found;
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go._asset || go._destroyed)
                return;
            bool active = go.activeInHierarchy;
            if (active && !wasActive)
                Activate(go);
            else if (wasActive && !active)
                Deactivate(go);
        }

        /// <summary>The object has become active: Awake (first time) and OnEnable down the hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
                if (c is MonoBehaviour mb && !mb._destroyed)
                    mb.Wake();
            foreach (var child in go.transform._children.ToArray())
                if (child._gameObject._activeSelf)
                    Activate(child._gameObject);
        }

        private static void Deactivate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.UpdateLive();
                    StopCoroutines(mb, null);
                }
            }
            foreach (var child in go.transform._children.ToArray())
                if (child._gameObject._activeSelf)
                    Deactivate(child._gameObject);
        }

        internal static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform._children)
                Collect(child._gameObject, list);
        }

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { _owner = owner, _routine = routine, _methodName = methodName };
            co._stack.Push(routine);
            Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var co in Coroutines)
                if (ReferenceEquals(co._owner, owner) && (match is null || match(co)))
                    co._done = true;
        }

        /// <summary>Runs the routine to its next yield; a yielded IEnumerator runs nested in it.</summary>
        private static void Advance(Coroutine co)
        {
            while (!co._done)
            {
                var top = co._stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co._done = true;
                    return;
                }
                if (co._done)
                    return;
                if (!more)
                {
                    co._stack.Pop();
                    co._done = co._stack.Count == 0;
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    co._stack.Push(nested);
                    continue;
                }
                co._wait = current;
                co._waitFrame = current is WaitForEndOfFrame && _endOfFrame ? Frame + 1 : Frame;
                if (current is WaitForSeconds seconds)
                    co._waitUntil = Time.time + seconds._seconds;
                return;
            }
        }

        private static void RunCoroutines()
        {
            foreach (var co in Coroutines.ToArray())
            {
                if (co._done)
                    continue;
                if (co._owner._destroyed || !co._owner._gameObject.activeInHierarchy)
                    co._done = true;
                else if ((co._wait is WaitForEndOfFrame) == _endOfFrame && Ready(co))
                    Advance(co);
            }
            Coroutines.RemoveAll(co => co._done);
        }

        /// <summary>Everything but WaitForEndOfFrame waits at least until the next frame.</summary>
        private static bool Ready(Coroutine co)
        {
            var wait = co._wait;
            if (wait is WaitForEndOfFrame)
                return Frame >= co._waitFrame;
            if (Frame <= co._waitFrame)
                return false;
            if (wait is WaitForSeconds)
                return Time.time >= co._waitUntil;
            if (wait is Coroutine other)
                return other._done;
            if (wait is AsyncOperation operation)
                return operation.isDone;
            if (wait is WWW www)
                return www.isDone;
            return true;
        }
        #endregion

        private static void RunInvokes()
        {
            foreach (var invoke in Invokes.ToArray())
            {
                if (invoke.time > Time.time)
                    continue;
                Invokes.Remove(invoke);
                if (!invoke.owner._destroyed)
                    Send(invoke.owner, invoke.method, null);
            }
        }

        #region Destroy and level load
        private static void RunDestroys()
        {
            int i;
            while ((i = Destroys.FindIndex(d => d.time <= Time.time)) >= 0)
            {
                var obj = Destroys[i].obj;
                Destroys.RemoveAt(i);
                DestroyNow(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            // Destroying a Transform is ignored here without any message. Unity also refuses to
            // destroy a Transform, but it logs an error saying to destroy the game object instead.
            if (obj._destroyed || obj is Transform)
                return;
            if (obj is GameObject go)
            {
                DestroyHierarchy(go);
                return;
            }
            if (obj is Component c)
            {
                Kill(new List<Component> { c });
                c._gameObject._components.Remove(c);
            }
            obj._destroyed = true;
        }

        /// <summary>The object, its children and their components: OnDisable, OnDestroy, then gone.</summary>
        private static void DestroyHierarchy(GameObject go)
        {
            var objects = new List<GameObject>();
            Collect(go, objects);
            var components = new List<Component>();
            foreach (var g in objects)
                components.AddRange(g._components);
            Kill(components);
            var parent = go.transform._parent;
            if (!(parent is null))
                parent._children.Remove(go.transform);
            foreach (var g in objects)
                MarkDestroyed(g);
            Objects.RemoveAll(g => g._destroyed);
        }

        /// <summary>Stops coroutines, sends OnDisable to the enabled ones, then OnDestroy to the awoken ones.</summary>
        private static void Kill(List<Component> components)
        {
            foreach (var c in components)
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null);
                    if (mb._live)
                    {
                        mb._live = false;
                        Send(mb, "OnDisable", null);
                    }
                }
            }
            foreach (var c in components)
                if (c is MonoBehaviour mb && mb._awoken)
                    Send(mb, "OnDestroy", null);
        }

        internal static void LoadLevel(int index)
        {
            LoadedLevels.Add(index);
            _pendingLevel = index;
        }

        /// <summary>Destroys the root objects not kept by DontDestroyOnLoad; the rest get OnLevelWasLoaded.</summary>
        private static void RunLevelLoad()
        {
            if (_pendingLevel < 0)
                return;
            int level = _pendingLevel;
            _pendingLevel = -1;
            foreach (var go in Objects.ToArray())
                if (!go._destroyed && go.transform._parent is null && !go._keepOnLoad)
                    DestroyHierarchy(go);
            Broadcast("OnLevelWasLoaded", new object[] { level });
        }
        #endregion

        /// <summary>OnApplicationQuit to all, then PlayerPrefs are saved.</summary>
        internal static void Quit()
        {
            Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }
    }
}
