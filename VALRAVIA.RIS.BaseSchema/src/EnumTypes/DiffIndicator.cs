/*
 * Marks a difference as Better, Worse or None, written to JSON as the member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DiffIndicator
    {
        None,
        Better,
        Worse
    }
}
