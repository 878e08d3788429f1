// Stand-in for UnityEngine.SceneManagement: scenes are engine assets that are not written here, so
// loading a scene only swaps the active scene. Single mode destroys every root GameObject not kept
// by DontDestroyOnLoad; Additive keeps them. The swap and sceneLoaded happen at the start of the
// next frame, as the engine loads scenes then.
// Unloading a scene drops it from the loaded scenes; objects do not record their scene, so none is
// destroyed.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public string name => SceneManager.s_Scenes.TryGetValue(m_Handle, out string s) ? s : null;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<int, string> s_Scenes = new Dictionary<int, string>();
        private static int s_NextHandle;
        private static int s_Active;

        static SceneManager()
        {
            EngineLoop.ResetRequested += Clear;
            Clear();
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(s_Active);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            EngineLoop.Post(() =>
            {
                if (mode == LoadSceneMode.Single)
                {
                    foreach (GameObject root in GameObject.SceneRoots())
                    {
                        if (!root.m_DontDestroyOnLoad)
                        {
                            root.DestroyNow();
                        }
                    }
                    s_Scenes.Clear();
                }
                int handle = ++s_NextHandle;
                s_Scenes[handle] = sceneName;
                if (mode == LoadSceneMode.Single)
                {
                    s_Active = handle;
                }
                Debug.Log("SceneManager: loaded scene '" + sceneName + "' (" + mode + ")");
                sceneLoaded?.Invoke(new Scene(handle), mode);
                op.Complete();
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineLoop.Post(() =>
            {
                foreach (KeyValuePair<int, string> scene in new List<KeyValuePair<int, string>>(s_Scenes))
                {
                    if (scene.Key != s_Active && scene.Value == sceneName)
                    {
                        s_Scenes.Remove(scene.Key);
                        Debug.Log("SceneManager: unloaded scene '" + sceneName + "'");
                        break;
                    }
                }
                op.Complete();
            });
            return op;
        }

        /// <summary>Back to the first scene, which has no name.</summary>
        private static void Clear()
        {
            s_Scenes.Clear();
            s_Active = ++s_NextHandle;
            s_Scenes[s_Active] = "";
        }
    }
}
