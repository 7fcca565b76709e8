/*
 * Five pressure trends; Steady is 0, so it is the default value.
 */
namespace RentaVex.EnumTypes
{
    public enum BarometricPressureState
    {
        Steady,
        Rising,
        Falling,
        RisingRapidly,
        FallingRapidly
    }
}
