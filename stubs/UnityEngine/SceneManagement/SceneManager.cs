// Stand-in for UnityEngine.SceneManagement (Unity engine): the names of the loaded scenes and the load events.
// The game's scenes are not in this repository: loading one records it, replaces the objects of the old scene
// (LoadSceneMode.Single, objects kept with DontDestroyOnLoad stay) and raises sceneLoaded; it adds no objects. The
// objects made while a scene is active belong to it, and unloading the scene destroys them at once, before the objects
// of a scene loaded after it wake.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }

        public string name { get; }
        public int buildIndex { get; }
        public string path => name;
        public bool isLoaded { get { string n = name; return n != null && SceneManager.s_Loaded.Any(s => s.name == n); } }
        public bool IsValid() => name != null;

        public GameObject[] GetRootGameObjects()
        {
            string n = name;
            return GameObject.s_All.Where(g => !Object.IsNull(g) && g.transform.parent == null && !g.m_DontDestroyOnLoad && g.m_SceneName == n).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
        public override bool Equals(object other) => other is Scene s && s == this;
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        internal static readonly List<Scene> s_Loaded = new List<Scene>();
        private static Scene s_Active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => s_Loaded.Count;

        public static Scene GetActiveScene() => s_Active;

        public static Scene GetSceneAt(int index) => s_Loaded[index];

        public static Scene GetSceneByName(string name) => s_Loaded.FirstOrDefault(s => s.name == name);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Scene old = s_Active;
            s_Active = scene;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static void LoadScene(int sceneBuildIndex) => LoadScene("Scene" + sceneBuildIndex, LoadSceneMode.Single);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (Scene old in s_Loaded.ToArray()) sceneUnloaded?.Invoke(old);
                foreach (GameObject root in GameObject.s_All.Where(g => !Object.IsNull(g) && g.transform.parent == null && !g.m_DontDestroyOnLoad).ToArray()) Object.Destroy(root);
                s_Loaded.Clear();
            }
            var scene = new Scene(sceneName, s_Loaded.Count);
            s_Loaded.Add(scene);
            if (mode == LoadSceneMode.Single || !s_Active.IsValid()) SetActiveScene(scene);
            sceneLoaded?.Invoke(scene, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = GetSceneByName(sceneName);
            if (scene.IsValid())
            {
                foreach (GameObject root in scene.GetRootGameObjects()) Object.DestroyImmediate(root);
                s_Loaded.Remove(scene);
                if (s_Active == scene) s_Active = s_Loaded.FirstOrDefault();
                sceneUnloaded?.Invoke(scene);
            }
            return new AsyncOperation();
        }

        internal static void Reset()
        {
            s_Loaded.Clear();
            s_Active = default(Scene);
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
