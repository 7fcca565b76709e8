/*
 * Special flag value, Normal, White, Finish or Stop; Json.NET writes the name string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FlagStateSpecial
    {
        Normal,
        White,
        Finish,
        Stop
    }
}
