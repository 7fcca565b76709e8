/*
 * Enumerates MGU run states with Description display text; OFF is zero and so is the default,
 * codes 0x05 to 0x07 have no member, and OTHER is 0x08.
 */
namespace GaldaLin.EnumTypes
{
    using System.ComponentModel;

    /// <summary>
    /// Run State of the MGU
    /// </summary>
    public enum MGURunState
    {
        [Description("Off")]
        OFF = 0x00,

        [Description("Standby")]
        STANDBY = 0x01,

        [Description("Torque Control")]
        TORQUE_CONTROL = 0x02,

        [Description("Fault")]
        FAULT = 0x03,

        [Description("Reset")]
        RESET = 0x04,

        [Description("Other")]
        OTHER = 0x08,
    }
}
