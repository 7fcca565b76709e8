/*
 * Passing status, Normal, Deleted or Invalid, serialized by member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PassingState
    {
        Normal,
        Deleted,
        Invalid
    }
}
