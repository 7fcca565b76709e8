/*
 * Kind of passing, Normal, PhotoCell1, PhotoCell2, Manual or PhotocellCamera; JSON uses these
 * exact names, casing included.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PassingType
    {
        Normal,
        PhotoCell1,
        PhotoCell2,
        Manual,
        PhotocellCamera,
    }
}
