// Stand-in for the Unity engine's GameObject (component list, hierarchy, active state): plain working replacement, not the real engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>Every live GameObject in creation order (the frame loop and FindObjectsOfType walk it).</summary>
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(new Transform());
            Live.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        /// <summary>
        /// Any string is taken as a tag in this stub, while Unity throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            ChangeActive(transform, () => _activeSelf = value);
        }

        /// <summary>Runs a change and then sends Awake/OnEnable/OnDisable to whatever it turned on or off under root.</summary>
        internal static void ChangeActive(Transform root, Action change)
        {
            var before = new List<(GameObject go, bool active)>();
            Walk(root, t => before.Add((t.gameObject, t.gameObject.activeInHierarchy)));
            change();
            foreach (var (go, was) in before)
            {
                if (go._destroyed || go.activeInHierarchy == was) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c._destroyed) continue;
                    if (!was) { go.Wake(c); }
                    else if (c._awoken && c.Enabled) c.Call("OnDisable");
                }
            }
        }
        private static void Walk(Transform t, Action<Transform> visit)
        {
            visit(t);
            foreach (Transform child in t.children.ToArray()) Walk(child, visit);
        }

        /// <summary>Awake on first activation, then OnEnable if enabled.</summary>
        private void Wake(Component c)
        {
            if (!activeInHierarchy || c._destroyed) return;
            if (!c._awoken) { c._awoken = true; c.Call("Awake"); }
            if (!c._destroyed && c.Enabled && activeInHierarchy) c.Call("OnEnable");
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) { transform = t; components.Insert(0, t); }
            else components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                // A RectTransform takes the place of the plain Transform, keeping its place in the hierarchy.
                var replacement = (Transform)Activator.CreateInstance(type);
                Transform old = transform;
                replacement.CopyPlacement(old);
                components.Remove(old);
                old._destroyed = true;
                Attach(replacement);
                return replacement;
            }
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (c is Canvas || c.GetType().Namespace == "UnityEngine.UI" || c is UI.Graphic) AddComponent(typeof(RectTransform));
            Wake(c);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            // This stub throws here, while Unity logs an error and leaves the Transform in place.
            if (c is Transform) throw new InvalidOperationException("Can't destroy Transform component of '" + name + "'.");
            Dispose(c);
            components.Remove(c);
        }
        private void Dispose(Component c)
        {
            if (c._destroyed) return;
            if (c._awoken && c.Enabled && activeInHierarchy) c.Call("OnDisable");
            if (c._awoken) c.Call("OnDestroy");
            c._destroyed = true;
        }

        internal void DestroyAll()
        {
            if (_destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyAll();
            foreach (Component c in components.ToArray().Reverse()) Dispose(c);
            transform.Detach();
            _destroyed = true;
            components.Clear();
            Live.Remove(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }
        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.components.OfType<T>());
            return found.ToArray();
        }

        /// <summary>Copies a hierarchy: components field by field, references inside it pointed at the copies.</summary>
        internal static GameObject Clone(GameObject source, Transform parent, bool worldPositionStays, Action<Transform> place)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (Object copy in map.Values)
                if (copy is Component c) Remap(c, map);
            root.transform.SetParent(parent, worldPositionStays);
            place?.Invoke(root.transform);
            // Awake/OnEnable as the copies come alive.
            root._activeSelf = false;
            ChangeActive(root.transform, () => root._activeSelf = source._activeSelf);
            return root;
        }
        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = (GameObject)source.CopyFields();
            go.components = new List<Component>();
            go._activeSelf = false;
            map[source] = go;
            Live.Add(go);
            foreach (Component c in source.components)
            {
                var copy = (Component)c.CopyFields();
                copy._awoken = copy._started = false;
                copy.AfterCopy();
                go.Attach(copy);
                map[c] = copy;
            }
            go._activeSelf = source._activeSelf;
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }
        private static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name.Contains("<gameObject>") || f.FieldType.IsValueType) continue;
                    object value = f.GetValue(c);
                    // Only fields that hold an Object directly are pointed at the copies, so
                    // references kept in arrays or lists still name the originals, while Unity's
                    // Instantiate remaps those as well; every UnityEvent field also gets a fresh
                    // empty event, dropping the listeners saved on the source, which Unity keeps.
                    if (value is Object o && map.TryGetValue(o, out Object copy)) f.SetValue(c, copy);
                    else if (value is Events.UnityEventBase e) f.SetValue(c, Activator.CreateInstance(e.GetType()));
                }
        }
    }
}
