// Stand-in for MiniJSON: writes dictionaries, lists, strings, numbers and bools as JSON text over Newtonsoft.Json.
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.None);
        }
    }
}
