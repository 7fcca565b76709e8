/*
 * Time marker, None, Better, PersonalBest or OverallBest, serialized by member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TimeIndicator
    {
        None,
        Better,
        PersonalBest,
        OverallBest
    }
}
