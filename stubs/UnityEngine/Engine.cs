// Stand-in for the Unity player loop and its static services (Time, Application, Screen,
// Resources, PlayerPrefs, Debug): the frame loop runs Start, Update, coroutines, tweens,
// LateUpdate, Canvas.willRenderCanvases and then the deferred destroys. EngineLoop is the
// stand-in's own entry for the host and the tests; the game does not call it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<Transform> roots = new List<Transform>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        /// <summary>Raised after the coroutines of each frame; the tween engine runs here.</summary>
        public static event Action AfterUpdate;
        public static bool QuitRequested { get; set; }
        public static string PersistentDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DevilLink2Player");

        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        static int mainThread = Environment.CurrentManagedThreadId;
        public static bool IsMainThread => Environment.CurrentManagedThreadId == mainThread;
        /// <summary>Runs action on the main thread at the start of the next frame.</summary>
        public static void Post(Action action) => posted.Enqueue(action);
        public static IReadOnlyList<GameObject> Roots => roots.Select(t => t.gameObject).ToList();
        internal static void AddRoot(GameObject g) { if (!g.isAsset && !roots.Contains(g.transform)) roots.Add(g.transform); }
        internal static void RemoveRoot(GameObject g) => roots.Remove(g.transform);
        internal static IList<Transform> RootTransforms(GameObject g) => roots;
        internal static IEnumerable<T> AllObjects<T>(bool includeInactive) => roots.ToArray().SelectMany(r => r.gameObject.InChildren<T>(includeInactive));

        /// <summary>Turns an object built by the host into a prefab asset: out of the scene, no lifecycle, Instantiate's template.</summary>
        public static void MakeAsset(GameObject g) { RemoveRoot(g); foreach (var t in g.GetComponentsInChildren<Transform>(true)) t.gameObject.isAsset = true; g.active = true; }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is Behaviour b)) return;
            Register(b);
            if (c.gameObject.activeInHierarchy) Awaken(b);
        }
        internal static void Register(Behaviour b)
        {
            var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(b.GetType(), typeof(DefaultExecutionOrder), true);
            b.order = order?.order ?? 0; behaviours.Add(b);
        }
        static void Awaken(Behaviour b)
        {
            if (b.isDestroyed) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.enableCalled && !b.isDestroyed && b.gameObject.activeInHierarchy) { b.enableCalled = true; Send(b, "OnEnable"); }
        }
        internal static void HierarchyActiveChanged(GameObject g, bool before)
        {
            bool now = g.activeInHierarchy;
            if (now == before || g.isAsset) return;
            if (now) Activate(g); else Deactivate(g);
        }
        internal static void Activate(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.components.ToArray()) if (c is Behaviour b) Awaken(b);
            foreach (var child in g.transform.children.ToArray()) if (child.gameObject.active) Activate(child.gameObject);
        }
        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
                if (c is Behaviour b)
                {
                    if (b.enableCalled) { b.enableCalled = false; Send(b, "OnDisable"); }
                    if (b is MonoBehaviour m) m.StopAllCoroutines();
                }
            foreach (var child in g.transform.children.ToArray()) if (child.gameObject.active) Deactivate(child.gameObject);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awoken || b.isDestroyed || !b.gameObject.activeInHierarchy) return;
            if (b.enabled && !b.enableCalled) { b.enableCalled = true; Send(b, "OnEnable"); }
            else if (!b.enabled && b.enableCalled) { b.enableCalled = false; Send(b, "OnDisable"); }
        }
        internal static void UpgradeToRect(GameObject g)
        {
            var old = g.transform; var rect = new RectTransform { gameObject = g };
            rect.parentField = old.parentField; rect.children.AddRange(old.children); rect.m_LocalScale = old.m_LocalScale; rect.m_LocalRotation = old.m_LocalRotation;
            foreach (var child in rect.children) child.parentField = rect;
            var list = old.parentField != null ? old.parentField.children : roots; int i = list.IndexOf(old); if (i >= 0) list[i] = rect;
            g.components[g.components.IndexOf(old)] = rect; g.transform = rect; old.isDestroyed = true;
        }
        internal static void CheckDimensions(RectTransform rect)
        {
            if (rect.gameObject.isAsset || !rect.TakeSizeChange()) return;
            if (rect.gameObject.activeInHierarchy)
                foreach (var c in rect.gameObject.components.ToArray()) if (c is Behaviour b && b.enableCalled) Send(b, "OnRectTransformDimensionsChange");
            foreach (var child in rect.children.ToArray()) if (child is RectTransform r) CheckDimensions(r);
        }

        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (found != null) break;
            }
            return messages[(type, name)] = found;
        }
        static void Send(Behaviour b, string name, object argument = null)
        {
            var method = Message(b.GetType(), name);
            if (method == null) return;
            try { method.Invoke(b, method.GetParameters().Length == 0 ? null : new[] { argument }); }
            catch (TargetInvocationException error) { Debug.LogException(error.InnerException ?? error, b); }
        }
        /// <summary>Sends a message such as OnApplicationPause(true) to every enabled behaviour.</summary>
        public static void Broadcast(string name, object argument = null) { foreach (var b in Live()) if (b.enableCalled) Send(b, name, argument); }
        static List<Behaviour> Live() { behaviours.RemoveAll(b => b.isDestroyed); return behaviours.OrderBy(b => b.order).ToList(); }

        /// <summary>One frame: Start, Update, coroutines, tweens, LateUpdate, canvases, then deferred destroys.</summary>
        public static void RunFrame(double unscaledDeltaSeconds)
        {
            mainThread = Environment.CurrentManagedThreadId;
            while (posted.TryDequeue(out var action)) { try { action(); } catch (Exception error) { Debug.LogException(error); } }
            Time.Advance(unscaledDeltaSeconds);
            var live = Live();
            foreach (var b in live) if (b is MonoBehaviour && b.enableCalled && !b.started && !b.isDestroyed) { b.started = true; Send(b, "Start"); }
            foreach (var b in live) if (b.enableCalled && b.started && !b.isDestroyed) Send(b, "Update");
            foreach (var b in live) if (b is MonoBehaviour m && !b.isDestroyed) foreach (var c in m.coroutines.ToArray()) if (c.Ready && c.lastFrame != Time.frameCount) c.Step();
            AfterUpdate?.Invoke();
            foreach (var b in live) if (b.enableCalled && b.started && !b.isDestroyed) Send(b, "LateUpdate");
            Canvas.SendWillRenderCanvases();
            ProcessDestroys();
        }
        public static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0) { var batch = pendingDestroy.ToArray(); pendingDestroy.Clear(); foreach (var o in batch) DestroyNow(o); }
        }
        internal static void ScheduleDestroy(Object o) { if (o && !pendingDestroy.Contains(o)) pendingDestroy.Add(o); }
        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) Deactivate(g);
                foreach (var t in g.GetComponentsInChildren<Transform>(true).Reverse()) foreach (var c in t.gameObject.components.ToArray()) if (c is Behaviour b && b.awoken) { b.awoken = false; Send(b, "OnDestroy"); }
                if (g.transform.parentField != null) g.transform.parentField.children.Remove(g.transform); else RemoveRoot(g);
                foreach (var t in g.GetComponentsInChildren<Transform>(true)) { foreach (var c in t.gameObject.components) c.isDestroyed = true; t.gameObject.isDestroyed = true; }
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
            else if (o is Component c)
            {
                if (c is Behaviour b) { if (b.enableCalled) { b.enableCalled = false; Send(b, "OnDisable"); } if (b is MonoBehaviour m) m.StopAllCoroutines(); if (b.awoken) { b.awoken = false; Send(b, "OnDestroy"); } }
                c.gameObject.components.Remove(c); c.isDestroyed = true;
            }
            else o.isDestroyed = true;
        }
        /// <summary>Application.Quit's end: OnApplicationQuit, then every object is destroyed (OnDisable, OnDestroy).</summary>
        public static void Shutdown()
        {
            Broadcast("OnApplicationQuit");
            foreach (var root in roots.ToArray()) DestroyNow(root.gameObject);
            ProcessDestroys();
            PlayerPrefs.Save();
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static double timeAsDouble { get; private set; }
        public static double unscaledTimeAsDouble { get; private set; }
        public static float time => (float)timeAsDouble;
        public static float unscaledTime => (float)unscaledTimeAsDouble;
        public static int frameCount { get; private set; }
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;
        internal static void Advance(double unscaled)
        {
            // The clamp to maximumDeltaTime also limits unscaledDeltaTime in this stub, while
            // Unity caps only deltaTime and lets unscaledDeltaTime follow real time; for example,
            // 0.5 s passed in gives 0.3333 s for both.
            unscaled = Math.Max(0, Math.Min(unscaled, maximumDeltaTime));
            frameCount++; unscaledDeltaTime = (float)unscaled; unscaledTimeAsDouble += unscaled;
            deltaTime = (float)(unscaled * timeScale); timeAsDouble += unscaled * timeScale;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static class Application
    {
        public static bool isPlaying => true;
        public static string persistentDataPath => EngineLoop.PersistentDataPath;
        /// <summary>
        /// Only the three desktop players are ever reported here, never an editor or mobile
        /// platform, unlike Unity, which reports the platform it actually runs on.
        /// </summary>
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        /// <summary>Asks the player to quit; the host ends the loop and runs EngineLoop.Shutdown.</summary>
        public static void Quit() => EngineLoop.QuitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 430 by 932 in this stub, whereas Unity reports the real
        /// window or display size.
        /// </summary>
        public static int width => 430;
        public static int height => 932;
        /// <summary>
        /// safeArea is the whole fixed screen here, while Unity gives the area clear of notches and
        /// rounded corners on devices that have them.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
    }

    public static class Resources
    {
        /// <summary>No assets ship with the stand-in: every load is null.</summary>
        public static T Load<T>(string path) where T : Object => null;
        public static Object Load(string path) => null;
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
        /// <summary>
        /// Only Font gets a new font named after the file; any other type gives null, while Unity
        /// loads the built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => typeof(T) == typeof(Font) ? (T)(Object)new Font(Path.GetFileNameWithoutExtension(path)) : null;
    }

    /// <summary>Kept in memory and written to PlayerPrefs.txt in the persistent data folder on Save and at quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath)) foreach (var line in File.ReadAllLines(FilePath)) { int tab = line.IndexOf('\t'); if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1); }
                return values;
            }
        }
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString();
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void Save()
        {
            if (values == null) return;
            Directory.CreateDirectory(Application.persistentDataPath);
            // Line breaks in a value are written as spaces, so a multi-line string comes back
            // changed after a reload, whereas Unity keeps the text as it was set.
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + p.Value.Replace("\n", " ")));
        }
        /// <summary>Forgets what was read, for a new persistent data folder.</summary>
        public static void Reload() => values = null;
    }

    public static class Debug
    {
        /// <summary>Every line the game logs, with its level; the host and tests read it.</summary>
        public static event Action<LogType, string> Logged;
        static void Write(LogType level, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine(level + ": " + text);
            Logged?.Invoke(level, text);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context argument is ignored in these overloads, while Unity uses it to link the
        /// message to that object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
    }
    public enum LogType { Error, Assert, Warning, Log, Exception }
}
