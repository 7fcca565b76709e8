/*
 * Tags an announcement as Official or RaceControl; the JSON carries the member name, not its
 * number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AnnouncementType
    {
        Official,
        RaceControl
    }
}
