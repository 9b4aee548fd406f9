// Stand-in for the start-up set-up of the Unity port of Json.NET: when the stand-ins load,
// JsonConvert.DefaultSettings is set to return one shared settings object holding the Unity
// converters and type-name binder. It is shared, so changes made to what DefaultSettings() returns
// (StudioSaveLoad.SetSettings) also apply to the calls without settings (BaseVersionConverter.UpconvertRecursive).
using System.Runtime.CompilerServices;

namespace Newtonsoft.Json.Converters
{
    internal static class UnityJsonSettings
    {
        [ModuleInitializer]
        internal static void Init()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Converters.Add(new ColorConverter());
            settings.Converters.Add(new QuaternionConverter());
            settings.Converters.Add(new VectorConverter());
            settings.SerializationBinder = new UnityTypeNameBinder();
            JsonConvert.DefaultSettings = () => settings;
        }
    }
}
