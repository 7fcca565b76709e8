/*
 * Passing quality, ordered VeryLow to High so the underlying values rise from 0 to 3; JSON holds
 * the name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PassingQuality
    {
        VeryLow,
        Low,
        Medium,
        High
    }
}
