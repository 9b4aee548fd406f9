// Stand-in for the start-up set-up of the Unity port of Json.NET: JsonConvert.DefaultSettings
// returns one shared settings object holding the Unity converters and type-name binder. It is shared, so changes made to
// what DefaultSettings() returns (StudioSaveLoad.SetSettings) also apply to the calls without
// settings (BaseVersionConverter.UpconvertRecursive).
using System.Runtime.CompilerServices;

namespace Newtonsoft.Json.Converters
{
    public static class UnityJsonSettings
    {
        private static readonly object gate = new object();
        private static JsonSerializerSettings settings;

        /// <summary>Sets JsonConvert.DefaultSettings once; later calls do nothing.</summary>
        public static void Init()
        {
            lock (gate)
            {
                if (settings != null)
                {
                    return;
                }
                settings = new JsonSerializerSettings();
                settings.Converters.Add(new ColorConverter());
                settings.Converters.Add(new QuaternionConverter());
                settings.Converters.Add(new VectorConverter());
                settings.SerializationBinder = new UnityTypeNameBinder();
                JsonSerializerSettings shared = settings;
                JsonConvert.DefaultSettings = () => shared;
            }
        }

        [ModuleInitializer]
        internal static void InitOnLoad()
        {
            Init();
        }
    }
}
