// Stand-in for MiniJSON: Json.Deserialize parses with Newtonsoft.Json and hands back MiniJSON's plain types.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Objects become Dictionary&lt;string,object&gt;, arrays List&lt;object&gt;, integers long,
        /// other numbers double, then string, bool and null. Text that is not JSON gives null.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            try
            {
                JsonTextReader reader = new JsonTextReader(new StringReader(json));
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                return Plain(JToken.ReadFrom(reader));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Plain(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> obj = new Dictionary<string, object>();
                    foreach (JProperty p in ((JObject)t).Properties())
                        obj[p.Name] = Plain(p.Value);
                    return obj;
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken v in (JArray)t)
                        list.Add(Plain(v));
                    return list;
                case JTokenType.Integer:
                    return (long)t;
                case JTokenType.Float:
                    return (double)t;
                case JTokenType.Boolean:
                    return (bool)t;
                case JTokenType.Null:
                    return null;
                default:
                    return (string)t;
            }
        }
    }
}
