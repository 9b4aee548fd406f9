using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVioHost
{
    /// <summary>
    /// The main scene in its plainest form: the managers the code finds through Instance and
    /// FindObjectOfType, with the scene references they read. Built inactive and then activated, so
    /// every reference is set before the first Awake, as when the engine loads a scene.
    /// </summary>
    public static class MainScene
    {
        public static GameObject Build()
        {
            GameObject root = new GameObject("Main Scene");
            root.SetActive(false);
            Add<EventsManager>(root, "EventsManager");
            root.SetActive(true);
            return root;
        }

        static T Add<T>(GameObject root, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            return go.AddComponent<T>();
        }
    }
}
