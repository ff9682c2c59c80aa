namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>JSON text of plain data objects, for what the plugin keeps in preferences.</summary>
    public static class JsonSerializer
    {
        public static string Serialize(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}
