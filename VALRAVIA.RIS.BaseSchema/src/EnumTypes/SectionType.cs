/*
 * Section measures Speed, Time or SpeedAndTime; JSON holds the member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SectionType
    {
        Speed,
        Time,
        SpeedAndTime
    }
}
