// Stand-in for UnityEngine.SceneManagement: additive loading from the scene builders that the start
// (example/) registers in place of scene files, unloading, and GetSceneByName.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        internal readonly List<GameObject> objects = new List<GameObject>();
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }
    }

    public class AsyncOperation
    {
    }

    public static class SceneManager
    {
        internal static readonly Scene dontDestroyOnLoad = new Scene { name = "DontDestroyOnLoad", isLoaded = true };
        internal static readonly List<Scene> scenes = new List<Scene> { dontDestroyOnLoad };
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        /// <summary>The start registers what each scene file would hold; loading runs the builder.</summary>
        public static void RegisterScene(string sceneName, Action build) => builders[sceneName] = build;

        public static IEnumerable<string> loadedSceneNames => scenes.Where(s => s != dontDestroyOnLoad).Select(s => s.name).ToList();

        internal static Scene activeScene => scenes.FirstOrDefault(s => s != dontDestroyOnLoad);

        /// <summary>Builds every object with its fields first, then Awake and OnEnable in scene order.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var loaded in scenes.Where(s => s != dontDestroyOnLoad).ToList()) UnloadSceneAsync(loaded.name);
            }

            var scene = new Scene { name = sceneName, isLoaded = true };
            Scene outerScene = Engine.loadingScene;
            bool outerBuilding = Engine.building;
            scenes.Add(scene);
            Engine.loadingScene = scene;
            Engine.building = true;
            try
            {
                builders[sceneName]();
            }
            finally
            {
                Engine.building = outerBuilding;
            }

            Engine.WakeTree(scene.objects);
            Engine.loadingScene = outerScene;
        }

        /// <summary>The scene is gone at once; its objects are destroyed at the end of the frame.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = scenes.FirstOrDefault(s => s.name == sceneName && s != dontDestroyOnLoad);
            if (scene == null) return null;
            scene.isLoaded = false;
            scenes.Remove(scene);
            foreach (var gameObject in scene.objects.Where(o => o.transform.parent == null)) Object.Destroy(gameObject);
            return new AsyncOperation();
        }

        public static Scene GetSceneByName(string name) => scenes.FirstOrDefault(s => s.name == name && s != dontDestroyOnLoad) ?? new Scene { name = name };
    }
}
