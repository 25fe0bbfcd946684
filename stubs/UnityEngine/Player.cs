// Part of a stand-in for the Unity engine: the player loop that the host drives frame by frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Stand-in only: the frame loop and the host's handles on the simulated device.</summary>
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;
        internal static List<string> drawing;

        private static readonly Queue<string[]> messages = new Queue<string[]>();
        private static readonly List<string> pendingPresses = new List<string>();
        private static List<string> framePresses = new List<string>();
        private static List<string> lastDrawn = new List<string>();
        private static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> methods =
            new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        /// <summary>What the stand-in Android activity answers to getNetInfo.</summary>
        public static string NetworkType { get; set; } = "WIFI";

        /// <summary>Each call made on the Android activity, as "method(arg1,arg2)".</summary>
        public static List<string> AndroidCalls { get; } = new List<string>();

        /// <summary>What the last frame's OnGUI drew: "Box:text", "Button:text".</summary>
        public static List<string> Drawn { get; private set; } = new List<string>();

        /// <summary>Queues a platform message, delivered at the start of the next frame. Thread-safe.</summary>
        public static void UnitySendMessage(string objectName, string methodName, string message)
        {
            lock (messages) messages.Enqueue(new[] { objectName, methodName, message });
        }

        /// <summary>The next frame's GUI.Button with this text returns true, once. Thread-safe.</summary>
        public static void PressButton(string text)
        {
            lock (pendingPresses) pendingPresses.Add(text);
        }

        public static void RunFrame(float deltaTime = 1f / 30f)
        {
            frameCount++;
            lock (pendingPresses) { framePresses = new List<string>(pendingPresses); pendingPresses.Clear(); }

            string[][] msgs;
            lock (messages) { msgs = messages.ToArray(); messages.Clear(); }
            foreach (string[] m in msgs)
            {
                GameObject go = GameObject.Find(m[0]);
                if (go != null) go.SendMessage(m[1], m[2]);
            }

            MonoBehaviour[] snapshot = behaviours.ToArray();
            foreach (MonoBehaviour b in snapshot)
            {
                if (!b || !b.enabled || b.started) continue;
                b.started = true;
                Invoke(b, "Start");
            }
            foreach (MonoBehaviour b in snapshot)
                if (b && b.enabled && b.started) Invoke(b, "Update");

            foreach (Coroutine co in coroutines.ToArray())
                if (co.frame != frameCount) co.Step();
            coroutines.RemoveAll(c => c.done);

            var drawn = new List<string>();
            drawing = drawn;
            foreach (MonoBehaviour b in snapshot)
                if (b && b.enabled && b.started) Invoke(b, "OnGUI");
            drawing = null;
            framePresses.Clear();
            Drawn = drawn;
            if (!Same(drawn, lastDrawn))
                Debug.Log(drawn.Count > 0 ? "[GUI] " + string.Join(" | ", drawn) : "[GUI] (nothing)");
            lastDrawn = drawn;

            Time.deltaTime = deltaTime;
            Time.realtimeSinceStartup += deltaTime;
        }

        /// <summary>Destroys every object and clears all stand-in state, for use between tests.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) go.DestroyTree();
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            lock (messages) messages.Clear();
            lock (pendingPresses) pendingPresses.Clear();
            framePresses.Clear();
            lock (AndroidCalls) AndroidCalls.Clear();
            Drawn = new List<string>();
            lastDrawn = Drawn;
            AndroidJavaObject.callbackObjectName = null;
            PlayerPrefs.DeleteAll();
            Application.hasQuit = false;
            NetworkType = "WIFI";
            Time.deltaTime = 0f;
            Time.realtimeSinceStartup = 0f;
        }

        internal static bool ConsumePress(string text)
        {
            return framePresses.Remove(text);
        }

        private static bool Same(List<string> a, List<string> b)
        {
            if (a.Count != b.Count) return false;
            for (int i = 0; i < a.Count; i++) if (a[i] != b[i]) return false;
            return true;
        }

        /// <summary>An instance method of that name and parameter count, any access, inherited ones included.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            return methods.GetOrAdd((type, name, paramCount), key =>
            {
                for (Type t = key.Item1; t != null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == key.Item2 && !m.IsGenericMethodDefinition && m.GetParameters().Length == key.Item3) return m;
                return null;
            });
        }

        /// <summary>Calls a parameterless message method (Awake, Start, Update, OnGUI) when the object has one.</summary>
        internal static void Invoke(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            if (m != null) Call(target, m, null);
        }

        /// <summary>As Unity does, an exception from a script callback is logged and the caller goes on.</summary>
        internal static void Call(object target, MethodInfo m, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogError(e); }
        }
    }
}
