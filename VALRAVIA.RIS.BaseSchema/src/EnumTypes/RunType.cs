/*
 * Kind of run, Practice, Qualify or Race, written to JSON as the name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RunType
    {
        Practice,
        Qualify,
        Race
    }
}
