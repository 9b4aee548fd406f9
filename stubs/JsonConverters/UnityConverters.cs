// Stand-in for the Unity JSON converters of the Unity port of Json.NET (Newtonsoft.Json.Converters):
// Color as {"r","g","b","a"}, Quaternion as {"x","y","z","w"}, Vector2/3 as {"x","y"[,"z"]}.
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Newtonsoft.Json.Converters
{
    public class ColorConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Color);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Color c = (Color)value;
            UnityJson.WriteObject(writer, ("r", c.r), ("g", c.g), ("b", c.b), ("a", c.a));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject o = UnityJson.ReadObject(reader);
            if (o == null)
            {
                return default(Color);
            }
            return new Color(UnityJson.Get(o, "r"), UnityJson.Get(o, "g"), UnityJson.Get(o, "b"), UnityJson.Get(o, "a"));
        }
    }

    public class QuaternionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Quaternion);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Quaternion q = (Quaternion)value;
            UnityJson.WriteObject(writer, ("x", q.x), ("y", q.y), ("z", q.z), ("w", q.w));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject o = UnityJson.ReadObject(reader);
            if (o == null)
            {
                return default(Quaternion);
            }
            return new Quaternion(UnityJson.Get(o, "x"), UnityJson.Get(o, "y"), UnityJson.Get(o, "z"), UnityJson.Get(o, "w"));
        }
    }

    /// <summary>
    /// Only Vector2 and Vector3 are converted here, whereas the library's VectorConverter also
    /// handles Vector4.
    /// </summary>
    public class VectorConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Vector2) || objectType == typeof(Vector3);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is Vector2 v2)
            {
                UnityJson.WriteObject(writer, ("x", v2.x), ("y", v2.y));
            }
            else
            {
                Vector3 v3 = (Vector3)value;
                UnityJson.WriteObject(writer, ("x", v3.x), ("y", v3.y), ("z", v3.z));
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject o = UnityJson.ReadObject(reader);
            if (objectType == typeof(Vector2))
            {
                return o == null ? default(Vector2) : new Vector2(UnityJson.Get(o, "x"), UnityJson.Get(o, "y"));
            }
            return o == null ? default(Vector3) : new Vector3(UnityJson.Get(o, "x"), UnityJson.Get(o, "y"), UnityJson.Get(o, "z"));
        }
    }

    internal static class UnityJson
    {
        public static void WriteObject(JsonWriter writer, params (string name, float value)[] fields)
        {
            writer.WriteStartObject();
            foreach ((string name, float value) in fields)
            {
                writer.WritePropertyName(name);
                writer.WriteValue(value);
            }
            writer.WriteEndObject();
        }

        /// <summary>The object at the reader, or null for a JSON null.</summary>
        public static JObject ReadObject(JsonReader reader)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            return JObject.Load(reader);
        }

        public static float Get(JObject o, string name)
        {
            JToken token = o[name];
            return token == null || token.Type == JTokenType.Null ? 0f : token.Value<float>();
        }
    }
}
