// Stand-in for the engine's player loop: scenes registered by name, Awake / Start / FixedUpdate /
// Update messages, the fixed physics step, coroutines and Invoke. A host program registers the
// scene builders, sets the input and calls Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Each frame advances game time by exactly this much, unlike Unity, where a frame's length
        /// follows the real clock.
        /// </summary>
        public const float frameTime = 1f / 60f;

        /// <summary>Where everything a player would see or hear is printed, one line each.</summary>
        public static Action<string> output = Console.WriteLine;
        /// <summary>Exceptions thrown by the game's scripts: logged and counted, the loop goes on.</summary>
        public static readonly List<Exception> errors = new List<Exception>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<float, KeyValuePair<MonoBehaviour, string>>> invokes = new List<KeyValuePair<float, KeyValuePair<MonoBehaviour, string>>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal static bool buildingPrefab;
        internal static int deferAwake;
        static string pendingScene;
        static AsyncOperation pendingOperation;
        static float fixedAccumulator;
        public static int frameCount;

        public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

        /// <summary>Objects made inside this call are prefabs: outside the scene, given no messages.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            bool was = buildingPrefab;
            buildingPrefab = true;
            try { return build(); }
            finally { buildingPrefab = was; }
        }

        /// <summary>Builds objects of the running scene; their Awake runs when the builder returns.</summary>
        public static void Build(Action build)
        {
            deferAwake++;
            try { build(); }
            finally { deferAwake--; }
            if (deferAwake == 0) AwakePending();
        }

        /// <summary>Forgets every object, scene and setting: a fresh start for a test.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) go.DestroyHierarchy();
            objects.Clear(); behaviours.Clear(); bodies.Clear(); colliders.Clear(); pendingAwake.Clear();
            coroutines.Clear(); invokes.Clear(); scenes.Clear(); errors.Clear();
            Physics2D.contacts.Clear();
            pendingScene = null; pendingOperation = null; fixedAccumulator = 0; frameCount = 0;
            Time.timeScale = 1; Time.time = 0;
            Application.loadedLevelName = string.Empty; Application.quitRequested = false;
            Input.Clear();
        }

        public static void LoadScene(string name)
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.keptOnLoad && !go.destroyed) go.DestroyHierarchy();
            Physics2D.contacts.Clear();
            Application.loadedLevelName = name;
            output("scene: " + name);
            Action builder;
            // By this point an unknown name has already destroyed the old scene, and it only
            // prints a line; Unity instead logs an error and leaves the current scene loaded.
            if (!scenes.TryGetValue(name, out builder)) { output("no scene named " + name); return; }
            Build(builder);
        }

        internal static void RequestScene(string name, AsyncOperation op)
        {
            pendingScene = name;
            pendingOperation = op;
        }

        /// <summary>One frame of 1/60 s: fixed steps with physics, Update, coroutines, Invoke, a scene change.</summary>
        public static void Frame()
        {
            frameCount++;
            fixedAccumulator += frameTime * Time.timeScale;
            while (Time.timeScale > 0 && fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                StartPending();
                foreach (MonoBehaviour b in behaviours.ToArray()) if (Live(b) && b.started) Send(b, "FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.time += frameTime * Time.timeScale;
            StartPending();
            // No LateUpdate follows Update here, unlike Unity, which sends LateUpdate to every
            // live behaviour after Update each frame.
            foreach (MonoBehaviour b in behaviours.ToArray()) if (Live(b) && b.started) Send(b, "Update");
            RunCoroutines();
            RunInvokes();
            Input.EndFrame();
            if (pendingScene != null)
            {
                string name = pendingScene;
                AsyncOperation op = pendingOperation;
                pendingScene = null; pendingOperation = null;
                LoadScene(name);
                if (op != null) op.isDone = true;
            }
        }

        /// <summary>Sends a message to every live behaviour that has it (e.g. OnApplicationPause).</summary>
        public static void Broadcast(string message, object value)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!Live(b)) continue;
                MethodInfo m = FindMethod(b.GetType(), message);
                if (m != null) Call(b, m, new object[] { value });
            }
        }

        static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static void StartPending()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started || !b.awoken || !Live(b)) continue;
                b.started = true;
                Send(b, "Start");
            }
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
            if (c is Rigidbody2D) bodies.Add((Rigidbody2D)c);
            if (c is Collider2D) colliders.Add((Collider2D)c);
            pendingAwake.Add(c);
            if (deferAwake == 0) AwakePending();
        }

        internal static void Unregister(Component c)
        {
            if (c is MonoBehaviour) behaviours.Remove((MonoBehaviour)c);
            if (c is Rigidbody2D) bodies.Remove((Rigidbody2D)c);
            if (c is Collider2D) colliders.Remove((Collider2D)c);
        }

        internal static void AwakePending()
        {
            while (pendingAwake.Count > 0)
            {
                Component[] batch = pendingAwake.ToArray();
                pendingAwake.Clear();
                foreach (Component c in batch) AwakeOne(c);
            }
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) AwakeOne(c);
            foreach (Transform child in go.transform.children.ToArray()) if (child.gameObject.activeSelf) AwakeHierarchy(child.gameObject);
        }

        static void AwakeOne(Component c)
        {
            if (c.awoken || c.destroyed || !c.gameObject.activeInHierarchy) return;
            c.awoken = true;
            if (c is MonoBehaviour) Send((MonoBehaviour)c, "Awake");
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        internal static void Send(MonoBehaviour b, string message, object arg = null)
        {
            MethodInfo m = FindMethod(b.GetType(), message);
            if (m != null) Call(b, m, m.GetParameters().Length == 0 ? null : new object[] { arg });
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                errors.Add(e.InnerException);
                output("exception: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message + " at " + FirstFrame(e.InnerException));
                return null;
            }
        }

        static string FirstFrame(Exception e)
        {
            string trace = e.StackTrace ?? string.Empty;
            int end = trace.IndexOf('\n');
            return (end < 0 ? trace : trace.Substring(0, end)).Trim();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.routine = routine;
            if (Advance(c)) coroutines.Add(c);
            return c;
        }

        static bool Advance(Coroutine c)
        {
            try { return c.routine.MoveNext(); }
            catch (Exception e)
            {
                errors.Add(e);
                output("exception: " + e.GetType().Name + ": " + e.Message + " at " + FirstFrame(e));
                return false;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { coroutines.Remove(c); continue; }
                object waiting = c.routine.Current;
                // Only a pending WWW or AsyncOperation holds a routine back. A yielded Coroutine
                // or any other value lets it run again on the next frame, unlike Unity, which
                // waits for a yielded Coroutine to finish and for a timed wait to run out.
                if (waiting is WWW && !((WWW)waiting).isDone) continue;
                if (waiting is AsyncOperation && !((AsyncOperation)waiting).isDone) continue;
                if (!Advance(c)) coroutines.Remove(c);
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(new KeyValuePair<float, KeyValuePair<MonoBehaviour, string>>(Time.time + delay, new KeyValuePair<MonoBehaviour, string>(owner, method)));
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.Key > Time.time) continue;
                invokes.Remove(i);
                if (!i.Value.Key.destroyed) Send(i.Value.Key, i.Value.Value);
            }
        }
    }
}
