/*
 * Tire change states and compound types; each enum's first member is its default.
 */
namespace RentaVex.EnumTypes
{
    public enum TireState
    {
        New,
        Used,
        NoChange
    }

    public enum TireType
    {
        Primary,
        Alternate,
        Wets,
        Unknown
    }
}
