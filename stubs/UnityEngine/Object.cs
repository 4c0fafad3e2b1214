// Stand-in for the Unity engine API (UnityEngine.Object), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and converts to
    /// false; Destroy takes effect at the end of the frame.
    /// </summary>
    public class Object
    {
        internal string _name = "";
        internal bool _destroyed;

        /// <summary>A component's name is its GameObject's name.</summary>
        public string name
        {
            get
            {
                var component = this as Component;
                return component is null ? _name : component._gameObject._name;
            }
            set
            {
                var component = this as Component;
                if (component is null)
                    _name = value;
                else
                    component._gameObject._name = value;
            }
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x._destroyed;
            bool yNull = y is null || y._destroyed;
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!(obj is null))
                World.Destroys.Add((obj, Time.time + t));
        }

        /// <summary>Keeps the root GameObject of the target through Application.LoadLevel.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?._gameObject;
            if (go is null)
                return;
            if (!(go.transform._parent is null))
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects.");
                return;
            }
            go._keepOnLoad = true;
        }

        /// <summary>The first component of the type on an active GameObject.</summary>
        public static Object FindObjectOfType(Type type)
        {
            foreach (var component in World.ActiveComponents())
                if (type.IsInstanceOfType(component))
                    return component;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        /// <summary>The components of the type on active GameObjects, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var component in World.ActiveComponents())
                if (component is T t)
                    found.Add(t);
            return found.ToArray();
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        /// <summary>
        /// Copies a GameObject (or a component's GameObject) with its children and components: every
        /// field is copied, arrays, lists and the game's serializable classes are copied too, and
        /// references to objects of the original hierarchy point to their copies. Awake and OnEnable
        /// run on the copy when it is active.
        /// </summary>
        private static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var component = original as Component;
            var go = component is null ? original as GameObject : component._gameObject;
            if (go is null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy._name = original._name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var objects = new List<GameObject>();
            var root = CopyHierarchy(go, map, objects);
            root._name += "(Clone)";
            root.transform._localPosition = place ? position : go.transform.position;
            root.transform._localRotation = place ? rotation : go.transform.rotation;
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component source)
                    CopyFields(source, pair.Value, source.GetType(), map);
            World.Objects.AddRange(objects);
            if (root._activeSelf)
                World.Activate(root);
            return component is null ? root : (Object)map[component];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map, List<GameObject> objects)
        {
            var copy = new GameObject();
            copy._name = source._name;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy._activeSelf = source._activeSelf;
            map[source] = copy;
            objects.Add(copy);
            copy._components.Clear();
            foreach (var c in source._components)
            {
                // The game's scripts start fresh and get only what Unity serializes (CopyFields);
                // the engine's own components keep all their state.
                var cc = IsEngineType(c.GetType()) ? (Component)c.MemberwiseClone() : (Component)Activator.CreateInstance(c.GetType(), true);
                cc._gameObject = copy;
                if (cc is Behaviour b)
                    b._enabled = ((Behaviour)c)._enabled;
                if (cc is MonoBehaviour mb)
                    mb._awoken = mb._started = mb._live = false;
                copy._components.Add(cc);
                map[c] = cc;
            }
            var t = copy.transform;
            t._parent = null;
            t._children = new List<Transform>();
            foreach (var child in source.transform._children)
            {
                var childCopy = CopyHierarchy(child._gameObject, map, objects).transform;
                childCopy._parent = t;
                t._children.Add(childCopy);
            }
            return copy;
        }

        /// <summary>Copies the fields of source into target (they may be the same object), engine bookkeeping excepted.</summary>
        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map)
        {
            for (var t = type; t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || typeof(Transform).IsAssignableFrom(t))
                    continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsEngineType(t) || IsSerialized(f))
                        f.SetValue(target, CopyValue(f.GetValue(source), map));
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            object copy;
            if (value is null || value is Object && !map.ContainsKey(value))
                return value;
            if (map.TryGetValue(value, out copy))
                return copy;
            var type = value.GetType();
            if (value is Array array)
            {
                var a = (Array)array.Clone();
                map[value] = a;
                if (!type.GetElementType().IsValueType)
                    for (int i = 0; i < a.Length; i++)
                        a.SetValue(CopyValue(a.GetValue(i), map), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (var item in (IList)value)
                    list.Add(CopyValue(item, map));
                return list;
            }
            if (value is IDictionary dictionary)
            {
                // The engine's own components (an Animator's parameters, an Animation's states) get
                // state of their own.
                var d = (IDictionary)Activator.CreateInstance(type);
                map[value] = d;
                foreach (DictionaryEntry entry in dictionary)
                    d.Add(entry.Key, CopyValue(entry.Value, map));
                return d;
            }
            if (!IsGameSerializable(type) && !(IsEngineType(type) && type.IsClass && !typeof(Delegate).IsAssignableFrom(type)))
                return value;
            copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            map[value] = copy;
            CopyFields(value, copy, type, map);
            return copy;
        }

        private static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Object).Assembly;
        }

        /// <summary>A field of the game's own that Unity saves with the object: public, not static,
        /// readonly or [NonSerialized], of a type that Unity serializes.</summary>
        private static bool IsSerialized(FieldInfo field)
        {
            return field.IsPublic && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializedType(field.FieldType);
        }

        private static bool IsSerializedType(Type type)
        {
            if (type.IsArray)
                return IsSerializedType(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializedType(type.GetGenericArguments()[0]);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || type.IsValueType && (IsEngineType(type) || type.IsDefined(typeof(SerializableAttribute), false))
                || IsGameSerializable(type);
        }

        /// <summary>A [Serializable] class of the game's own (no framework base class), copied by value as Unity does.</summary>
        private static bool IsGameSerializable(Type type)
        {
            if (!type.IsClass || !type.IsDefined(typeof(SerializableAttribute), false) || typeof(Delegate).IsAssignableFrom(type))
                return false;
            for (var t = type; t != typeof(object); t = t.BaseType)
                if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System"))
                    return false;
            return true;
        }
    }
}
