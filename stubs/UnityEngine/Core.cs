// Stand-in of the Unity engine: the object and component model, the lifecycle messages,
// coroutines, Invoke and the frame runner that the host and the tests drive (StandIn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other ? this == other : (o == null && destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Gives just the name, unlike Unity, which adds the type in parentheses.
        /// </summary>
        public override string ToString() { return name; }

        public static Object Instantiate(Object original) { return StandIn.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return StandIn.Clone(original, position, rotation); }
        public static void Destroy(Object obj, float t = 0f) { StandIn.Destroy(obj, t); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of the object's tree, unlike Unity, which applies DontDestroyOnLoad
            // only to root objects and logs a warning for the others.
            if (go != null) go.transform.root.gameObject.persistent = true;
        }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type)
        {
            return StandIn.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components)
                .Where(c => type.IsInstanceOfType(c)).Cast<Object>().ToArray();
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true, persistent;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            StandIn.objects.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelf_; } }
        public bool activeInHierarchy { get { return !destroyed && activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (value == activeSelf_) return;
            var before = StandIn.Behaviours(this).Where(b => b.gameObject.activeInHierarchy).ToList();
            activeSelf_ = value;
            if (value) StandIn.Wake(this);
            else foreach (var b in before) StandIn.Disable(b);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            if (!StandIn.loading && activeInHierarchy && c is Behaviour b) StandIn.Awaken(b);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array here, unlike Unity, which throws.
            return StandIn.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        /// <summary>
        /// A message that no component handles is dropped silently, unlike Unity, whose SendMessage
        /// logs an error by default.
        /// </summary>
        public void SendMessage(string methodName) { StandIn.Call(this, methodName); }
        public void SendMessage(string methodName, object value) { StandIn.Call(this, methodName, value); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
        public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
    }

    public class Behaviour : Component
    {
        bool enabled_ = true;
        internal bool awoken, started, onEnabled;
        public bool enabled
        {
            get { return enabled_; }
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                if (!awoken || !gameObject.activeInHierarchy || !(this is MonoBehaviour)) return;
                if (value) StandIn.Enable(this); else StandIn.Disable(this);
            }
        }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal object waiting;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            StandIn.Step(co);
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines) co.done = true;
            coroutines.Clear();
        }

        public void Invoke(string methodName, float time) { StandIn.invokes.Add(new StandIn.Pending(this, methodName, Time.time + time)); }
        public void CancelInvoke(string methodName) { StandIn.invokes.RemoveAll(p => p.target == this && p.method == methodName); }
        public static void print(object message) { Debug.Log(message); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    /// <summary>
    /// The engine's loop, driven by the host and the tests: scenes, frames, game time and the
    /// messages the engine sends to the scripts. Everything the stand-in prints goes through Output.
    /// </summary>
    public static class StandIn
    {
        internal class Pending
        {
            public readonly MonoBehaviour target; public readonly string method; public readonly float time;
            public Pending(MonoBehaviour target, string method, float time) { this.target = target; this.method = method; this.time = time; }
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Pending> invokes = new List<Pending>();
        internal static readonly List<(float time, Action action)> timers = new List<(float, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        internal static bool loading;
        static string pendingScene;

        /// <summary>Where printed lines go (logs, sounds, triggers, URLs, ads, scenes).</summary>
        public static Action<string> Output = Console.WriteLine;
        /// <summary>Builds a scene's objects; set by the host. Called between BeginScene and EndScene.</summary>
        public static Action<string> SceneBuilder;
        public static string CurrentScene { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static float FrameTime = 0.05f;
        /// <summary>Game time adds up in floats: a timer due within this much of now is due.</summary>
        const float Epsilon = 0.001f;

        public static void Print(string line) { Output?.Invoke(line); }

        /// <summary>Objects made until EndScene get their Awake and OnEnable at EndScene, as a loaded scene's do.</summary>
        public static void BeginScene() { loading = true; }

        public static void EndScene()
        {
            loading = false;
            foreach (var go in objects.ToList()) if (go.activeInHierarchy && go.transform.parent == null) Wake(go);
        }

        /// <summary>Unloads every object not kept by DontDestroyOnLoad and builds the named scene.</summary>
        public static void LoadScene(string name)
        {
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.persistent).ToList()) DestroyNow(go);
            destroys.Clear();
            CurrentScene = name;
            Print("[scene] " + name);
            BeginScene();
            try { SceneBuilder?.Invoke(name); }
            finally { EndScene(); }
        }

        internal static void RequestScene(string name) { pendingScene = name; }

        /// <summary>Takes an object tree out of the scene, as a prefab asset: never updated, only instantiated.</summary>
        public static GameObject Prefab(GameObject go)
        {
            foreach (var t in go.transform.SelfAndDescendants()) objects.Remove(t.gameObject);
            return go;
        }

        /// <summary>Clears every object and timer: a fresh engine, for a new run in the same process.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList())
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear(); invokes.Clear(); destroys.Clear(); timers.Clear();
            pendingScene = null; CurrentScene = null; QuitRequested = false;
            Time.time = 0; Input.Clear(); GUI.Clear();
        }

        /// <summary>Runs one frame: Start, Update, timers, coroutines, OnGUI, destroys, a scene load.</summary>
        public static void RunFrame()
        {
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            foreach (var b in LiveBehaviours())
                if (!b.started && b.gameObject.activeInHierarchy && b.enabled) { b.started = true; Call(b, "Start"); }
            // Each frame sends only Start, Update and OnGUI, with no FixedUpdate or LateUpdate,
            // unlike Unity.
            foreach (var b in LiveBehaviours())
                if (b.gameObject.activeInHierarchy && b.enabled) Call(b, "Update");
            foreach (var p in invokes.Where(p => p.time <= Time.time + Epsilon).OrderBy(p => p.time).ToList())
            {
                if (!invokes.Remove(p)) continue;
                if (!p.target.destroyed) Call(p.target, p.method);
            }
            foreach (var t in timers.Where(t => t.time <= Time.time + Epsilon).ToList()) { timers.Remove(t); t.action(); }
            foreach (var b in LiveBehaviours().OfType<MonoBehaviour>())
                foreach (var co in b.coroutines.ToList())
                    if (!co.done && Ready(co)) Step(co);
            foreach (var b in LiveBehaviours())
                if (b.gameObject.activeInHierarchy && b.enabled) Call(b, "OnGUI");
            GUI.EndFrame();
            foreach (var d in destroys.Where(d => d.time <= Time.time).ToList()) { destroys.Remove(d); DestroyNow(d.obj); }
            Input.EndFrame();
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadScene(s); }
        }

        /// <summary>Runs frames until the given game seconds have passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds - FrameTime / 2;
            do RunFrame(); while (Time.time < end && !QuitRequested);
        }

        static List<Behaviour> LiveBehaviours()
        {
            return objects.ToList().SelectMany(g => g.components.OfType<Behaviour>().ToList()).Where(b => !b.destroyed && b.awoken).ToList();
        }

        internal static IEnumerable<Behaviour> Behaviours(GameObject go)
        {
            return go.transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<Behaviour>()).ToList();
        }

        internal static void Wake(GameObject go)
        {
            foreach (var b in Behaviours(go).ToList())
                if (b.gameObject.activeInHierarchy && !b.destroyed)
                {
                    if (!b.awoken) Awaken(b);
                    else if (b.enabled) Enable(b);
                }
        }

        internal static void Awaken(Behaviour b)
        {
            b.awoken = true;
            Call(b, "Awake");
            if (b.enabled && b.gameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b.onEnabled) return;
            b.onEnabled = true;
            Call(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.onEnabled) return;
            b.onEnabled = false;
            Call(b, "OnDisable");
            if (b is MonoBehaviour m && !b.gameObject.activeInHierarchy) m.StopAllCoroutines();
        }

        internal static void Call(object target, string method, object value = null)
        {
            if (target is GameObject go)
            {
                foreach (var c in go.components.ToList()) Call(c, method, value);
                return;
            }
            var key = (target.GetType(), method + (value == null ? "" : ":" + value.GetType().Name));
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = FindMethod(target.GetType(), method, value == null ? Type.EmptyTypes : new[] { value.GetType() });
            if (m == null) return;
            try { var r = m.Invoke(target, value == null ? null : new[] { value }); if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        static MethodInfo FindMethod(Type type, string method, Type[] parameters)
        {
            for (; type != null; type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Quit()
        {
            foreach (var b in LiveBehaviours()) Call(b, "OnApplicationQuit");
            QuitRequested = true;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waiting)
            {
                case float until: return Time.time + Epsilon >= until;
                case Coroutine inner: return inner.done;
                case WWW www: return www.isDone;
                default: return true;
            }
        }

        /// <summary>Resumes a coroutine until its next yield.</summary>
        internal static void Step(Coroutine co)
        {
            co.waiting = null;
            while (co.stack.Count > 0 && !co.done)
            {
                bool more;
                var top = co.stack.Peek();
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.stack.Clear(); break; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) co.waiting = Time.time + w.seconds;
                else if (y is Coroutine c) { if (c.done) continue; co.waiting = c; }
                else if (y is WWW www) { if (www.isDone) continue; co.waiting = www; }
                else co.waiting = null;
                return;
            }
            co.done = true;
            co.owner.coroutines.Remove(co);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            destroys.Add((obj, Time.time + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Component c && !(obj is Transform))
            {
                if (c is Behaviour b) { Disable(b); if (b.awoken) Call(b, "OnDestroy"); }
                if (c is MonoBehaviour m) m.StopAllCoroutines();
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                invokes.RemoveAll(p => p.target == c);
                return;
            }
            // A Transform destroys its whole GameObject here, unlike Unity, which refuses to
            // destroy a Transform and logs an error.
            var go = obj as GameObject ?? (obj as Transform)?.gameObject;
            if (go == null) { obj.destroyed = true; return; }
            var all = go.transform.SelfAndDescendants().ToList();
            foreach (var b in all.SelectMany(t => t.gameObject.components.OfType<Behaviour>()).ToList())
            {
                Disable(b);
                if (b.awoken) Call(b, "OnDestroy");
                if (b is MonoBehaviour m) m.StopAllCoroutines();
                invokes.RemoveAll(p => p.target == b);
            }
            go.transform.SetParent(null);
            foreach (var t in all)
            {
                t.gameObject.destroyed = true;
                foreach (var comp in t.gameObject.components) comp.destroyed = true;
                objects.Remove(t.gameObject);
            }
        }

        /// <summary>Instantiate: copies a GameObject tree with its components, re-pointing references inside the tree.</summary>
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>();
            var copy = CopyTree(source.transform, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            if (position.HasValue) copy.position = position.Value;
            if (rotation.HasValue) copy.rotation = rotation.Value;
            if (!loading && copy.gameObject.activeInHierarchy)
                Wake(copy.gameObject);
            return original is Component ? (Object)map[original] : copy.gameObject;
        }

        static Transform CopyTree(Transform t, Dictionary<object, object> map)
        {
            var go = new GameObject(t.gameObject.name + (t.parent == null ? "(Clone)" : "")) { tag = t.gameObject.tag, layer = t.gameObject.layer };
            go.activeSelf_ = t.gameObject.activeSelf_;
            map[t.gameObject] = go;
            map[t] = go.transform;
            bool wasLoading = loading;
            loading = true;
            foreach (var c in t.gameObject.components.Skip(1))
                map[c] = go.AddComponent(c.GetType());
            loading = wasLoading;
            foreach (var child in t.children)
            {
                var cc = CopyTree(child, map);
                cc.parent_ = go.transform;
                go.transform.children.Add(cc);
            }
            return go.transform;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            // Every instance field is copied, including private and unserialized ones, except
            // those skipped below, unlike Unity, whose Instantiate copies only serialized fields
            // and leaves the rest as a new component starts.
            for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "<gameObject>k__BackingField" || f.Name == "children" || f.Name == "parent_" || f.Name == "coroutines") continue;
                    if (f.FieldType.IsSubclassOf(typeof(Delegate))) continue;
                    if (type == typeof(Behaviour) && f.Name != "enabled_") continue;
                    var v = f.GetValue(from);
                    if (v != null && map.TryGetValue(v, out var mapped)) v = mapped;
                    else if (v is Array a && a.GetType().GetElementType().IsSubclassOf(typeof(Object)))
                    {
                        var arr = (Array)a.Clone();
                        for (int i = 0; i < arr.Length; i++) { var e = arr.GetValue(i); if (e != null && map.TryGetValue(e, out var m)) arr.SetValue(m, i); }
                        v = arr;
                    }
                    else if (v is ICloneable && !(v is string) && !(v is Array)) v = ((ICloneable)v).Clone();
                    // Listeners added at run time stay with the original, as in Unity: a clone's events start empty.
                    else if (v is Events.UnityEventBase) v = Activator.CreateInstance(v.GetType());
                    f.SetValue(to, v);
                }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Game time moves only by the fixed FrameTime step on each RunFrame, unlike Unity, where
        /// it follows the real length of each frame.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }
}
