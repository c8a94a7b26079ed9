// Plain stand-in for the Unity engine (not the engine itself): SceneManager and Scene; the host registers a builder per scene.
using System;
using UnityEngine.Events;
using UnityEngine.Hosting;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly string m_Name;
        readonly int m_Index;

        internal Scene(string name, int index) { m_Name = name; m_Index = index; }

        public string name { get { return m_Name; } }
        public int buildIndex { get { return m_Index; } }
        public bool isLoaded { get { return m_Index >= 0; } }
        public bool IsValid() { return m_Index >= 0; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return Engine.activeScene; }

        public static int sceneCountInBuildSettings { get { return Engine.scenes.Count; } }

        /// <summary>The scene is loaded at the end of this frame.</summary>
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        /// <summary>
        /// The mode is ignored in this stub, so Additive acts as Single, unlike Unity, which keeps
        /// other scenes loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestLoad(sceneName, null); }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.scenes.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded", null);
                return;
            }
            Engine.RequestLoad(Engine.scenes[sceneBuildIndex].Key, null);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            Engine.RequestLoad(sceneName, op);
            return op;
        }

        /// <summary>
        /// Reports Single whatever mode was asked, unlike Unity, which passes the actual mode.
        /// </summary>
        internal static void RaiseLoaded(Scene s) { sceneLoaded?.Invoke(s, LoadSceneMode.Single); }
    }
}
