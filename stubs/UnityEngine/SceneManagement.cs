// Stand-in for the Unity engine's scene management, which does not run here: the scenes are built by
// the host, in code, when a script loads them.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        internal static readonly List<GameObject> objects = new();
        static string activeScene = "";

        /// <summary>
        /// Stand-in only: the host's builder of the objects of the scene being loaded.
        /// </summary>
        public static Action<string> builder;

        public static Scene GetActiveScene() => new Scene { name = activeScene };

        /// <summary>
        /// The old scene's objects are gone, with their pending Invokes, and the new ones start with
        /// the next frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            objects.ForEach(go => go.destroyed = true);
            objects.Clear();
            Time.invokes.Clear();
            activeScene = sceneName;
            builder?.Invoke(sceneName);
        }
    }
}
