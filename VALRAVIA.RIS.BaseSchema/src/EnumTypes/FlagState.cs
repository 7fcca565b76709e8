/*
 * Track flag state, from WarmUp through Green, Yellow, YellowNotCounting and Red, serialized by
 * name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FlagState
    {
        WarmUp,
        Green,
        Yellow,
        YellowNotCounting,
        Red,
    }
}
