// Stand-in for the Unity engine's player loop (UnityEngine): a frame loop that a program or a test
// steps, a fixed 1/60 s a frame, so that a run is the same every time; scenes and their build list,
// time, the application, logging, player preferences, the cursor and render settings. Engine is the
// stand-in's own entry point; it is not an engine type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DG.Tweening;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameSeconds = 1f / 60f;

        internal static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private static bool _loading;

        public static bool HasQuit { get; internal set; }

        /// <summary>
        /// Where PlayerPrefs.Save writes and where the next run reads.
        /// </summary>
        public static string PlayerPrefsPath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WhiteDoor", "PlayerPrefs.txt");

        internal static string ActiveScene { get; private set; } = string.Empty;
        internal static string PendingScene { get; set; }

        /// <summary>
        /// Lists a scene in the build settings, with the code that builds it.
        /// </summary>
        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        internal static bool HasScene(string name) => name != null && _scenes.ContainsKey(name);

        /// <summary>
        /// Sets a field by name, private ones too, as a scene file sets a serialized field.
        /// </summary>
        public static void SetField(object target, string fieldName, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }

            throw new MissingFieldException(target.GetType().Name, fieldName);
        }

        /// <summary>
        /// Steps frames for the given seconds of unscaled time, or until the game quits.
        /// </summary>
        public static void Run(float seconds)
        {
            for (int frame = (int)Math.Round(seconds / FrameSeconds); frame > 0 && !HasQuit; frame--)
            {
                Step();
            }
        }

        /// <summary>
        /// One frame: a pending scene load, Start, Update in execution order, coroutines, tweens,
        /// LateUpdate, then the objects destroyed during the frame.
        /// </summary>
        public static void Step()
        {
            if (PendingScene != null)
            {
                LoadPendingScene();
            }

            Time.Advance();
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (!behaviour._started && behaviour._live)
                {
                    behaviour._started = true;
                    behaviour.Send("Start");
                }
            }

            foreach (MonoBehaviour behaviour in LiveBehaviours().OrderBy(ExecutionOrder))
            {
                if (behaviour._live)
                {
                    behaviour.Send("Update");
                }
            }

            ResumeCoroutines();
            DOTween.Step();
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour._live)
                {
                    behaviour.Send("LateUpdate");
                }
            }

            while (_pendingDestroy.Count > 0)
            {
                Object target = _pendingDestroy[0];
                _pendingDestroy.RemoveAt(0);
                DestroyNow(target);
            }
        }

        /// <summary>
        /// Ends the run as if the program had closed: every object is destroyed, and time, input,
        /// the build list and the loaded player preferences start over.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject root in Roots())
            {
                DestroyNow(root);
            }

            _objects.Clear();
            _scenes.Clear();
            _coroutines.Clear();
            _pendingDestroy.Clear();
            PendingScene = null;
            ActiveScene = string.Empty;
            HasQuit = false;
            Time.Reset();
            DOTween.Clear();
            PlayerPrefs.Unload();
            Keyboard.current = new Keyboard();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>
        /// The screen, as text: the scene, the time scale and the cursor, then every active object
        /// with its position, scale and what its components show.
        /// </summary>
        public static string Describe()
        {
            var screen = new StringBuilder();
            screen.Append("scene ").Append(ActiveScene)
                .Append(", time scale ").Append(Format(Time.timeScale))
                .Append(", cursor ").Append(Cursor.visible ? "visible" : "hidden").AppendLine();
            foreach (GameObject root in Roots())
            {
                Describe(root.transform, 0, screen);
            }

            return screen.ToString();
        }

        internal static string Format(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        internal static void Add(GameObject gameObject) => _objects.Add(gameObject);

        internal static IEnumerable<GameObject> ActiveObjects() => _objects.Where(gameObject => gameObject.activeInHierarchy).ToList();

        internal static void Destroy(Object target) => _pendingDestroy.Add(target);

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            if (coroutine.MoveNext())
            {
                _coroutines.Add(coroutine);
            }

            return coroutine;
        }

        /// <summary>
        /// Brings the behaviours of an object and its children up to date after a change: Awake the
        /// first time the object is active, then OnEnable or OnDisable as each becomes live or not.
        /// Held back while a scene is being built, so that all its objects exist first.
        /// </summary>
        internal static void Refresh(GameObject gameObject)
        {
            if (_loading || gameObject._destroyed)
            {
                return;
            }

            bool active = gameObject.activeInHierarchy;
            foreach (Behaviour behaviour in gameObject._components.OfType<Behaviour>().ToList())
            {
                var script = behaviour as MonoBehaviour;
                if (active && script != null && !script._awoken)
                {
                    script._awoken = true;
                    script.Send("Awake");
                }

                bool live = active && behaviour.enabled && !behaviour._destroyed;
                if (behaviour._live != live)
                {
                    behaviour._live = live;
                    script?.Send(live ? "OnEnable" : "OnDisable");
                }
            }

            foreach (Transform child in gameObject.transform._children.ToList())
            {
                Refresh(child.gameObject);
            }
        }

        private static void LoadPendingScene()
        {
            string sceneName = PendingScene;
            PendingScene = null;
            foreach (GameObject root in Roots().Where(root => !root._persistent))
            {
                DestroyNow(root);
            }

            ActiveScene = sceneName;
            int firstNew = _objects.Count;
            _loading = true;
            _scenes[sceneName]();
            _loading = false;
            foreach (GameObject root in _objects.Skip(firstNew).Where(gameObject => gameObject.transform.parent == null).ToList())
            {
                Refresh(root);
            }
        }

        private static void DestroyNow(Object target)
        {
            if (target._destroyed)
            {
                return;
            }

            if (target is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform._children.ToList())
                {
                    DestroyNow(child.gameObject);
                }

                foreach (Component component in gameObject._components.ToList())
                {
                    DestroyNow(component);
                }

                gameObject.transform.Detach();
                _objects.Remove(gameObject);
            }
            else if (target is Component component)
            {
                if (component is Behaviour behaviour && behaviour._live)
                {
                    behaviour._live = false;
                    (behaviour as MonoBehaviour)?.Send("OnDisable");
                }

                if (component is MonoBehaviour script && script._awoken)
                {
                    script.Send("OnDestroy");
                }

                component.gameObject._components.Remove(component);
            }

            target._destroyed = true;
        }

        private static void ResumeCoroutines()
        {
            foreach (Coroutine coroutine in _coroutines.ToList())
            {
                if (coroutine._stopped || coroutine._owner == null || !coroutine._owner.gameObject.activeInHierarchy)
                {
                    _coroutines.Remove(coroutine);
                }
                else if (Time.frameCount >= coroutine._resumeFrame && Time.unscaledTime >= coroutine._resumeTime && !coroutine.MoveNext())
                {
                    _coroutines.Remove(coroutine);
                }
            }
        }

        private static List<GameObject> Roots() => _objects.Where(gameObject => gameObject.transform.parent == null).ToList();

        private static List<MonoBehaviour> LiveBehaviours() =>
            _objects.ToList().SelectMany(gameObject => gameObject._components.OfType<MonoBehaviour>()).Where(behaviour => behaviour._live).ToList();

        private static int ExecutionOrder(MonoBehaviour behaviour) =>
            behaviour.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;

        private static void Describe(Transform transform, int depth, StringBuilder screen)
        {
            if (!transform.gameObject.activeSelf)
            {
                return;
            }

            screen.Append(' ', depth * 2).Append(transform.name).Append(' ').Append(transform.position)
                .Append(" scale ").Append(transform.localScale);
            foreach (Component component in transform.gameObject._components)
            {
                string shown = component.Describe();
                if (shown != null)
                {
                    screen.Append(", ").Append(shown);
                }
            }

            screen.AppendLine();
            foreach (Transform child in transform._children)
            {
                Describe(child, depth + 1, screen);
            }
        }
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            // Every frame lasts exactly FrameSeconds, and unscaled time is frameCount times that.
            // Unity instead measures deltaTime from real elapsed time.
            unscaledDeltaTime = Engine.FrameSeconds;
            deltaTime = unscaledDeltaTime * timeScale;
            unscaledTime = frameCount * Engine.FrameSeconds;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            frameCount = 0;
            unscaledTime = 0f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
        }
    }

    public static class Application
    {
        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.HasScene(levelName);

        /// <summary>
        /// This only sets HasQuit, which the frame loops and the start's read loop check. Unity's
        /// Application.Quit closes the player instead.
        /// </summary>
        public static void Quit() => Engine.HasQuit = true;
    }

    public static class Debug
    {
        /// <summary>
        /// The context object is ignored, and the message goes to standard output with an "Error: "
        /// prefix. Unity's console uses the context to point at the object.
        /// </summary>
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);

        public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + message);
    }

    /// <summary>
    /// Only float values exist here. They are loaded on first use from key=value lines at
    /// PlayerPrefsPath, and Save writes them back there. Unity also stores ints and strings and
    /// keeps them in platform storage.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, float> _values;

        private static Dictionary<string, float> Values => _values ??= Load();

        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out float value) ? value : defaultValue;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Engine.PlayerPrefsPath));
            File.WriteAllLines(Engine.PlayerPrefsPath, Values.Select(pair => pair.Key + "=" + pair.Value.ToString("R", CultureInfo.InvariantCulture)));
        }

        internal static void Unload() => _values = null;

        private static Dictionary<string, float> Load()
        {
            var values = new Dictionary<string, float>();
            if (File.Exists(Engine.PlayerPrefsPath))
            {
                foreach (string line in File.ReadAllLines(Engine.PlayerPrefsPath))
                {
                    int separator = line.LastIndexOf('=');
                    values[line.Substring(0, separator)] = float.Parse(line.Substring(separator + 1), CultureInfo.InvariantCulture);
                }
            }

            return values;
        }
    }

    public enum CursorLockMode
    {
        /// <summary>
        /// Only None exists here. Unity also has Locked and Confined.
        /// </summary>
        None
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class RenderSettings
    {
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; }
    }

    public static class Gizmos
    {
        /// <summary>
        /// Gizmos are drawn only in the editor.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        /// <summary>
        /// Only Flat exists here. Unity also has Skybox, Trilight and Custom.
        /// </summary>
        Flat
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// This Scene carries only a name. Unity's Scene also has members such as buildIndex, path
        /// and isLoaded.
        /// </summary>
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.ActiveScene };

        /// <summary>
        /// The scene replaces the current one at the start of the next frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            if (!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: it is not in the build settings.");
                return;
            }

            Engine.PendingScene = sceneName;
        }
    }
}
