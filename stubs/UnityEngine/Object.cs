// Stand-in for UnityEngine.Object (Unity engine): names, Unity's null for destroyed objects, Instantiate, Destroy, finding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal readonly int id = ++lastId;
        internal bool destroyed;
        internal string _name = "";

        public string name
        {
            get => this is Component c && c.go != null ? c.go._name : _name;
            set { if (this is Component c && c.go != null) c.go._name = value; else _name = value; }
        }

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Only the same reference is equal here, while Unity's Equals also counts a destroyed
        /// object as equal to null or to another destroyed object.
        /// </summary>
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, null, Quaternion.identity);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => Clone(original, parent, instantiateInWorldSpace, null, Quaternion.identity);

        public static void Destroy(Object obj) { if (!Dead(obj)) EngineLoop.doomed.Add(obj); }
        public static void Destroy(Object obj, float t) { if (!Dead(obj)) EngineLoop.later.Add((obj, Time.time + t)); }

        // The root leaves the active scene, so SceneManager's root list no longer shows it.
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.go;
            // The root of a child's hierarchy is marked here, while Unity only logs a warning for
            // an object that is not itself a root.
            if (go != null) go.transform.root.go.ddol = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var g in EngineLoop.SceneObjects())
            {
                if (!g.activeInHierarchy) continue;
                if (g is T t) found.Add(t);
                foreach (var c in g.components) if (c is T ct) found.Add(ct);
            }
            return found.ToArray();
        }

        // Clones the whole hierarchy: fresh components, serialized fields copied, inner references pointing at the clones.
        static T Clone<T>(T original, Transform parent, bool worldSpace, Vector3? position, Quaternion rotation) where T : Object
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component)?.go;
            if (source == null)
            {
                var copy = (Object)New(original.GetType());
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            GameObject clone;
            EngineLoop.building++;
            try
            {
                clone = CloneTree(source, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
                clone.name = source.name + "(Clone)";
                Transform t = clone.transform, s = source.transform;
                if (parent != null) t.SetParent(parent, false);
                if (position.HasValue) { t.position = position.Value; t.rotation = rotation; }
                else if (parent == null || worldSpace)
                {
                    t.position = s.position;
                    t.rotation = s.rotation;
                    if (parent != null) t.localScale = Transform.Divide(s.lossyScale, parent.lossyScale);
                }
            }
            finally { EngineLoop.building--; }
            EngineLoop.Activate(clone);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { active = source.active, layer = source.layer, tag = source.tag };
            Transform s = source.transform, t = go.transform;
            map[source] = go;
            map[s] = t;
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            foreach (var c in source.components)
                if (!(c is Transform)) map[c] = go.AddComponent(c.GetType());
            foreach (var child in s.children) CloneTree(child.go, map).transform.SetParent(t, false);
            return go;
        }

        static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static bool EngineBase(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        // Game types copy what Unity serializes (public or [SerializeField]); the engine's own stand-ins copy their whole state.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            if (src is Behaviour b) ((Behaviour)dst)._enabled = b._enabled;
            for (Type t = src.GetType(); !EngineBase(t); t = t.BaseType)
            {
                bool all = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!all && (f.IsInitOnly || !f.IsPublic && !f.IsDefined(typeof(SerializeField)))) continue;
                    object v = Copy(f.GetValue(src), map, all, depth);
                    if (v != Skip) f.SetValue(dst, v);
                }
            }
        }

        static readonly object Skip = new object();

        static object Copy(object v, Dictionary<Object, Object> map, bool all, int depth)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v == null || v is string) return v;
            if (v is Delegate) return Skip;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return v;
            if (v is Array a && a.Rank == 1)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = Copy(a.GetValue(i), map, all, depth + 1); if (e != Skip) r.SetValue(e, i); }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) { var e = Copy(item, map, all, depth + 1); r.Add(e == Skip ? null : e); }
                return r;
            }
            if (all && v is IDictionary d && t.IsGenericType)
            {
                var r = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) r[e.Key] = Copy(e.Value, map, all, depth + 1);
                return r;
            }
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return v;
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true)
            {
                object r = t.IsValueType ? v : New(t);
                CopyFields(v, r, map, depth + 1);
                return r;
            }
            return all ? v : Skip;
        }
    }
}
