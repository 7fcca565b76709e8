/*
 * Track flag conditions, numbered upward from Green = 0 in declaration order.
 */
namespace GaldaLin.EnumTypes;

public enum FlagState
{
    Green = 0,
    Yellow,
    Red,
    White,
    Checkered,
    Cold,
    Warm
}
