// Stand-in for UnityEngine.GameObject (Unity engine): activity, components, messages and finding by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, asset, ddol;
        /// <summary>
        /// Any number is accepted as the layer here, while Unity logs an error for a layer outside
        /// 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform { go = this };
            this.components.Add(transform);
            EngineLoop.roots.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public bool activeSelf => active;
        // Prefab assets (EngineLoop.Prefab) are never active in the hierarchy.
        public bool activeInHierarchy => active && !destroyed && (transform._parent is null ? !asset : transform._parent.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was == activeInHierarchy) return;
            if (value) EngineLoop.Activate(this); else EngineLoop.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && !components.Any(r.m_Type0.IsInstanceOfType)) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            EngineLoop.Register(c);
            if (EngineLoop.building == 0 && activeInHierarchy) c.Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            // A T that is neither a component nor an interface gives the default here, where Unity
            // throws.
            foreach (var c in components) if (c is T t) return t;
            return default;
        }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        // The object itself is always searched; its inactive children only with includeInactive.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive, true);
            return list.ToArray();
        }
        static void Collect<T>(GameObject g, List<T> list, bool inactive, bool self = false)
        {
            if (!self && !inactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (c is T t) list.Add(t);
            foreach (var child in g.transform.children) Collect(child.go, list, inactive);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t._parent)
                if (t.go.activeInHierarchy) foreach (var c in t.go.components) if (c is T found) return found;
            return default;
        }

        public void SendMessage(string methodName, object value = null)
        {
            if (!EngineLoop.Message(this, methodName, value)) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// Only the name is compared here, while Unity reads a name with a slash as a path through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => EngineLoop.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
    }
}
