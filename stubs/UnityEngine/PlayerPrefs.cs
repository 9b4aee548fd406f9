// Stand-in for Unity's PlayerPrefs (UnityEngine): int/string keys persisted as JSON in Application.persistentDataPath/PlayerPrefs.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly object Gate = new object();
        static Store _store;
        static string _loadedFrom;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        // Loads the file of the current persistentDataPath (reloading if the path changed).
        static Store Current()
        {
            string path = FilePath;
            if (_store is null || _loadedFrom != path)
            {
                _store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                _loadedFrom = path;
            }
            return _store;
        }

        static void Remove(Store s, string key)
        {
            s.ints.Remove(key);
            s.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            lock (Gate)
            {
                Store s = Current();
                Remove(s, key);
                s.ints[key] = value;
                // Writing the file on every set differs from Unity, which keeps changes in memory
                // until Save is called or the application quits.
                Save();
            }
        }

        public static void SetString(string key, string value)
        {
            lock (Gate)
            {
                Store s = Current();
                Remove(s, key);
                s.strings[key] = value ?? "";
                Save();
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (Gate)
            {
                return Current().strings.TryGetValue(key, out string v) ? v : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (Gate)
            {
                Store s = Current();
                return s.ints.ContainsKey(key) || s.strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (Gate)
            {
                Remove(Current(), key);
                Save();
            }
        }

        public static void DeleteAll()
        {
            lock (Gate)
            {
                _store = new Store();
                _loadedFrom = FilePath;
                Save();
            }
        }

        /// <summary>Writes the keys to disk (every setter already does).</summary>
        public static void Save()
        {
            lock (Gate)
            {
                Store s = Current();
                string path = FilePath;
                string tmp = path + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(s, Formatting.Indented));
                File.Move(tmp, path, true);
            }
        }

        // Drops the in-memory copy so the next access reads the file again.
        internal static void Forget()
        {
            lock (Gate)
            {
                _store = null;
                _loadedFrom = null;
            }
        }
    }
}
