/*
 * Stand-in for the Unity engine (not the engine itself): the player loop. The host drives it: it
 * registers scenes and assets, chooses the data folder and runs frames. Each frame loads a pending
 * scene, applies input, calls Start, Update, resumes coroutines, runs async continuations posted to the main
 * thread, calls LateUpdate, and destroys what was destroyed during the frame. What the host destroyed
 * between frames, as in an Awake it caused, goes before the next frame's Start and Update.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly Dictionary<string, object> assets = new Dictionary<string, object>();
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly MainThreadContext context = new MainThreadContext();
        static (int index, LoadSceneMode mode)? pendingScene;
        static int suspended;
        internal static Scene activeScene;

        // ---- host side ----

        /// <summary>True once Application.Quit has been called.</summary>
        public static bool quitRequested { get; internal set; }

        /// <summary>Scene (build index, name) built by the given code when it is loaded.</summary>
        public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);

        /// <summary>An asset under a key: an addressable's address or GUID, or a Resources path.</summary>
        public static void RegisterAsset(string key, object asset) => assets[key] = asset;

        /// <summary>A GameObject that is an asset: it never runs, and Instantiate makes live copies.</summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.isPrefab = true;
            sceneObjects.Remove(go);
            return go;
        }

        /// <summary>Runs one frame of dt seconds (unscaled).</summary>
        public static void RunFrame(float dt = 1f / 60f)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Application.isPlaying = true;
            DestroyDue();
            Time.Advance(dt);
            if (pendingScene != null)
            {
                var (index, mode) = pendingScene.Value;
                pendingScene = null;
                LoadSceneNow(index, mode);
            }
            InputSystem.InputSystem.Update();
            foreach (Behaviour b in LiveBehaviours())
            {
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                object result = InvokeMessage(b, "Start");
                if (result is System.Collections.IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            // No FixedUpdate, physics or rendering step runs in these frames. Unity's player loop
            // runs FixedUpdate zero or more times per frame, at the fixed timestep, before Update.
            foreach (Behaviour b in LiveBehaviours()) if (b.started && b.isActiveAndEnabled) InvokeMessage(b, "Update");
            foreach (Coroutine co in running.ToArray()) co.Resume(false);
            context.Pump();
            foreach (Behaviour b in LiveBehaviours()) if (b.started && b.isActiveAndEnabled) InvokeMessage(b, "LateUpdate");
            foreach (Coroutine co in running.ToArray()) co.Resume(true);
            DestroyDue();
        }

        static void DestroyDue()
        {
            foreach (var pending in pendingDestroys.ToArray())
            {
                if (pending.time > Time.time) continue;
                pendingDestroys.Remove(pending);
                DestroyNow(pending.obj);
            }
        }

        /// <summary>Runs frames until the condition holds or maxFrames have run; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 600, float dt = 1f / 60f)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                RunFrame(dt);
                // Task.Delay counts real time: give its timers a moment to post back.
                if (i % 10 == 9) Thread.Sleep(1);
            }
            return condition();
        }

        /// <summary>Destroys every object and forgets scenes, assets and time: a fresh player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            sceneObjects.Clear();
            scenes.Clear();
            assets.Clear();
            pendingDestroys.Clear();
            running.Clear();
            pendingScene = null;
            suspended = 0;
            quitRequested = false;
            activeScene = default;
            context.Clear();
            Time.Reset();
            Application.Reset();
            SceneManager.Reset();
            EventSystems.EventSystem.Reset();
            InputSystem.InputSystem.Reset();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        // ---- engine side ----

        internal static void Register(GameObject go) => sceneObjects.Add(go);

        static IEnumerable<Behaviour> LiveBehaviours()
        {
            List<Behaviour> list = new List<Behaviour>();
            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (go.transform.parent == null && !go.destroyed) Walk(go.transform, list);
            }
            return list;
        }
        /// <summary>
        /// Behaviours run in hierarchy order: components on an object first, then its children
        /// depth first. In Unity the order between scripts follows the Script Execution Order
        /// settings and is otherwise not defined.
        /// </summary>
        static void Walk(Transform t, List<Behaviour> list)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components.ToArray()) if (c is Behaviour b) list.Add(b);
            foreach (Transform child in t.children.ToArray()) Walk(child, list);
        }

        internal static void RequestScene(int index, LoadSceneMode mode)
        {
            if (!scenes.ContainsKey(index))
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingScene = (index, mode);
        }
        internal static void RequestScene(string name, LoadSceneMode mode)
        {
            foreach (var scene in scenes)
            {
                if (scene.Value.name == name) { RequestScene(scene.Key, mode); return; }
            }
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
        }

        static void LoadSceneNow(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in sceneObjects.ToArray())
                {
                    if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
                }
            }
            var (name, build) = scenes[index];
            Scene scene = new Scene(name, index);
            if (mode == LoadSceneMode.Single) activeScene = scene;
            // Like a scene file, the whole scene is built before any of it wakes.
            int before = sceneObjects.Count;
            suspended++;
            try { build(); }
            finally { suspended--; }
            foreach (GameObject go in sceneObjects.Skip(before).ToArray())
            {
                if (go.transform.parent == null) Activate(go.transform);
            }
            SceneManager.RaiseLoaded(scene, mode);
        }

        internal static void Suspend() => suspended++;
        internal static void Resume() => suspended--;

        internal static void OnComponentAdded(Component c)
        {
            if (suspended > 0 || !(c is Behaviour b) || !c.gameObject.activeInHierarchy) return;
            Wake(b);
        }

        static void Wake(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken)
            {
                b.awoken = true;
                InvokeMessage(b, "Awake");
            }
            if (b.selfEnabled && !b.enabledCalled && b.gameObject.activeInHierarchy)
            {
                b.enabledCalled = true;
                InvokeMessage(b, "OnEnable");
            }
        }

        internal static void Activate(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components.ToArray()) if (c is Behaviour b) Wake(b);
            foreach (Transform child in t.children.ToArray()) Activate(child);
        }

        static void Deactivate(Transform t)
        {
            foreach (Component c in t.gameObject.components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c is Behaviour b && b.enabledCalled)
                {
                    b.enabledCalled = false;
                    InvokeMessage(b, "OnDisable");
                }
            }
            foreach (Transform child in t.children.ToArray()) if (child.gameObject.selfActive) Deactivate(child);
        }

        internal static void OnActiveChanged(GameObject go, bool wasActive)
        {
            if (suspended > 0) return;
            bool isActive = go.activeInHierarchy;
            if (isActive == wasActive) return;
            if (isActive) Activate(go.transform); else Deactivate(go.transform);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (suspended > 0 || !b.gameObject.activeInHierarchy) return;
            if (b.selfEnabled) Wake(b);
            else if (b.enabledCalled)
            {
                b.enabledCalled = false;
                InvokeMessage(b, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => pendingDestroys.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go.transform);
                    foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    foreach (Component c in go.components.ToArray())
                    {
                        if (c is Behaviour cb && cb.awoken) InvokeMessage(cb, "OnDestroy");
                        c.destroyed = true;
                    }
                    go.destroyed = true;
                    go.transform.parentTransform?.children.Remove(go.transform);
                    sceneObjects.Remove(go);
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    if (c is Behaviour b)
                    {
                        if (b.enabledCalled) { b.enabledCalled = false; InvokeMessage(b, "OnDisable"); }
                        if (b.awoken) InvokeMessage(b, "OnDestroy");
                    }
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    InvokeMessage(obj, "OnDisable");
                    InvokeMessage(obj, "OnDestroy");
                    obj.destroyed = true;
                    break;
            }
        }

        internal static void AddRunning(Coroutine co) => running.Add(co);
        internal static void RemoveRunning(Coroutine co) => running.Remove(co);

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract);
            }
            return methods[(type, name)] = found;
        }

        /// <summary>Calls a message such as Awake; an exception in it is logged, as the engine does.</summary>
        internal static object InvokeMessage(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            /// <summary>
            /// This runs the callback at once on whatever thread calls it. Unity's context runs it
            /// inline only on the main thread; from any other thread it queues the callback and
            /// blocks until the main thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            public void Clear() { while (queue.TryDequeue(out _)) { } }
            public void Pump()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
