// Stand-in for the Unity engine (not the real engine): the internal core — object registry, messages,
// the frame loop, coroutines, destruction, triggers, level loading and RPC delivery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Holds all the simulated engine state in static fields and advances it one step per Frame(dt)
    /// call. Each step sends Awake, Start and Update to behaviours by reflection, then advances
    /// coroutines, checks trigger overlaps, runs queued destroys and loads a requested level.
    /// Objects register in a list kept in creation order. Most passes walk a snapshot of that list,
    /// so objects created or destroyed during a pass do not disturb it. Reset marks every
    /// registered object destroyed and puts the state fields back to their start values.
    /// </summary>
    internal static class Engine
    {
        internal const int RandomSeed = 12345;
        const double TimeEpsilon = 1e-5;

        // ---- state (Reset puts every field back to these values) ----
        static readonly List<Object> all = new List<Object>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        internal static double clock;
        internal static float deltaTime;
        internal static int frameCount;
        internal static System.Random random = new System.Random(RandomSeed);
        internal static bool isPlaying = true;
        internal static bool isEditor = true;
        internal static bool runInBackground;
        internal static int screenWidth = 1024;
        internal static int screenHeight = 768;
        internal static bool lockCursor;
        internal static Vector3 mousePosition;
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly HashSet<int> mouseButtons = new HashSet<int>();
        internal static readonly List<KeyValuePair<string, Action>> levels = new List<KeyValuePair<string, Action>>();
        internal static string pendingLevel;
        internal static readonly List<string> log = new List<string>();
        internal static readonly List<SentRPC> outbox = new List<SentRPC>();
        internal static string[] registration;

        internal enum Role { None, Server, Client }
        internal static Role role;
        internal static NetworkPlayer clientPlayer = new NetworkPlayer(1);
        internal static readonly List<NetworkPlayer> remotePlayers = new List<NetworkPlayer>();
        internal static int nextRemotePlayer = 1;
        internal static readonly Dictionary<NetworkPlayer, int> pings = new Dictionary<NetworkPlayer, int>();
        static int nextViewId = 1;

        static readonly List<Routine> routines = new List<Routine>();
        static HashSet<(Collider, Collider)> overlapping = new HashSet<(Collider, Collider)>(PairComparer.Instance);

        internal static void Reset()
        {
            foreach (var o in all)
                o.destroyed = true;
            all.Clear();
            pendingDestroy.Clear();
            routines.Clear();
            overlapping.Clear();
            clock = 0;
            deltaTime = 0;
            frameCount = 0;
            random = new System.Random(RandomSeed);
            isPlaying = true;
            isEditor = true;
            runInBackground = false;
            screenWidth = 1024;
            screenHeight = 768;
            lockCursor = false;
            mousePosition = Vector3.zero;
            axes.Clear();
            keys.Clear();
            mouseButtons.Clear();
            levels.Clear();
            pendingLevel = null;
            log.Clear();
            outbox.Clear();
            registration = null;
            role = Role.None;
            clientPlayer = new NetworkPlayer(1);
            remotePlayers.Clear();
            nextRemotePlayer = 1;
            pings.Clear();
            nextViewId = 1;
        }

        // ---- registry ----

        internal static void Register(Object o)
        {
            all.Add(o);
        }

        static void Unregister(Object o)
        {
            for (int i = all.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals(all[i], o))
                {
                    all.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>A copy of the live objects, in creation order.</summary>
        internal static Object[] Snapshot()
        {
            return all.ToArray();
        }

        /// <summary>A live, active GameObject in the scene (not a prefab).</summary>
        internal static bool IsLiveInScene(GameObject go)
        {
            return !ReferenceEquals(go, null) && !go.destroyed && !go.isAsset && go.activeInHierarchy;
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

        /// <summary>Instance methods of that name on the type and its bases (any visibility), most derived first.</summary>
        static MethodInfo[] Methods(Type type, string name)
        {
            MethodInfo[] found;
            if (methodCache.TryGetValue((type, name), out found))
                return found;
            var list = new List<MethodInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == name && !m.IsGenericMethodDefinition)
                        list.Add(m);
            found = list.ToArray();
            methodCache[(type, name)] = found;
            return found;
        }

        static bool Fits(ParameterInfo[] ps, object[] args)
        {
            if (ps.Length != args.Length)
                return false;
            for (int i = 0; i < ps.Length; i++)
            {
                var pt = ps[i].ParameterType;
                if (args[i] == null ? pt.IsValueType && Nullable.GetUnderlyingType(pt) == null : !pt.IsInstanceOfType(args[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Calls the message method of that name on target: one whose parameters fit args, else one without
        /// parameters. An exception it throws is logged (as the engine does) and does not reach the sender.
        /// </summary>
        internal static bool Send(object target, string message, params object[] args)
        {
            args = args ?? new object[0];
            MethodInfo method = null;
            var methods = Methods(target.GetType(), message);
            foreach (var m in methods)
                if (Fits(m.GetParameters(), args)) { method = m; break; }
            if (method == null)
                foreach (var m in methods)
                    if (m.GetParameters().Length == 0) { method = m; break; }
            if (method == null)
                return false;
            Invoke(method, target, method.GetParameters().Length == 0 ? null : args);
            return true;
        }

        static void Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
        }

        internal static void LogException(Exception e)
        {
            log.Add("Exception: " + e);
        }

        /// <summary>Sends a message to every MonoBehaviour on active scene objects.</summary>
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var o in Snapshot())
                if (o is MonoBehaviour mb && !mb.destroyed && IsLiveInScene(mb.gameObject))
                    Send(mb, message, args);
        }

        static void SendToScripts(GameObject go, string message, params object[] args)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && IsLiveInScene(go))
                    Send(mb, message, args);
        }

        /// <summary>In edit mode only [ExecuteInEditMode] classes get Awake, Start and Update.</summary>
        static bool CanRun(Behaviour b)
        {
            return isPlaying || b.GetType().IsDefined(typeof(ExecuteInEditMode), true);
        }

        internal static void TryAwake(Behaviour b)
        {
            if (b.awoken || b.destroyed || !IsLiveInScene(b.gameObject) || !CanRun(b))
                return;
            b.awoken = true;
            Send(b, "Awake");
        }

        /// <summary>Awake for the behaviours of an object (and its children) that is now active in the scene.</summary>
        internal static void AwakeTree(GameObject go)
        {
            if (!IsLiveInScene(go))
                return;
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b)
                    TryAwake(b);
            foreach (var child in go.transform.children.ToArray())
                AwakeTree(child.gameObject);
        }

        // ---- frame loop ----

        internal static void Frame(float dt)
        {
            frameCount++;
            deltaTime = dt;
            clock += dt;

            var objects = Snapshot();
            foreach (var o in objects)
                if (o is Behaviour b)
                    TryAwake(b);

            foreach (var o in objects)
            {
                if (o is Behaviour b && !b.destroyed && b.awoken && !b.started && b.enabled && IsLiveInScene(b.gameObject) && CanRun(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }

            // Unlike Unity, no OnEnable, FixedUpdate or LateUpdate message is sent here. A frame
            // holds only Awake, Start and Update, then coroutines and triggers.
            foreach (var o in objects)
                if (o is Behaviour b && !b.destroyed && b.started && b.enabled && IsLiveInScene(b.gameObject) && CanRun(b))
                    Send(b, "Update");

            AdvanceCoroutines();
            Triggers();

            ProcessDestroys();
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadLevelNow(level);
                ProcessDestroys();
            }
        }

        // ---- destruction ----

        internal static void DestroyLater(Object o)
        {
            foreach (var p in pendingDestroy)
                if (ReferenceEquals(p, o))
                    return;
            pendingDestroy.Add(o);
        }

        static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch)
                    DestroyNow(o, true);
            }
        }

        internal static void DestroyNow(Object o, bool messages)
        {
            if (ReferenceEquals(o, null) || o.destroyed || o.destroying)
                return;
            if (o is GameObject go)
            {
                DestroyGameObject(go, messages);
            }
            else if (o is Transform t)
            {
                if (t.gameObject != null && !t.gameObject.destroyed)
                    Debug.LogWarning("Destroying the transform component is not allowed: destroy its GameObject instead.");
                else
                    MarkDestroyed(t);
            }
            else if (o is Component c)
            {
                DestroyComponent(c, messages);
            }
            else
            {
                o.destroying = true;
                if (messages && o is ScriptableObject)
                    Send(o, "OnDestroy");
                MarkDestroyed(o);
            }
        }

        static void DestroyGameObject(GameObject go, bool messages)
        {
            go.destroying = true;
            foreach (var child in go.transform.children.ToArray())
                DestroyNow(child.gameObject, messages);
            foreach (var c in go.components.ToArray())
                if (!(c is Transform))
                    DestroyComponent(c, messages);
            var tr = go.transform;
            if (tr._parent != null)
                tr._parent.children.Remove(tr);
            tr._parent = null;
            go.components.Clear();
            MarkDestroyed(tr);
            MarkDestroyed(go);
        }

        static void DestroyComponent(Component c, bool messages)
        {
            if (c.destroyed || c.destroying)
                return;
            c.destroying = true;
            if (messages && c is Behaviour b && b.awoken)
                Send(b, "OnDestroy");
            if (c.gameObject != null)
                c.gameObject.components.Remove(c);
            MarkDestroyed(c);
        }

        static void MarkDestroyed(Object o)
        {
            Unregister(o);
            o.destroyed = true;
        }

        // ---- coroutines ----

        sealed class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator iterator;
            internal Coroutine handle;
            internal int readyFrame;
            internal double resumeAt;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator iterator)
        {
            var r = new Routine { owner = owner, iterator = iterator, handle = new Coroutine() };
            routines.Add(r);
            Step(r);
            return r.handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator iterator)
        {
            foreach (var r in routines.ToArray())
                if (ReferenceEquals(r.owner, owner) && ReferenceEquals(r.iterator, iterator))
                    Finish(r);
        }

        static void Step(Routine r)
        {
            bool more;
            try
            {
                more = r.iterator.MoveNext();
            }
            catch (Exception e)
            {
                LogException(e);
                more = false;
            }
            if (!more)
            {
                Finish(r);
                return;
            }
            var yielded = r.iterator.Current;
            r.readyFrame = frameCount + 1;
            r.resumeAt = 0;
            // Only WaitForSeconds delays a routine here. Any other yielded value, including the
            // Coroutine from a nested StartCoroutine, resumes it on the next frame, whereas Unity
            // waits for that nested coroutine to finish.
            if (yielded is WaitForSeconds wait)
                r.resumeAt = clock + wait.seconds;
        }

        static void Finish(Routine r)
        {
            r.handle.done = true;
            routines.Remove(r);
        }

        static void AdvanceCoroutines()
        {
            foreach (var r in routines.ToArray())
            {
                if (r.handle.done)
                    continue;
                if (r.owner.destroyed)
                {
                    Finish(r);
                    continue;
                }
                // A routine whose object is inactive pauses here and goes on once the object is
                // active again. Unity instead stops coroutines when their GameObject is
                // deactivated.
                if (!IsLiveInScene(r.owner.gameObject) || frameCount < r.readyFrame)
                    continue;
                if (clock + TimeEpsilon < r.resumeAt)
                    continue;
                Step(r);
            }
        }

        // ---- triggers ----

        sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            internal static readonly PairComparer Instance = new PairComparer();

            public bool Equals((Collider, Collider) a, (Collider, Collider) b)
            {
                return ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2);
            }

            public int GetHashCode((Collider, Collider) p)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item1) * 31
                    + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item2);
            }
        }

        /// <summary>
        /// A collider on an object with a Rigidbody that starts to overlap an enabled trigger collider on
        /// another object makes the Rigidbody object's scripts get OnTriggerEnter(trigger), once per overlap.
        /// </summary>
        static void Triggers()
        {
            var colliders = new List<Collider>();
            foreach (var o in Snapshot())
                if (o is Collider c && !c.destroyed && c.enabled && IsLiveInScene(c.gameObject))
                    colliders.Add(c);

            var now = new HashSet<(Collider, Collider)>(PairComparer.Instance);
            var enters = new List<(GameObject, Collider)>();
            foreach (var body in colliders)
            {
                if (body.gameObject.GetComponent<Rigidbody>() == null)
                    continue;
                var bodyBounds = body.bounds;
                foreach (var trigger in colliders)
                {
                    if (!trigger.isTrigger || ReferenceEquals(trigger.gameObject, body.gameObject))
                        continue;
                    // Overlap is judged by axis-aligned bounds alone, and only the Rigidbody side
                    // gets OnTriggerEnter. Unity tests the actual collider shapes, also sends
                    // OnTriggerEnter to the trigger's object, and has OnTriggerStay and
                    // OnTriggerExit, which this stub never sends.
                    if (!bodyBounds.Intersects(trigger.bounds))
                        continue;
                    now.Add((body, trigger));
                    if (!overlapping.Contains((body, trigger)))
                        enters.Add((body.gameObject, trigger));
                }
            }
            overlapping = now;
            foreach (var (go, trigger) in enters)
                if (IsLiveInScene(go))
                    SendToScripts(go, "OnTriggerEnter", trigger);
        }

        // ---- levels ----

        internal static int LevelIndex(string name)
        {
            for (int i = 0; i < levels.Count; i++)
                if (levels[i].Key == name)
                    return i;
            return -1;
        }

        static void LoadLevelNow(string name)
        {
            int index = LevelIndex(name);
            // An unknown level name is ignored silently here, whereas Unity logs an error saying
            // the level cannot be loaded.
            if (index < 0)
                return;
            foreach (var o in Snapshot())
                if (o is GameObject go && !go.destroyed && !go.isAsset && go.transform._parent == null && !go.keepOnLoad)
                    DestroyNow(go, true);
            var build = levels[index].Value;
            if (build != null)
                build();
            Broadcast("OnLevelWasLoaded", index);
        }

        // ---- networking ----

        internal static NetworkViewID NewViewID(NetworkPlayer owner)
        {
            return new NetworkViewID(owner, nextViewId++);
        }

        internal static void SendRemote(NetworkPlayer target, NetworkView view, string name, object[] args)
        {
            outbox.Add(new SentRPC(target, view.viewID, name, (object[])args.Clone()));
        }

        internal static NetworkView FindView(NetworkViewID id)
        {
            NetworkView fallback = null;
            foreach (var o in Snapshot())
            {
                if (o is NetworkView v && !v.destroyed && v.viewID == id)
                {
                    if (v.gameObject != null && !v.gameObject.isAsset)
                        return v;
                    fallback = fallback ?? v;
                }
            }
            return fallback;
        }

        /// <summary>Runs the [RPC] method of that name on the first component of the view's object that has one.</summary>
        internal static void DeliverRPC(NetworkView view, string name, object[] args, NetworkPlayer sender)
        {
            if (view == null || view.gameObject == null)
                return;
            var info = new NetworkMessageInfo { _timestamp = Math.Max(clock, 1e-6), _sender = sender };
            foreach (var c in view.gameObject.components.ToArray())
            {
                foreach (var m in Methods(c.GetType(), name))
                {
                    if (!m.IsDefined(typeof(RPC), true))
                        continue;
                    var callArgs = RpcArgs(m, args, info);
                    if (callArgs == null)
                        continue;
                    Invoke(m, c, callArgs);
                    return;
                }
            }
            Debug.LogWarning("RPC call failed because the function '" + name + "' does not exist or does not take those arguments in any script attached to '" + view.gameObject.name + "'.");
        }

        /// <summary>The arguments for an RPC method: a single object[] is spread, a trailing NetworkMessageInfo is filled in.</summary>
        static object[] RpcArgs(MethodInfo m, object[] args, NetworkMessageInfo info)
        {
            var ps = m.GetParameters();
            int n = ps.Length;
            bool wantsInfo = n > 0 && ps[n - 1].ParameterType == typeof(NetworkMessageInfo);
            if (args.Length == 1 && args[0] is object[] inner && n - (wantsInfo ? 1 : 0) > 1)
                args = inner;
            var list = new List<object>(args);
            if (wantsInfo && list.Count == n - 1)
                list.Add(info);
            if (list.Count != n)
                return null;
            try
            {
                for (int i = 0; i < n; i++)
                    list[i] = Serialization.Convert(list[i], ps[i].ParameterType);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
            return list.ToArray();
        }
    }
}
