// Stand-in for BestHTTP.JSON: a small JSON codec over Newtonsoft.Json with the original's object shapes.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BestHTTP.JSON
{
    /// <summary>
    /// Decode gives Dictionary&lt;string, object&gt; for objects, List&lt;object&gt; for arrays,
    /// double for numbers, string, bool or null; Encode writes such shapes back.
    /// </summary>
    public static class Json
    {
        public static object Decode(string json)
        {
            bool success = true;
            return Decode(json, ref success);
        }

        public static object Decode(string json, ref bool success)
        {
            success = true;
            if (json == null)
            {
                success = false;
                return null;
            }
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    JToken token = JToken.ReadFrom(reader);
                    if (reader.Read())
                    {
                        success = false;
                        return null;
                    }
                    return ToPlain(token);
                }
            }
            catch (JsonException)
            {
                success = false;
                return null;
            }
        }

        public static string Encode(object json)
        {
            try
            {
                return JsonConvert.SerializeObject(json, Formatting.None);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> table = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        table[property.Name] = ToPlain(property.Value);
                    }
                    return table;
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(ToPlain(item));
                    }
                    return list;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.Boolean:
                    return (bool)((JValue)token).Value;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    JValue value = token as JValue;
                    return value != null && value.Value != null ? Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture) : null;
            }
        }
    }
}
