// Stand-in for UnityEngine.SceneManagement and UnityEngine.Events and UnityEngine.Scripting:
// scenes that the host loads (their root objects, sceneLoaded / sceneUnloaded), UnityEvent and
// Preserve.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>A scene's handle; converts to and from int.</summary>
    public readonly struct SceneHandle : IEquatable<SceneHandle>
    {
        readonly int value;
        SceneHandle(int value) { this.value = value; }
        public static implicit operator SceneHandle(int value) => new SceneHandle(value);
        public static implicit operator int(SceneHandle handle) => handle.value;
        public static bool operator ==(SceneHandle a, SceneHandle b) => a.value == b.value;
        public static bool operator !=(SceneHandle a, SceneHandle b) => a.value != b.value;
        public bool Equals(SceneHandle other) => value == other.value;
        public override bool Equals(object obj) => obj is SceneHandle h && h.value == value;
        public override int GetHashCode() => value;
        public override string ToString() => value.ToString();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int id;
        public SceneHandle handle => id;
        public string path => SceneManager.Info(id)?.path ?? "";
        public string name => System.IO.Path.GetFileNameWithoutExtension(path);
        public bool isLoaded => SceneManager.Info(id)?.loaded ?? false;
        public bool IsValid() => SceneManager.Info(id) != null;
        /// <summary>
        /// Roots are returned for any id, loaded or not, whereas the engine throws
        /// ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() { var self = this; return EngineLoop.Roots.Where(g => g.sceneField.id == self.id).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a.id == b.id;
        public static bool operator !=(Scene a, Scene b) => a.id != b.id;
        public bool Equals(Scene other) => id == other.id;
        public override bool Equals(object obj) => obj is Scene s && s.id == id;
        public override int GetHashCode() => id;
    }
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal sealed class SceneInfo { public string path; public bool loaded; }
        static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo>();
        static readonly List<int> order = new List<int>();
        static int nextId = 1;
        internal static Scene loadingScene;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        internal static SceneInfo Info(int id) => scenes.TryGetValue(id, out var s) ? s : null;
        public static int sceneCount => order.Count(id => scenes[id].loaded);
        public static Scene GetSceneAt(int index) => new Scene { id = order.Where(id => scenes[id].loaded).ElementAt(index) };
        /// <summary>
        /// Only the root check is made: the target scene is not checked, while the engine throws
        /// for an invalid or unloaded scene.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { if (go.transform.parent) throw new ArgumentException("Gameobject is not a root in a scene"); go.sceneField = scene; }

        /// <summary>The host's part: objects created until EndLoad belong to a new scene at path.</summary>
        public static Scene BeginLoad(string path)
        {
            int id = nextId++; scenes[id] = new SceneInfo { path = path }; order.Add(id);
            return loadingScene = new Scene { id = id };
        }
        /// <summary>Marks the scene loaded and raises sceneLoaded, as the player does after Awake and OnEnable.</summary>
        public static void EndLoad(Scene scene, LoadSceneMode mode = LoadSceneMode.Single)
        {
            scenes[scene.id].loaded = true; loadingScene = default;
            sceneLoaded?.Invoke(scene, mode);
        }
        public static void Unload(Scene scene)
        {
            foreach (var root in scene.GetRootGameObjects()) Object.Destroy(root);
            EngineLoop.ProcessDestroys();
            scenes[scene.id].loaded = false; order.Remove(scene.id); scenes.Remove(scene.id);
            sceneUnloaded?.Invoke(scene);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public abstract class UnityEventBase
    {
    }
    /// <summary>
    /// Only listeners added through AddListener are kept and invoked; unlike UnityEvent, there are
    /// no persistent listeners set up in the inspector.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0) { foreach (var call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)] public sealed class PreserveAttribute : Attribute { }
}
