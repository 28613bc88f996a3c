/*
 * Writes enum values to JSON as their member name passed through StringUtils.ToConstantCase. When
 * the value has no public static member of that name, it writes the raw number, or throws if
 * AllowIntegerValues is off.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;

namespace CALDATO.Xamarin.Common.Utils
{
    public class GraphQLEnumConverter : StringEnumConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var enumString = ((Enum)value).ToString("G");
            // ToString("G") yields the number, or a comma-joined list for combined flags, when no
            // single member matches; GetMember then finds nothing and enumName is null.
            var enumName = value.GetType().GetMember(enumString, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly).FirstOrDefault()?.Name;

            if (String.IsNullOrEmpty(enumName))
            {
                if (!AllowIntegerValues)
                    throw new JsonSerializationException($"Integer value {value} is not allowed.");

                writer.WriteValue(value);
                return;
            }

            writer.WriteValue(StringUtils.ToConstantCase(enumName));
        }
    }
}
