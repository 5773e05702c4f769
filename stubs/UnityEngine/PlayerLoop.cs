// Stand-in for Unity's UnityEngine: the player loop (scene registry, lifecycle messages, frames, coroutines, Time)
// and the host-side API that drives it (BuildScene, MakePrefab, RunFrame, Reset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal static float fixedTime;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
        internal bool m_Done;
        internal object m_Wait;      // what the routine waits for
        internal float m_WaitUntil;  // end time of a WaitForSeconds
        internal int m_WaitFrame;    // frame it started waiting in

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Add(routine);
        }
    }

    /// <summary>
    /// The engine's loop. Host side: BuildScene, MakePrefab, RunFrame, Reset (see notes/host-api.md).
    /// </summary>
    public static class PlayerLoop
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static bool s_Building, s_QuitCalled;

        /// <summary>Exceptions thrown by scripts: Unity logs them and goes on; so does this loop, keeping them here.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
        }
        internal static void AddBehaviour(Behaviour b)
        {
            s_Behaviours.Add(b);
            Activate(b);
        }

        /// <summary>Live scene objects (not prefabs) in creation order.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && !go.m_IsPrefab) yield return go;
        }

        // ---- host API ----

        /// <summary>Objects made inside build get Awake/OnEnable only after it returns, as on a scene load.</summary>
        public static void BuildScene(Action build)
        {
            s_Building = true;
            try { build(); }
            finally { s_Building = false; }
            foreach (GameObject go in SceneObjects())
                if (go.transform.m_Parent == null) Propagate(go, true);
        }

        /// <summary>Takes root and its children out of the scene: a prefab for Instantiate.</summary>
        public static void MakePrefab(GameObject root) => MarkPrefab(root, true);

        internal static void MarkPrefab(GameObject go, bool prefab)
        {
            go.m_IsPrefab = prefab;
            foreach (Transform c in go.transform.m_Children) MarkPrefab(c.m_GameObject, prefab);
        }

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Input.NextFrame();
            RunStarts();
            float end = Time.time + deltaTime;
            // There is no cap on catching up: Unity limits the fixed steps of one frame by
            // Time.maximumDeltaTime (a third of a second by default), but here a 1 s frame runs 50
            // FixedUpdate steps at the default 0.02.
            while (Time.fixedTime + Time.fixedDeltaTime <= end + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.time = Time.fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                Resume(c => c.m_Wait is WaitForFixedUpdate);
            }
            Time.time = end;
            Time.deltaTime = deltaTime;
            RunStarts();
            Broadcast("Update");
            // A routine that yields any other value, such as a number, is never resumed here,
            // whereas Unity resumes it in the next frame, as it does for null.
            Resume(c => c.m_Wait == null ? c.m_WaitFrame < Time.frameCount
                      : c.m_Wait is WaitForSeconds ? Time.time >= c.m_WaitUntil && c.m_WaitFrame < Time.frameCount
                      : c.m_Wait is Coroutine w && w.m_Done);
            Broadcast("LateUpdate");
            GUI.BeginFrame();
            // OnGUI runs once per frame here; Unity calls it once per GUI event, so at least twice
            // a frame for layout and repaint.
            Broadcast("OnGUI");
            Camera.RenderAll();
            Resume(c => c.m_Wait is WaitForEndOfFrame);
            RunDestroyQueue();
            if (Application.quitRequested && !s_QuitCalled)
            {
                s_QuitCalled = true;
                foreach (Behaviour b in s_Behaviours.ToArray())
                    if (b.m_Awoken && !b.m_Destroyed) Call(b, "OnApplicationQuit");
            }
        }

        /// <summary>Destroys every object and prefab and clears Time, Input and the EventSystem for a fresh scene.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyNow(go);
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_DestroyQueue.Clear();
            Errors.Clear();
            Time.time = Time.fixedTime = Time.deltaTime = 0f;
            Time.frameCount = 0;
            Input.Clear();
            Screen.width = 1280;
            Screen.height = 720;
            Cursor.visible = true;
            Physics2D.Clear();
            EventSystems.EventSystem.current = null;
            Application.quitRequested = s_QuitCalled = false;
            GUI.BeginFrame();
        }

        // ---- lifecycle ----

        static bool Live(Behaviour b) => !b.m_Destroyed && !b.m_GameObject.m_IsPrefab && !s_Building;

        /// <summary>Awake (once) and OnEnable (when enabled) for a behaviour whose object is active.</summary>
        internal static void Activate(Behaviour b)
        {
            if (!Live(b) || !b.m_GameObject.activeInHierarchy) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Call(b, "Awake");
                if (b.m_Destroyed) return;
            }
            if (b.m_Enabled && !b.m_EnabledCalled && b.m_GameObject.activeInHierarchy)
            {
                b.m_EnabledCalled = true;
                Call(b, "OnEnable");
            }
        }
        internal static void Deactivate(Behaviour b)
        {
            if (!b.m_EnabledCalled) return;
            b.m_EnabledCalled = false;
            Call(b, "OnDisable");
        }

        /// <summary>go's activity in the hierarchy changed: enable or disable it and its active children.</summary>
        internal static void Propagate(GameObject go, bool active)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Behaviour b)) continue;
                if (active) Activate(b);
                else
                {
                    Deactivate(b);
                    if (b is MonoBehaviour m) m.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) Propagate(child.m_GameObject, active);
        }

        static void RunStarts()
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
            {
                if (b.m_Started || !b.m_EnabledCalled || b.m_Destroyed || b.m_GameObject.m_IsPrefab) continue;
                b.m_Started = true;
                Call(b, "Start");
            }
        }

        static void Broadcast(string message)
        {
            foreach (Behaviour b in s_Behaviours.ToArray())
                if (b.m_Started && b.m_EnabledCalled && !b.m_Destroyed && !b.m_GameObject.m_IsPrefab) Call(b, message);
        }

        internal static MethodInfo Method(Type type, string message)
        {
            if (s_Methods.TryGetValue((type, message), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == message && mi.GetParameters().Length <= 2) { m = mi; break; }
                if (m != null) break;
            }
            return s_Methods[(type, message)] = m;
        }

        /// <summary>Sends a message to one behaviour; returns what the method returned (IEnumerator Start is a coroutine).</summary>
        internal static void Call(Behaviour b, string message, params object[] args)
        {
            MethodInfo m = Method(b.GetType(), message);
            if (m == null || m.GetParameters().Length != args.Length) return;
            try
            {
                object r = m.Invoke(b, args);
                if (r is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
        }

        internal static void LogException(Exception e)
        {
            Errors.Add(e);
            Console.Out.WriteLine(e);
        }

        // ---- coroutines ----

        internal static void StartCoroutine(Coroutine c)
        {
            s_Coroutines.Add(c);
            Step(c);
        }

        /// <summary>Runs a coroutine up to its next yield and records what it waits for.</summary>
        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Owner.m_Destroyed || c.m_Stack.Count == 0) { Finish(c); return; }
                IEnumerator top = c.m_Stack[c.m_Stack.Count - 1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); Finish(c); return; }
                if (!more)
                {
                    c.m_Stack.RemoveAt(c.m_Stack.Count - 1);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.m_Stack.Add(nested); continue; }
                c.m_Wait = y;
                c.m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.m_WaitUntil = Time.time + w.m_Seconds;
                return;
            }
        }
        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Owner.m_Coroutines.Remove(c);
        }

        static void Resume(Predicate<Coroutine> ready)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done || !ready(c)) continue;
                c.m_Wait = null;
                Step(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // ---- destroying ----

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj == null) return;
            s_DestroyQueue.Add((obj, Time.time + t));
        }

        static void RunDestroyQueue()
        {
            foreach (var d in s_DestroyQueue.ToArray())
            {
                if (d.time > Time.time + 1e-5f) continue;
                s_DestroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.m_GameObject);
                foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.m_Destroyed = true;
                go.transform.m_Destroyed = true;
                s_Objects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.m_GameObject);
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Transform || c.m_Destroyed) return;
            if (c is Behaviour b)
            {
                Deactivate(b);
                if (b is MonoBehaviour m) m.StopAllCoroutines();
                if (b.m_Awoken) Call(b, "OnDestroy");
                s_Behaviours.Remove(b);
            }
            if (c is Collider2D col) Physics2D.Remove(col);
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
        }

        /// <summary>Sends a message with arguments to every live behaviour of go (e.g. OnTriggerEnter2D).</summary>
        internal static void SendMessage(GameObject go, string message, object arg)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) Call(b, message, arg);
        }

    }
}
