/*
 * Tire kinds, each tagged with a one-letter Description; Primary, at zero, is the default.
 */
namespace GaldaLin.EnumTypes;

using System.ComponentModel;

public enum TireType
{
    [Description("P")]
    Primary = 0,

    [Description("A")]
    Alternate,

    [Description("W")]
    Wets,

    [Description("U")]
    Unknown
}
