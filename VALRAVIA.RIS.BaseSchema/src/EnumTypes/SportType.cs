/*
 * Sport of an event, serialized by member name; values start at None = 0 and follow declaration
 * order, so appending a member keeps existing numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VALRAVIA.RIS.BaseSchema.EnumTypes
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SportType
    {
        None,
        Karting,
        Motocross,
        CarRacing,
        BikeRacing,
        Cycling,
        IceSkating,
        Running,
        InlineSkating,
        StockCarRacing,
        Swimming,
        Other,
        CompetitionKarting,
        RentalKarting,
        OtherOnRoad,
        OtherOffRoad,
    }
}
