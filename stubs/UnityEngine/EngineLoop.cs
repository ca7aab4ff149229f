// Stand-in for the Unity engine: the frame loop. The host's part (tests and examples) builds a
// scene with GameObjects and AddComponent, then calls EngineLoop.Frame, Run or RunUntil. Each
// frame sends Start, Update, resumes coroutines, sends LateUpdate, resumes end-of-frame
// coroutines and carries out Destroy, as Unity's player loop does; Time follows the real clock.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object target, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly MainThreadContext context = new MainThreadContext();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrameTime;

        /// <summary>Milliseconds between frames in Run and RunUntil.</summary>
        public static int frameInterval = 10;

        /// <summary>Destroys every object and coroutine and restarts Time, for a new scene.</summary>
        public static void Clear()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (GameObject g in gameObjects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(g);
            gameObjects.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            // Restarting the clock and zeroing frameCount here resets Time.realtimeSinceStartup
            // and Time.frameCount for each new scene. Unity's keep counting from player start
            // across scene loads.
            clock.Restart();
            lastFrameTime = 0;
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            double now = clock.Elapsed.TotalSeconds;
            // deltaTime is the whole real-time gap since the previous frame (or since Clear), with
            // no upper bound. Unity clamps Time.deltaTime to Time.maximumDeltaTime. Here a long
            // pause between Frame calls, such as a 2 s sleep, gives one 2 s step.
            Time.deltaTime = (float)(now - lastFrameTime);
            Time.time = (float)now;
            lastFrameTime = now;
            Time.frameCount++;
            context.RunPosted();
            // Only Start, Update and LateUpdate are sent each frame. Unlike Unity's player loop,
            // this one never sends FixedUpdate or OnGUI and steps no physics.
            foreach (MonoBehaviour b in Behaviours())
                if (!b.started && Live(b)) { b.started = true; Message(b, "Start"); }
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && Live(b)) Message(b, "Update");
            ResumeCoroutines(false);
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && Live(b)) Message(b, "LateUpdate");
            ResumeCoroutines(true);
            foreach (var d in pendingDestroys.ToArray())
                if (d.time <= Time.time) { pendingDestroys.Remove(d); DestroyNow(d.target); }
        }

        /// <summary>Runs frames for the given seconds of real time.</summary>
        public static void Run(float seconds) => RunUntil(() => false, seconds);

        /// <summary>Runs frames until done() is true (then true) or the seconds are up (then false).</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            double end = clock.Elapsed.TotalSeconds + timeoutSeconds;
            while (clock.Elapsed.TotalSeconds < end)
            {
                Frame();
                if (done()) return true;
                Thread.Sleep(frameInterval);
            }
            return done();
        }

        static bool Live(Behaviour b) => !b.destroyed && b.enabledFlag && b.gameObject.activeInHierarchy;

        static List<MonoBehaviour> Behaviours()
            => gameObjects.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>Sends Awake (once) and OnEnable to a component that has become active.</summary>
        internal static void Wake(Component c)
        {
            if (c is MonoBehaviour m && !m.awoken)
            {
                m.awoken = true;
                Message(m, "Awake");
            }
            if (c is Behaviour b && b.enabledFlag && !b.destroyed) Message(b, "OnEnable");
        }

        /// <summary>Sends Awake/OnEnable or OnDisable below an object whose activeInHierarchy may have changed.</summary>
        internal static void ActiveChanged(GameObject g, bool wasActive)
        {
            bool isActive = g.activeInHierarchy;
            if (isActive == wasActive) return;
            foreach (GameObject child in Subtree(g).ToArray())
            {
                if (child != g && !child.activeSelf) continue;
                foreach (Component c in child.components.ToArray())
                {
                    if (isActive) Wake(c);
                    else if (c is Behaviour b && b.enabledFlag)
                    {
                        Message(b, "OnDisable");
                        if (b is MonoBehaviour m) StopCoroutine(m, co => true);
                    }
                }
            }
        }

        static IEnumerable<GameObject> Subtree(GameObject g)
        {
            yield return g;
            foreach (Transform child in g.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    foreach (GameObject d in Subtree(child.gameObject)) yield return d;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null) return;
            pendingDestroys.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool active = g.activeInHierarchy;
                foreach (Component c in g.components.ToArray()) DestroyComponent(c, active);
                g.transform.parent?.children.Remove(g.transform);
                gameObjects.Remove(g);
            }
            else if (obj is Component c && !(obj is Transform))
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            // A Transform passes both branches above untouched, so it is only marked destroyed and
            // stays on its object. Unity instead refuses to destroy a Transform and logs an error.
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is Behaviour b && active && b.enabledFlag) Message(b, "OnDisable");
            if (c is MonoBehaviour m)
            {
                StopCoroutine(m, co => true);
                if (m.awoken) Message(m, "OnDestroy");
            }
            c.destroyed = true;
        }

        /// <summary>
        /// Calls the method of that name on the component (public or not, declared on its class or
        /// a base class): one that takes the value, else one with no parameters. False when none.
        /// </summary>
        internal static bool Message(Component c, string name, object value = null, bool withValue = false)
        {
            MethodInfo[] methods = Methods(c.GetType(), name);
            MethodInfo one = withValue ? methods.FirstOrDefault(x => x.GetParameters().Length == 1 && Accepts(x.GetParameters()[0].ParameterType, value)) : null;
            MethodInfo m = (value != null ? one : null) ?? methods.FirstOrDefault(x => x.GetParameters().Length == 0) ?? one;
            if (m == null) return false;
            try
            {
                object result = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
                if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        static bool Accepts(Type t, object value) => value == null ? !t.IsValueType : t.IsInstanceOfType(value);

        static MethodInfo[] Methods(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out MethodInfo[] found)) return found;
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.IsAbstract && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                            list.Add(m);
                return methodCache[(type, name)] = list.ToArray();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, Coroutine parent)
        {
            var co = new Coroutine { owner = owner, routine = routine, parent = parent };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.owner == (object)owner && !co.done && which(co)) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
            foreach (Coroutine child in coroutines.Where(c => c.parent == co).ToArray()) Finish(child);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.endOfFrame != endOfFrame || co.fromFrame > Time.frameCount) continue;
                if (co.waitUntil != null && !co.waitUntil()) continue;
                Step(co);
            }
        }

        /// <summary>Runs a coroutine to its next yield and sets what it waits for.</summary>
        static void Step(Coroutine co)
        {
            co.waitUntil = null;
            co.endOfFrame = false;
            co.fromFrame = Time.frameCount + 1;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                if (!co.done) Finish(co);
                return;
            }
            switch (co.routine.Current)
            {
                case WaitForSeconds w:
                    float until = Time.time + w.seconds;
                    co.waitUntil = () => Time.time >= until;
                    break;
                case WaitForEndOfFrame _:
                    co.endOfFrame = true;
                    co.fromFrame = Time.frameCount;
                    break;
                case CustomYieldInstruction y:
                    co.waitUntil = () => !y.keepWaiting;
                    break;
                case Coroutine other:
                    co.waitUntil = () => other.done;
                    break;
                case AsyncOperation op:
                    co.waitUntil = () => op.isDone;
                    break;
                case IEnumerator nested:
                    Coroutine child = StartCoroutine(co.owner, nested, co);
                    co.waitUntil = () => child.done;
                    break;
            }
        }

        /// <summary>Runs continuations of awaited tasks on the frame loop's thread, as Unity's does.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

            internal void RunPosted()
            {
                for (int n = posted.Count; n > 0 && posted.TryDequeue(out var p); n--)
                {
                    try { p.Item1(p.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Coroutine parent;
        internal bool done, endOfFrame;
        internal int fromFrame;
        internal Func<bool> waitUntil;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    /// <summary>An operation that finishes on another thread; a coroutine that yields it waits for isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        volatile bool finished;
        public bool isDone => finished;
        /// <summary>
        /// progress is only ever 0 or 1 here, while Unity's AsyncOperation can report values in
        /// between as the work runs.
        /// </summary>
        public float progress => finished ? 1f : 0f;
        public event Action<AsyncOperation> completed;

        protected internal void SetDone()
        {
            finished = true;
            completed?.Invoke(this);
        }
    }

    /// <summary>
    /// There is no timeScale here, so Time.time, deltaTime and WaitForSeconds always follow real
    /// time. In Unity, Time.timeScale scales them all.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)EngineLoop.clock.Elapsed.TotalSeconds;
    }
}
