/*
 * Serializes to JSON as strings from EnumMember, not names: Discount is written "percent", Gift
 * "gift".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Awesome.Iiko.MtsClients.Enum
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PreferenceType
    {
        [EnumMember(Value = "percent")]
        Discount,
        [EnumMember(Value = "gift")]
        // ReSharper disable once InconsistentNaming
        Gift
    }
}
