// Stand-in for the Unity engine's Object, Component, Behaviour and MonoBehaviour: plain working replacement, not the real engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private int _id = ++_nextId;
        internal bool _destroyed;
        private string _name = "";

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _id;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Destroys at once (the real engine waits for the end of the frame).</summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);
        /// <summary>
        /// The delay is ignored, so the object is destroyed at once. Unity waits the given number
        /// of seconds first.
        /// </summary>
        public static void Destroy(Object obj, float delay) => DestroyImmediate(obj);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyAll();
            else if (obj is Component c) c.gameObject?.RemoveComponent(c);
            else obj._destroyed = true;
        }
        /// <summary>
        /// This is empty here. In Unity it marks the object so that loading a new scene does not
        /// destroy it.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>A field-by-field copy with a fresh id.</summary>
        internal Object CopyFields()
        {
            var copy = (Object)MemberwiseClone();
            copy._id = ++_nextId;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object => (T)Instantiate(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate(original, null, false, t => { t.position = position; t.rotation = rotation; });

        private static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Action<Transform> place)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // This is a shallow field copy, so reference fields such as lists and arrays stay
                // shared with the original. Unity's Instantiate of such an object, for example a
                // ScriptableObject, copies its serialized fields into new lists and arrays.
                Object copy = original.CopyFields();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject clone = GameObject.Clone(source, parent, worldPositionStays, place);
            if (original is GameObject) return clone;
            return clone.components[source.components.IndexOf((Component)original)];
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                found.AddRange(go.components.OfType<T>());
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool _awoken, _started;
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject?.name; set { if (gameObject != null) gameObject.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        /// <summary>Calls a private or public no-argument instance method by name, if the type has one.</summary>
        internal void Call(string method)
        {
            MethodInfo m = Find(GetType(), method);
            if (m == null) return;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) when (e.InnerException != null) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static MethodInfo Find(Type type, string method)
        {
            if (Methods.TryGetValue((type, method), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null && t != typeof(Component); t = t.BaseType)
                found = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Methods[(type, method)] = found;
        }
        /// <summary>Undoes sharing that a field copy made (Instantiate).</summary>
        internal virtual void AfterCopy() { }
        internal bool Enabled => !(this is Behaviour b) || b.enabled;
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_awoken && !_destroyed && gameObject != null && gameObject.activeInHierarchy) Call(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }
}
