/*
 * Maps scenes to EnumSceneType by name. It loads a scene by its enum name and raises OnLoadedScene
 * when a loaded scene's name parses to an enum value. CurrentScene falls back to Init for other
 * names.
 */
using System;
using BELREDOR.PB;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace BELREDOR.Misc
{
    /// <summary>
    /// 场景管理：场景名即 EnumSceneType 的名字
    /// </summary>
    public static class OMScenesManager
    {
        /// <summary>
        /// 场景加载完成
        /// </summary>
        public static event UnityAction<EnumSceneType> OnLoadedScene;

        static OMScenesManager()
        {
            // The hook is added in the static constructor, so it only reports loads made after the
            // class is first used.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                EnumSceneType sceneType;
                // Enum.TryParse also accepts numeric text, so a scene named "1" would report the
                // member whose value is 1.
                if (OnLoadedScene != null && Enum.TryParse(scene.name, out sceneType))
                {
                    OnLoadedScene(sceneType);
                }
            };
        }

        /// <summary>
        /// The active scene; one whose name is no EnumSceneType counts as Init.
        /// </summary>
        public static EnumSceneType CurrentScene
        {
            get
            {
                EnumSceneType sceneType;
                return Enum.TryParse(SceneManager.GetActiveScene().name, out sceneType) ? sceneType : EnumSceneType.Init;
            }
        }

        public static void LoadScene(EnumSceneType sceneType, LoadSceneMode mode)
        {
            // The scene must be in the build under exactly the enum member's name.
            SceneManager.LoadScene(sceneType.ToString(), mode);
        }
    }
}
