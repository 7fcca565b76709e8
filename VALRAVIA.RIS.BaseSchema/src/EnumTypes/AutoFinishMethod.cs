/*
 * Selects the automatic finish rule: None, by time, by laps, both, either, or the Individual
 * variants.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AutoFinishMethod
    {
        None,
        Time,
        Laps,
        TimeAndLaps,
        TimeOrLaps,
        IndividualLaps,
        IndividualTime
    }
}
