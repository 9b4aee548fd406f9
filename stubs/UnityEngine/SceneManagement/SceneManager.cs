// Stand-in for Unity's SceneManager, Scene and LoadSceneMode (UnityEngine.SceneManagement): a registry of scene names; loading only records the name.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal Scene(string name, int handle)
        {
            this.name = name;
            this.handle = handle;
        }

        public string name { get; }

        public int handle { get; }

        public bool IsValid()
        {
            return handle > 0;
        }
    }

    public static class SceneManager
    {
        static readonly List<string> Loaded = new List<string> { "Main" };

        public static int sceneCount
        {
            get { return Loaded.Count; }
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(Loaded[index], index + 1);
        }

        public static Scene GetSceneByName(string name)
        {
            int i = Loaded.IndexOf(name);
            return i < 0 ? default(Scene) : new Scene(name, i + 1);
        }

        /// <summary>Records the scene as loaded (there are no scene assets; Single replaces the list).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The list changes at once in this stub, whereas Unity completes a LoadScene call in
            // the next frame.
            if (mode == LoadSceneMode.Single)
            {
                Loaded.Clear();
            }
            if (!Loaded.Contains(sceneName))
            {
                Loaded.Add(sceneName);
            }
        }

        public static bool SetActiveScene(Scene scene)
        {
            return scene.IsValid();
        }

        internal static void ResetState()
        {
            Loaded.Clear();
            Loaded.Add("Main");
        }
    }
}
