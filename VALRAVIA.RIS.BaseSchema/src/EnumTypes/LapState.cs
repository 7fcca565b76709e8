/*
 * Lap status, Normal, Deleted or Invalid; same member names as PassingState but a separate type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LapState
    {
        Normal,
        Deleted,
        Invalid
    }
}
