// A plain stand-in for part of the Unity engine (the frame loop, coroutines, scenes, cloning), not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object wait;
        internal double until;
        internal int frame;
    }

    // The host's side: scenes, frames, and what the screen shows.
    public static class Engine
    {
        internal const float FrameTime = 0.02f;
        const double Epsilon = 1e-6;
        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal sealed class Invocation
        {
            internal readonly MonoBehaviour owner;
            internal readonly string methodName;
            internal readonly double at;
            internal readonly int frame = Engine.frame;
            internal Invocation(MonoBehaviour owner, string methodName, double at) { this.owner = owner; this.methodName = methodName; this.at = at; }
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> unfilled = new List<Component>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> inspectorFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> copiedFields = new Dictionary<Type, FieldInfo[]>();
        static List<(Collider2D a, Collider2D b, bool trigger)> contacts = new List<(Collider2D, Collider2D, bool)>();
        static string pendingScene;
        static AsyncOperation pendingLoad;
        internal static double time, unscaledTime;
        internal static int frame, colliderCount;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void LoadScene(string name)
        {
            Clear();
            if (scenes.TryGetValue(name, out var build)) build();
            else Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered.");
        }

        internal static AsyncOperation RequestScene(string name)
        {
            pendingScene = name;
            return pendingLoad = new AsyncOperation();
        }

        public static void Reset()
        {
            Clear();
            pendingScene = null;
            pendingLoad = null;
            Time.timeScale = 1;
            time = unscaledTime = 0;
            frame = 0;
            Input.ReleaseTouch();
            Random.InitState(0);
        }

        static void Clear()
        {
            foreach (var g in objects)
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
            objects.Clear();
            unfilled.Clear();
            behaviours.Clear();
            colliders.Clear();
            coroutines.Clear();
            invokes.Clear();
            contacts.Clear();
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FrameTime, MidpointRounding.AwayFromZero); i > 0; i--) Step();
        }

        // One frame: fields, Start, FixedUpdate and physics (while time runs), Update, invokes, coroutines, scene load.
        public static void Step()
        {
            frame++;
            time += FrameTime * Time.timeScale;
            unscaledTime += FrameTime;
            FillFields();
            // Awake, OnEnable, LateUpdate and OnDestroy are never called by this stub, unlike
            // Unity. A behaviour only gets Start on the first frame it runs, and FixedUpdate and
            // Update after that.
            foreach (var mb in Behaviours())
                if (!mb.started && Runs(mb))
                {
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, null);
                }
            // FixedUpdate and physics run exactly once per frame whenever timeScale is above zero.
            // Unity runs them from scaled time, so at a timeScale below 1 they run less often than
            // Update there.
            if (Time.timeScale > 0)
            {
                foreach (var mb in Behaviours()) if (mb.started && Runs(mb)) Call(mb, "FixedUpdate");
                StepPhysics();
            }
            foreach (var mb in Behaviours()) if (mb.started && Runs(mb)) Call(mb, "Update");
            foreach (var i in invokes.ToList())
            {
                if (!i.owner) invokes.Remove(i);
                else if (i.frame < frame && time >= i.at - Epsilon && invokes.Remove(i)) Call(i.owner, i.methodName);
            }
            foreach (var c in coroutines.ToList())
            {
                if (!c.done && (!c.owner || !c.owner.gameObject.activeInHierarchy)) c.done = true;
                if (!c.done && Ready(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
            if (pendingScene != null)
            {
                var (name, load) = (pendingScene, pendingLoad);
                pendingScene = null;
                LoadScene(name);
                load.isDone = true;
                load.progress = 1;
            }
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (var mb in Behaviours()) if (Runs(mb)) Call(mb, "OnApplicationPause", paused);
        }

        // Sets a field (any visibility, declared anywhere in the class hierarchy) by name.
        public static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, AllInstance);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new ArgumentException($"{target.GetType().Name} has no field '{field}'");
        }

        public static string DumpScreen()
        {
            var sb = new StringBuilder();
            foreach (var g in objects.Where(o => o.transform.parent == null).ToList()) Dump(g, sb);
            return sb.ToString();
        }

        static void Dump(GameObject g, StringBuilder sb)
        {
            if (!g.activeSelf) return;
            var ci = CultureInfo.InvariantCulture;
            foreach (var c in g.components)
            {
                if (c is UI.Text text && text.enabled) sb.Append($"Text {g.name}: {text.text}\n");
                else if (c is UI.Image image && image.enabled)
                    sb.Append(string.Format(ci, "Image {0} {1} fill={2:0.00}\n", g.name, image.sprite ? image.sprite.name : "-", image.fillAmount));
                else if (c is SpriteRenderer sr && sr.enabled)
                {
                    var p = g.transform.position;
                    sb.Append(string.Format(ci, "Sprite {0} {1} ({2:0.00}, {3:0.00})\n", g.name, sr.sprite ? sr.sprite.name : "-", p.x, p.y));
                }
            }
            foreach (var child in g.transform.children.ToList()) Dump(child.gameObject, sb);
        }

        // ---- objects

        internal static IEnumerable<Component> ActiveComponents() =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components);

        internal static void Added(Component c)
        {
            unfilled.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c is Collider2D collider) { collider.id = ++colliderCount; colliders.Add(collider); }
        }

        static List<MonoBehaviour> Behaviours()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.ToList();
        }

        static bool Runs(Behaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        internal static void DestroyTree(GameObject g, bool detach)
        {
            if (detach) g.transform.SetParent(null, false);
            foreach (var child in g.transform.children.ToList()) DestroyTree(child.gameObject, false);
            g.destroyed = true;
            foreach (var c in g.components) c.destroyed = true;
            objects.Remove(g);
        }

        // Instantiate: a new tree of objects and components, Inspector fields copied, references into the tree remapped.
        internal static Object Clone(Object original)
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", AllInstance).Invoke(original, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var root = CloneTree(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
                foreach (var f in CopiedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(source.name) { layer = source.layer, active = source.active };
            var t = g.transform;
            t.SetParent(parent, false);
            t.localPosition = source.transform.localPosition;
            t.localScale = source.transform.localScale;
            t.localRotation = source.transform.localRotation;
            map[source] = g;
            map[source.transform] = t;
            foreach (var c in source.components.Skip(1))
            {
                var copy = g.AddComponent(c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, t, map, pairs);
            return g;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a when a.Rank == 1:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
                default:
                    return value;
            }
        }

        // The game's Inspector fields: public or [SerializeField], declared in the game's classes.
        static FieldInfo[] InspectorFields(Type type)
        {
            if (!inspectorFields.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                    list.AddRange(t.GetFields(AllInstance).Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField)))));
                inspectorFields[type] = fields = list.ToArray();
            }
            return fields;
        }

        // What a clone copies: the Inspector fields of the game's classes (of serializable kinds), and all the
        // state of the stand-in's own components (Behaviour.enabled, a renderer's sprite, a collider's radius...).
        static FieldInfo[] CopiedFields(Type type)
        {
            if (!copiedFields.TryGetValue(type, out var fields))
            {
                var list = InspectorFields(type).Where(f => Copyable(f.FieldType)).ToList();
                for (var t = type; t != typeof(Component); t = t.BaseType)
                    if (t.Assembly == typeof(Engine).Assembly && t != typeof(MonoBehaviour))
                        list.AddRange(t.GetFields(AllInstance).Where(f => !f.IsDefined(typeof(NonSerializedAttribute))));
                copiedFields[type] = fields = list.ToArray();
            }
            return fields;
        }

        /// <summary>
        /// A field whose type is a plain class other than string, Object, an array or a List is
        /// never copied here, so the clone keeps that field's initial value. Unity's Instantiate
        /// copies fields of [Serializable] classes.
        /// </summary>
        static bool Copyable(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || t.IsArray && t.GetArrayRank() == 1 && Copyable(t.GetElementType())
            || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Copyable(t.GetGenericArguments()[0]);

        // Every null Inspector reference gets a blank object named after its field, as an editor scene has them wired.
        static void FillFields()
        {
            // In Unity, an Inspector reference that nobody assigned stays null. This stub instead
            // fills each such field, and each null slot of an array field, with a blank object.
            // Null items in a List field are not filled.
            while (unfilled.Count > 0)
            {
                var batch = unfilled.ToList();
                unfilled.Clear();
                foreach (var c in batch.Where(c => !c.destroyed))
                {
                    foreach (var f in InspectorFields(c.GetType()))
                    {
                        if (f.FieldType.IsArray && Blankable(f.FieldType.GetElementType()) && f.GetValue(c) is Array a)
                        {
                            for (int i = 0; i < a.Length; i++)
                                if (a.GetValue(i) == null) a.SetValue(Blank(c, f.FieldType.GetElementType(), $"{f.Name}[{i}]"), i);
                        }
                        else if (Blankable(f.FieldType) && f.GetValue(c) == null) f.SetValue(c, Blank(c, f.FieldType, f.Name));
                    }
                }
            }
        }

        static bool Blankable(Type t) => t == typeof(GameObject) || t == typeof(Sprite) || t == typeof(AudioClip)
            || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

        static object Blank(Component owner, Type type, string name)
        {
            if (type == typeof(Sprite)) return new Sprite { name = name };
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            var g = new GameObject(name);
            g.transform.SetParent(owner.transform, false);
            return type == typeof(GameObject) ? g : type == typeof(Transform) ? g.transform : (object)g.AddComponent(type);
        }

        // ---- messages

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name, argCount), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(AllInstance).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
            return methods[(type, name, argCount)] = m;
        }

        static object Call(MonoBehaviour target, string name, params object[] args)
        {
            var m = FindMethod(target.GetType(), name, args.Length);
            try { return m?.Invoke(target, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
        }

        static void LogException(Exception e) => Debug.LogError(e);

        // ---- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogWarning($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (var c in coroutines)
                if (c.owner == (object)owner && (methodName == null || c.methodName == methodName)) c.done = true;
        }

        internal static void StopCoroutinesIn(GameObject g)
        {
            foreach (var c in coroutines)
                for (var t = c.owner.transform; t != null && !c.done; t = t.parent)
                    if (t.gameObject == (object)g) c.done = true;
        }

        static void Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { Finish(c); return; }
            }
            catch (Exception e) { LogException(e); Finish(c); return; }
            var wait = c.routine.Current;
            if (wait is IEnumerator nested) wait = StartCoroutine(c.owner, nested, null);
            c.wait = wait;
            c.frame = frame;
            c.until = wait is WaitForSeconds w ? time + w.seconds : wait is WaitForSecondsRealtime r ? unscaledTime + r.seconds : 0;
        }

        // A routine waiting for this one goes on in the same frame.
        static void Finish(Coroutine c)
        {
            c.done = true;
            foreach (var waiting in coroutines.Where(w => w.wait == c && !w.done && w.frame < frame).ToList())
                if (waiting.owner && waiting.owner.gameObject.activeInHierarchy) Advance(waiting);
        }

        // Never in the frame that yielded; then as the yielded instruction says.
        static bool Ready(Coroutine c)
        {
            if (c.frame >= frame) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return time >= c.until - Epsilon;
                case WaitForSecondsRealtime _: return unscaledTime >= c.until - Epsilon;
                case Coroutine nested: return nested.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // ---- physics: pairs that begin or stop overlapping get Enter and Exit messages.

        static void StepPhysics()
        {
            colliders.RemoveAll(c => c.destroyed);
            // Sorted by left edge, so each collider is tested only against those that begin before its right edge.
            var live = colliders.Where(c => c.live).Select(c => (collider: c, body: c.attachedRigidbody, center: c.center))
                .OrderBy(x => x.center.x - x.collider.halfWidth).ToList();
            var now = new List<(Collider2D a, Collider2D b, bool trigger)>();
            for (int i = 0; i < live.Count; i++)
            {
                var (a, ba, ca) = live[i];
                for (int j = i + 1; j < live.Count && live[j].center.x - live[j].collider.halfWidth <= ca.x + a.halfWidth; j++)
                {
                    var (b, bb, cb) = live[j];
                    if (a.gameObject == (object)b.gameObject || (ba is null && bb is null) || ba == (object)bb) continue;
                    if (Physics2D.Overlap(a, ca, b, cb)) now.Add(a.id < b.id ? (a, b, a.isTrigger || b.isTrigger) : (b, a, a.isTrigger || b.isTrigger));
                }
            }
            var nowPairs = new HashSet<(Collider2D, Collider2D)>(now.Select(p => (p.a, p.b)));
            var oldPairs = new HashSet<(Collider2D, Collider2D)>(contacts.Select(p => (p.a, p.b)));
            var old = contacts;
            contacts = now;
            // Only Enter and Exit messages are sent. Unity also sends OnTriggerStay2D and
            // OnCollisionStay2D for each pair that keeps overlapping, which this stub never does.
            foreach (var p in old.Where(p => !nowPairs.Contains((p.a, p.b))))
                Contact(p.a, p.b, p.trigger ? "OnTriggerExit2D" : "OnCollisionExit2D", p.trigger);
            foreach (var p in now.Where(p => !oldPairs.Contains((p.a, p.b))))
                Contact(p.a, p.b, p.trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", p.trigger);
        }

        static void Contact(Collider2D a, Collider2D b, string message, bool trigger)
        {
            Send(a, b, message, trigger);
            Send(b, a, message, trigger);
        }

        static void Send(Collider2D to, Collider2D other, string message, bool trigger)
        {
            if (!to.gameObject || !to.gameObject.activeInHierarchy) return;
            object arg = trigger ? (object)other : new Collision2D { gameObject = other.gameObject, collider = other };
            foreach (var mb in to.gameObject.components.OfType<MonoBehaviour>().ToList()) Call(mb, message, arg);
        }
    }
}
