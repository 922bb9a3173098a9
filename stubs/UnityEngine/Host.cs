// Stand-in for the game engine's player loop. The host program (example/, tests) registers how
// each scene is built, feeds input and runs one frame per call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static bool building;

        internal static string pendingScene;
        internal static string activeScene = "";
        internal static readonly HashSet<KeyCode> keysThisFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysNextFrame = new HashSet<KeyCode>();
        internal static bool[] buttons = new bool[3];
        internal static bool[] buttonsLastFrame = new bool[3];
        private static readonly bool[] buttonsNextFrame = new bool[3];

        public static Vector3 MousePosition;
        /// <summary>The UI object the host has the pointer over, or null.</summary>
        public static GameObject PointerOver;
        public static bool QuitRequested { get; private set; }
        /// <summary>With this set, an exception in a behaviour is thrown to the host instead of logged.</summary>
        public static bool ThrowExceptions;

        internal static void RequestQuit() => QuitRequested = true;

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        /// <summary>A prefab the host makes for a serialized field: it belongs to no scene.</summary>
        public static GameObject CreatePrefab(string name) => GameObject.CreateAsset(name);

        /// <summary>The key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key) => keysNextFrame.Add(key);

        /// <summary>The button is down (or up) from the next frame on.</summary>
        public static void SetMouseButton(int button, bool down) => buttonsNextFrame[button] = down;

        /// <summary>Clears every scene object, the state and the input, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            keysNextFrame.Clear();
            keysThisFrame.Clear();
            buttons = new bool[3];
            buttonsLastFrame = new bool[3];
            Array.Clear(buttonsNextFrame);
            pendingScene = null;
            activeScene = "";
            PointerOver = null;
            QuitRequested = false;
        }

        /// <summary>One frame: scene load, Start, Update, coroutines, LateUpdate, end of frame, destruction.</summary>
        public static void RunFrame()
        {
            if (pendingScene != null) LoadPendingScene();
            Time.frameCount++;
            keysThisFrame.Clear();
            keysThisFrame.UnionWith(keysNextFrame);
            keysNextFrame.Clear();
            buttonsLastFrame = buttons;
            buttons = (bool[])buttonsNextFrame.Clone();

            // The frame calls no FixedUpdate and runs no physics step. The engine's player loop
            // calls FixedUpdate before Update.
            foreach (MonoBehaviour b in Running()) StartIfNeeded(b);
            foreach (MonoBehaviour b in Running())
            {
                StartIfNeeded(b);
                if (Runs(b)) b.Send("Update");
            }
            ResumeCoroutines(w => !(w is WaitForEndOfFrame));
            foreach (MonoBehaviour b in Running()) b.Send("LateUpdate");
            ResumeCoroutines(w => w is WaitForEndOfFrame);

            foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
        }

        private static void StartIfNeeded(MonoBehaviour b)
        {
            if (b.started || !Runs(b)) return;
            b.started = true;
            b.Send("Start");
        }

        private static bool Runs(MonoBehaviour b) => !b.destroyed && b.onEnabled && b.enabled && b.gameObject.activeInHierarchy;

        private static List<MonoBehaviour> Running() =>
            objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(Runs).ToList();

        private static void ResumeCoroutines(Func<object, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done || !c.owner || !c.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(c);
                    continue;
                }
                if (c.waitingFor is Coroutine other && !other.done) continue;
                if (!ready(c.waitingFor)) continue;
                c.Step();
                if (c.done) coroutines.Remove(c);
            }
        }

        private static void LoadPendingScene()
        {
            string name = pendingScene;
            pendingScene = null;
            if (!sceneBuilders.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject go in objects.ToList())
            {
                if (!go.transform.root.gameObject.keptOnLoad) DestroyNow(go);
            }
            activeScene = name;
            int first = objects.Count;
            building = true;
            try
            {
                build();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject go in objects.Skip(first).ToList()) UpdateLifecycle(go);
        }

        internal static void Register(GameObject go)
        {
            if (go.isAsset) return;
            AddTree(go);
            UpdateLifecycle(go);
        }

        private static void AddTree(GameObject go)
        {
            if (!objects.Contains(go)) objects.Add(go);
            foreach (Transform child in go.transform.children) AddTree(child.gameObject);
        }

        /// <summary>Awake, OnEnable and OnDisable for every behaviour under go whose state changed.</summary>
        internal static void UpdateLifecycle(GameObject go)
        {
            if (building || !go.IsLive) return;
            bool active = go.activeInHierarchy;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.destroyed) continue;
                if (active && !b.awoken)
                {
                    b.awoken = true;
                    b.Send("Awake");
                }
                bool shouldRun = active && b.enabled && !go.destroyed;
                if (shouldRun && !b.onEnabled)
                {
                    b.onEnabled = true;
                    b.Send("OnEnable");
                }
                else if (!shouldRun && b.onEnabled)
                {
                    b.onEnabled = false;
                    b.Send("OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToList()) UpdateLifecycle(child.gameObject);
        }

        internal static void QueueDestroy(Object o)
        {
            if (!destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        private static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
                go.transform.Attach(null);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.onEnabled) b.Send("OnDisable");
                    if (b.awoken) b.Send("OnDestroy");
                    b.onEnabled = false;
                }
                c.destroyed = true;
                if (!(c is Transform)) c.gameObject.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        internal static void Report(Exception e)
        {
            if (ThrowExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
            Debug.LogError(e);
        }
    }
}
