/*
 * Turns an object into JSON text for the log, handed on to Newtonsoft.Json.
 */
namespace Plugin.Client.Common.Helpers
{
    public static class JsonConverter
    {
        public static string SerializeObject(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }
    }
}
