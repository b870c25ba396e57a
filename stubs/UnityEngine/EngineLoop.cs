// Host-facing driver of the engine stand-in: Step(dt) runs one frame; Quit, Pause, Reset, Prefab, SceneLoaded and input injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static int building, stamp;
        internal static bool quitRequested;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly List<(Object obj, float time)> later = new List<(Object, float)>();
        static HashSet<long> touching = new HashSet<long>();
        static readonly Dictionary<(Type, string), (MethodInfo, int)> methods = new Dictionary<(Type, string), (MethodInfo, int)>();

        public static bool HasQuit { get; private set; }

        // One frame, in Unity's order: Start, Update, animation events, coroutines, LateUpdate, trigger overlaps, end-of-frame coroutines, destroys.
        public static void Step(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            // Not capped: Unity limits deltaTime to Time.maximumDeltaTime, a third of a second by
            // default, however long the frame took.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            // Moves only by dt here and by secondsAway in Pause, whereas Unity reads the real
            // clock.
            Time.realtimeSinceStartup += dt;
            stamp = Time.frameCount * 2;
            Input.Latch();
            foreach (var b in behaviours.ToArray()) if (b.live && !b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in behaviours.ToArray()) if (b.live && b.started) Send(b, "Update");
            // Unity resumes coroutines waiting on null or WaitForSeconds before its internal
            // animation update; here animation advances first.
            Animator.Advance(Time.deltaTime);
            Resume(false);
            foreach (var b in behaviours.ToArray()) if (b.live && b.started) Send(b, "LateUpdate");
            // Unity sends trigger messages in its physics step, after FixedUpdate and before
            // Update; no FixedUpdate runs here.
            Triggers();
            stamp++;
            Resume(true);
            Flush();
            if (quitRequested) Quit();
        }

        // What Application.Quit leads to: OnApplicationQuit to every active behaviour, then PlayerPrefs saved.
        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            // Unity follows OnApplicationQuit with OnDisable and OnDestroy on each object; here
            // nothing is disabled or destroyed.
            foreach (var b in behaviours.ToArray()) if (!b.destroyed && b.go.activeInHierarchy) Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // The app loses focus, or comes back after secondsAway in the background, where no frame ran but the real-time clock went on.
        public static void Pause(bool paused, float secondsAway = 0f)
        {
            if (!paused) Time.realtimeSinceStartup += secondsAway;
            // Only OnApplicationPause is sent; Unity also sends OnApplicationFocus when focus
            // changes.
            foreach (var b in behaviours.ToArray()) if (!b.destroyed && b.go.activeInHierarchy) Send(b, "OnApplicationPause", paused);
        }

        // Destroys every object (OnDisable, OnDestroy), forgets registered resources and restarts the clock, for a fresh scene.
        public static void Reset()
        {
            foreach (var g in roots.ToArray()) Kill(g);
            roots.Clear(); behaviours.Clear(); colliders.Clear(); cameras.Clear(); coroutines.Clear(); doomed.Clear(); later.Clear();
            touching.Clear();
            Animator.playing.Clear();
            Resources.assets.Clear();
            Time.frameCount = 0;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0f;
            Time.timeScale = 1f;
            stamp = 0;
            Input.Clear();
            quitRequested = HasQuit = false;
        }

        // A prefab asset: never awake, updated or found; Instantiate makes live copies of it.
        public static GameObject Prefab(string name, params Type[] components)
        {
            var g = new GameObject(name) { asset = true };
            foreach (var t in components) g.AddComponent(t);
            return g;
        }

        public static void SceneLoaded(string name) => SceneManager.Loaded(name);

        public static void MouseMove(float x, float y) => Input.mousePosition = new Vector3(x, y, 0f);
        public static void MouseButton(int button, bool down) => Input.pending[button] = down;
        public static void KeyPress(KeyCode key) => Input.pendingKeys.Add(key);

        internal static void Register(Component c)
        {
            if (c is Collider col) colliders.Add(col);
            else if (c is Camera cam) cameras.Add(cam);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            var stack = new Stack<GameObject>(roots.Where(g => !g.asset).Reverse());
            while (stack.Count > 0)
            {
                var g = stack.Pop();
                yield return g;
                for (int i = g.transform.children.Count - 1; i >= 0; i--) stack.Push(g.transform.children[i].go);
            }
        }

        internal static GameObject[] SceneRoots() => roots.Where(g => !g.asset && !g.ddol).ToArray();

        internal static void Activate(GameObject go)
        {
            if (building > 0 || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) { if (!go.activeInHierarchy) return; c.Wake(); }
            foreach (var t in go.transform.children.ToArray()) if (t.go.active) Activate(t.go);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                c.Sleep();
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (var t in go.transform.children.ToArray()) Deactivate(t.go);
        }

        // Calls a method by name (private or public, own or inherited) with no argument or one; exceptions are logged.
        internal static bool Send(Object target, string name, object arg = null)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; m.Item1 == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m.Item1 = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && !x.IsGenericMethod && x.GetParameters().Length <= 1);
                methods[(type, name)] = m = (m.Item1, m.Item1?.GetParameters().Length ?? 0);
            }
            if (m.Item1 == null) return false;
            try { m.Item1.Invoke(target, m.Item2 == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static bool Message(GameObject g, string name, object arg)
        {
            bool any = false;
            foreach (var c in g.components.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) any |= Send(mb, name, arg);
            return any;
        }

        static void Resume(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray()) if (!c.done && c.Ready(endOfFrame)) c.Advance();
            coroutines.RemoveAll(c => c.done);
        }

        // OnTriggerEnter goes to both objects when two enabled colliders, one a trigger, start to overlap.
        static void Triggers()
        {
            var live = colliders.Where(c => c.enabled && c.go.activeInHierarchy).ToArray();
            var bounds = live.Select(c => c.bounds).ToArray();
            var now = new HashSet<long>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Unity needs a Rigidbody on at least one of the two for trigger events; this
                    // test needs none.
                    if (!a.isTrigger && !b.isTrigger || ReferenceEquals(a.go, b.go) || !Collider.Overlap(a, bounds[i], b, bounds[j])) continue;
                    long key = (long)Math.Min(a.id, b.id) << 32 | (uint)Math.Max(a.id, b.id);
                    now.Add(key);
                    if (!touching.Contains(key)) entered.Add((a, b));
                }
            touching = now;
            foreach (var (a, b) in entered)
            {
                if (a.destroyed || b.destroyed) continue;
                // Only Enter is sent: unlike Unity, OnTriggerStay and OnTriggerExit never arrive.
                Message(a.go, "OnTriggerEnter", b);
                Message(b.go, "OnTriggerEnter", a);
            }
        }

        static void Flush()
        {
            foreach (var l in later.ToArray()) if (Time.time >= l.time) { later.Remove(l); doomed.Add(l.obj); }
            while (doomed.Count > 0)
            {
                var list = doomed.ToArray();
                doomed.Clear();
                foreach (var o in list) Kill(o);
            }
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) Deactivate(g);
                Bury(g);
                var p = g.transform._parent;
                if (p is null) roots.Remove(g); else p.children.Remove(g.transform);
            }
            else if (o is Component c && !(c is Transform))
            {
                c.Sleep();
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                Unregister(c);
                c.go.components.Remove(c);
            }
            else if (!(o is Component)) o.destroyed = true;
        }

        static void Bury(GameObject g)
        {
            foreach (var c in g.components.ToArray()) Unregister(c);
            g.destroyed = true;
            foreach (var t in g.transform.children.ToArray()) Bury(t.go);
        }

        static void Unregister(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
            c.destroyed = true;
            if (c is MonoBehaviour b) behaviours.Remove(b);
            else if (c is Collider col) colliders.Remove(col);
            else if (c is Camera cam) cameras.Remove(cam);
        }
    }
}
