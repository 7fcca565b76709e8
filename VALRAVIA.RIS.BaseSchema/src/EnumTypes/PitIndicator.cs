/*
 * Pit status, None, EnteredPit, InPit or ExitedPit, serialized by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PitIndicator
    {
        None,
        EnteredPit,
        InPit,
        ExitedPit
    }
}
