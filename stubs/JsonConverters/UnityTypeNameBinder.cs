// Stand-in for the type names a Unity player writes in $type: its UnityEngine types live in
// UnityEngine.CoreModule and its core library is mscorlib. Saved projects name them so, and files
// naming them so are read back into this build's types.
using System;
using Newtonsoft.Json.Serialization;

namespace Newtonsoft.Json.Converters
{
    public class UnityTypeNameBinder : DefaultSerializationBinder
    {
        private const string Unity = "UnityEngine.CoreModule";
        private static readonly string Here = typeof(UnityEngine.Color).Assembly.GetName().Name;

        public override Type BindToType(string assemblyName, string typeName)
        {
            return base.BindToType(assemblyName == Unity ? Here : assemblyName, typeName.Replace(", " + Unity + "]", ", " + Here + "]"));
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            base.BindToName(serializedType, out assemblyName, out typeName);
            assemblyName = ToUnity(", " + assemblyName).Substring(2);
            typeName = ToUnity(typeName);
        }

        private static string ToUnity(string name)
        {
            return name.Replace(", " + Here + ",", ", " + Unity + ",").Replace(", System.Private.CoreLib,", ", mscorlib,");
        }
    }
}
