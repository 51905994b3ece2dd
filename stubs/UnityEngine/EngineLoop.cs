// Stand-in for Unity's UnityEngine (the game engine): plain replacement so the mod can run outside the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// The host's frame driver (stand-in only): Step() runs one engine frame over the live
    /// MonoBehaviours, coroutines and scheduled UI items.
    /// </summary>
    public static class EngineLoop
    {
        private const BindingFlags MessageFlags = BindingFlags.Instance | BindingFlags.Public
            | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly string[] MessageNames = { "Start", "Update", "LateUpdate", "OnGUI" };

        internal static readonly List<Object> s_objects = new List<Object>();
        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly Dictionary<Type, MethodInfo[]> s_messages = new Dictionary<Type, MethodInfo[]>();
        private static double s_time;

        /// <summary>unscaledTime in double precision.</summary>
        internal static double Now { get { return s_time; } }

        public static void Step()
        {
            Time.frameCount += 1;
            // Each Step advances time by exactly 1/60 s, so unscaledTime and deltaTime stay fixed
            // per frame; Unity's follow the real time between frames.
            s_time += 1.0 / 60.0;
            Time.unscaledTime = (float)s_time;
            Time.deltaTime = 1f / 60f;

            var behaviours = new List<MonoBehaviour>();
            foreach (var go in s_gameObjects.ToArray()) {
                foreach (var c in go.m_components.ToArray()) {
                    if (c is MonoBehaviour mb) {
                        behaviours.Add(mb);
                    }
                }
            }

            foreach (var mb in behaviours) {
                if (mb.m_started || !mb.isActiveAndEnabled) {
                    continue;
                }
                mb.m_started = true;
                if (Invoke(mb, 0) is IEnumerator routine) {
                    StartCoroutine(mb, routine);
                }
            }

            // Coroutines resume here, before Update runs; Unity resumes a coroutine that yielded
            // null or a WaitForSeconds after Update.
            AdvanceCoroutines();

            // Update, LateUpdate and OnGUI each run once per Step; Unity may call OnGUI several
            // times a frame, once per GUI event.
            for (int message = 1; message < MessageNames.Length; message++) {
                foreach (var mb in behaviours) {
                    if (mb.m_started && mb.isActiveAndEnabled) {
                        Invoke(mb, message);
                    }
                }
            }

            ScheduledItem.RunDue(s_time);
            Input.ClearEdges();
        }

        /// <summary>Destroys every GameObject and clears all engine state but the frame count, which never goes back (for tests).</summary>
        public static void Reset()
        {
            foreach (var go in s_gameObjects.ToArray()) {
                Object.Destroy(go);
            }
            s_coroutines.Clear();
            ScheduledItem.Clear();
            PointerCaptureHelper.Clear();
            Input.ClearAll();
            GUI.color = Color.white;
            Time.unscaledTime = 0f;
            Time.deltaTime = 0f;
            s_time = 0.0;
            Panel.Screen.visualTree.Clear();
        }

        /// <summary>Destroys every root GameObject not passed to DontDestroyOnLoad (a save load).</summary>
        public static void DestroySceneObjects()
        {
            foreach (var go in s_gameObjects.ToArray()) {
                if (!go.m_destroyed && go.transform.parent == null && !go.m_dontDestroyOnLoad) {
                    Object.Destroy(go);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void AdvanceCoroutines()
        {
            foreach (var co in s_coroutines.ToArray()) {
                if (co.m_done) {
                    continue;
                }
                if (co.m_owner == null) {
                    co.m_done = true;
                    continue;
                }
                // A coroutine whose GameObject is inactive waits here and resumes once the
                // GameObject is active again; Unity stops the coroutines of a deactivated
                // GameObject.
                if (!co.m_owner.gameObject.activeInHierarchy) {
                    continue;
                }
                if (Time.frameCount >= co.m_resumeFrame && s_time + 1e-6 >= co.m_resumeTime) {
                    Advance(co);
                }
            }
            s_coroutines.RemoveAll(co => co.m_done);
        }

        /// <summary>Runs the coroutine to its next yield and records when it resumes.</summary>
        private static void Advance(Coroutine co)
        {
            try {
                while (co.m_stack.Count > 0) {
                    var top = co.m_stack.Peek();
                    if (!top.MoveNext()) {
                        co.m_stack.Pop();
                        continue;
                    }
                    object yielded = top.Current;
                    if (yielded is IEnumerator nested) {
                        co.m_stack.Push(nested);
                        continue;
                    }
                    co.m_resumeFrame = Time.frameCount + 1;
                    co.m_resumeTime = yielded is WaitForSeconds wait ? s_time + wait.m_seconds : 0.0;
                    return;
                }
            } catch (Exception e) {
                Console.Error.WriteLine("[EngineLoop] coroutine of " + co.m_owner.GetType().Name + ": " + e);
            }
            co.m_done = true;
        }

        private static object Invoke(MonoBehaviour mb, int message)
        {
            var method = MessagesOf(mb.GetType())[message];
            if (method == null) {
                return null;
            }
            try {
                return method.Invoke(mb, null);
            } catch (TargetInvocationException e) {
                Console.Error.WriteLine("[EngineLoop] " + mb.GetType().Name + "." + MessageNames[message] + ": " + e.InnerException);
                return null;
            }
        }

        /// <summary>The parameterless Unity messages of a type, any visibility, nearest declaration first.</summary>
        private static MethodInfo[] MessagesOf(Type type)
        {
            if (s_messages.TryGetValue(type, out var methods)) {
                return methods;
            }
            methods = new MethodInfo[MessageNames.Length];
            for (int i = 0; i < MessageNames.Length; i++) {
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                    var m = t.GetMethod(MessageNames[i], MessageFlags, null, Type.EmptyTypes, null);
                    if (m != null) {
                        methods[i] = m;
                        break;
                    }
                }
            }
            s_messages[type] = methods;
            return methods;
        }
    }
}
