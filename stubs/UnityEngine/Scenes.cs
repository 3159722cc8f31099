// Stand-in for UnityEngine.SceneManagement. Scenes are not files here: the host registers a
// function that builds each scene's objects, under the scene's path (its name is the file name).
// A Single load destroys the other scenes' objects, but not those kept with DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's AsyncOperation, this one has no allowSceneActivation, so a finished scene
    /// load cannot be held back before it activates.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single, Additive
    }

    public struct Scene
    {
        internal readonly int handle;

        internal Scene(int handle)
        {
            this.handle = handle;
        }

        public string name => SceneManager.Name(handle);
        public string path => SceneManager.PathOf(handle);

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<int, string> paths = new Dictionary<int, string> { { 0, "" }, { DontDestroyOnLoadHandle, "DontDestroyOnLoad" } };
        static readonly List<int> loaded = new List<int> { 0 };
        static int activeHandle, nextHandle = 1, buildingHandle;

        /// <summary>Stand-in-only: the function that builds the scene at this path.</summary>
        public static void RegisterScene(string path, Action build) => builders[path] = build;

        public static int sceneCount => loaded.Count;

        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);

        public static Scene GetActiveScene() => new Scene(activeHandle);

        /// <summary>sceneName is a registered scene's name or path.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            string path = builders.Keys.FirstOrDefault(p => p == sceneName || Path.GetFileNameWithoutExtension(p) == sceneName);
            if (path == null)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            int frame = 0;
            // Half way after one frame; built, woken and done on the next.
            Host.Defer(() =>
            {
                if (frame++ == 0)
                {
                    // This is a fixed 0.5 whatever the scene. Unity instead reports the loader's
                    // real progress, which holds at 0.9 until the scene activates.
                    op.progress = 0.5f;
                    return false;
                }
                Load(path, mode);
                op.Finish();
                return true;
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            Host.Defer(() =>
            {
                Unload(scene.handle);
                op.Finish();
                return true;
            });
            return op;
        }

        static void Load(string path, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (int handle in loaded.ToList())
                    Unload(handle);
            }
            int newHandle = nextHandle++;
            paths[newHandle] = path;
            loaded.Add(newHandle);
            if (mode == LoadSceneMode.Single)
            {
                activeHandle = newHandle;
                Time.LevelLoaded();
            }
            Debug.Log($"Scene loaded: {Path.GetFileNameWithoutExtension(path)} ({mode})");
            buildingHandle = newHandle;
            try
            {
                Host.Build(() =>
                {
                    builders[path]();
                    return 0;
                });
            }
            finally
            {
                buildingHandle = 0;
            }
        }

        static void Unload(int handle)
        {
            if (!loaded.Contains(handle))
                return;
            foreach (var go in Host.AllGameObjects().Where(g => g.transform.parent == null && g.sceneHandle == handle))
                Object.Destroy(go);
            loaded.Remove(handle);
            if (activeHandle == handle)
                activeHandle = loaded.Count > 0 ? loaded[0] : 0;
            Debug.Log($"Scene unloaded: {Name(handle)}");
        }

        internal static int HandleForNewObject() => buildingHandle != 0 ? buildingHandle : activeHandle;

        internal static bool IsLoaded(Scene scene) => scene.handle == DontDestroyOnLoadHandle || loaded.Contains(scene.handle);

        internal static string PathOf(int handle) => paths.TryGetValue(handle, out var p) ? p : "";

        internal static string Name(int handle) => handle == DontDestroyOnLoadHandle ? "DontDestroyOnLoad" : Path.GetFileNameWithoutExtension(PathOf(handle));
    }
}
