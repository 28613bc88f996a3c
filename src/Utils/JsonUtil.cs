/*
 * Holds one shared Newtonsoft settings object, built once, that leaves out null properties when
 * writing and keeps date-like strings as plain strings when reading.
 */
using Newtonsoft.Json;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class JsonUtil
    {
        public static JsonSerializerSettings DefaultSerializerSettings { get; }

        static JsonUtil()
        {
            DefaultSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
            };
        }
    }
}
