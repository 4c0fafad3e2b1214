// Stand-in for the Unity engine API (UnityEngine.GameObject), written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An object of the world: a Transform (always the first component) and the other components.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _keepOnLoad;
        /// <summary>A prefab registered by the host: out of the world, never updated nor found.</summary>
        internal bool _asset;

        /// <summary>A bare object outside the world, for Instantiate.</summary>
        internal GameObject()
        {
            _components.Add(new Transform { _gameObject = this });
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components) : this()
        {
            _name = name;
            World.Objects.Add(this);
            foreach (var type in components)
                AddComponent(type);
        }

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is accepted here, unlike Unity, which rejects a layer outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }

        internal bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return (Transform)_components[0]; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                var parent = transform._parent;
                return _activeSelf && (parent is null || parent._gameObject.activeInHierarchy);
            }
        }

        /// <summary>Activation runs Awake (first time) and OnEnable; deactivation OnDisable and stops coroutines.</summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            _activeSelf = value;
            World.ActiveChanged(this, was);
        }

        /// <summary>A sphere with a mesh and a renderer (no collider: no sphere collider is stood in).</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            return new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer));
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array in this stub, unlike Unity, which
            // throws.
            return World.Objects.FindAll(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the [RequireComponent] types first; a Transform type replaces the Transform.</summary>
        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.m_Type0) is null)
                    AddComponent(required.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
                return ReplaceTransform(type);
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour mb && !_asset)
                mb.Wake();
            return component;
        }

        private Transform ReplaceTransform(Type type)
        {
            var old = transform;
            if (type.IsInstanceOfType(old))
                return old;
            var t = (Transform)Activator.CreateInstance(type, true);
            t._gameObject = this;
            t._parent = old._parent;
            t._children = old._children;
            t._localPosition = old._localPosition;
            t._localRotation = old._localRotation;
            t._localScale = old._localScale;
            if (!(t._parent is null))
                t._parent._children[t._parent._children.IndexOf(old)] = t;
            foreach (var child in t._children)
                child._parent = t;
            _components[0] = t;
            old._destroyed = true;
            return t;
        }

        internal Component GetComponent(Type type)
        {
            foreach (var c in _components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
                if (c is T t)
                    return t;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in _components)
                if (c is T t)
                    found.Add(t);
            return found.ToArray();
        }

        /// <summary>Depth first, this object included, active objects only.</summary>
        public T GetComponentInChildren<T>()
        {
            var found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        /// <summary>Depth first, this object included, active objects only.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            if (activeInHierarchy)
                CollectInChildren(found);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found)
        {
            found.AddRange(GetComponents<T>());
            foreach (var child in transform._children)
                if (child._gameObject._activeSelf)
                    child._gameObject.CollectInChildren(found);
        }

        /// <summary>This object, then its parents; active objects only.</summary>
        internal T GetComponentInParent<T>()
        {
            if (!activeInHierarchy)
                return default(T);
            for (var t = transform; !(t is null); t = t._parent)
            {
                var found = t._gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, new object[0], options);
        }

        /// <summary>Calls the method by name on every MonoBehaviour of an active object.</summary>
        internal void SendMessage(string methodName, object[] args, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var c in _components.ToArray())
                    if (c is MonoBehaviour mb && !mb._destroyed)
                        received |= World.Send(mb, methodName, args);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
