/*
 * Unit for the Length and DistanceFromStartFinish values of tracks and timelines, written by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LengthUnit
    {
        Kilometer,
        Mile,
    }
}
