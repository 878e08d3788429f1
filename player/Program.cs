// Does the Unity player's part for the app: calls the [RuntimeInitializeOnLoadMethod] methods,
// loads the first scene and puts its startup object on a root GameObject (the scene itself is an
// engine asset and is not written), then runs frames until the app quits or the time given on
// the command line (seconds) is up, logging to the console.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        /// <summary>The first scene, and the one code-only component it holds.</summary>
        private const string FirstScene = "Init";
        private const string StartupComponent = "BELREDOR.PB.PictureBookManager";

        public static int Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : float.PositiveInfinity;
            Start();
            EngineLoop.RunFor(seconds);
            if (!EngineLoop.QuitRequested)
            {
                Application.Quit();
                EngineLoop.RunFrame();
            }
            return 0;
        }

        /// <summary>Starts the app as the player does, up to its first frame.</summary>
        public static void Start()
        {
            Assembly app = Assembly.Load("PictureBooks");
            RunInitializers(app, RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadScene(FirstScene);
            EngineLoop.RunFrame();
            new GameObject("PictureBookManager").AddComponent(app.GetType(StartupComponent, true));
            RunInitializers(app, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        private static void RunInitializers(Assembly app, RuntimeInitializeLoadType when)
        {
            foreach (MethodInfo m in app.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                var attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (attribute != null && attribute.loadType == when)
                {
                    m.Invoke(null, null);
                }
            }
        }
    }
}
