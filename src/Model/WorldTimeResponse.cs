using System;
using Newtonsoft.Json;

namespace CALDATO.Xamarin.Common.Model
{
    /// <summary>
    /// The world time API's answer; only the UTC time is read.
    /// </summary>
    public class WorldTimeResponse
    {
        [JsonProperty("utc_datetime")]
        public DateTimeOffset UtcDatetime { get; set; }

        /// <summary>
        /// The offset is kept as sent, whatever the machine's time zone.
        /// </summary>
        public static WorldTimeResponse FromJson(string json) => JsonConvert.DeserializeObject<WorldTimeResponse>(json,
            new JsonSerializerSettings { DateParseHandling = DateParseHandling.DateTimeOffset });
    }
}
