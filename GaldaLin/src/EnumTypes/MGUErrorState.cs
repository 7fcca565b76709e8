/*
 * Enumerates MGU error codes, each paired with display text in a Description attribute; NO_FAULT
 * is zero, so a default-initialised field of this type reads as no error.
 */
namespace GaldaLin.EnumTypes
{
    using System.ComponentModel;

    /// <summary>
    /// Error state of the MGU
    /// </summary>
    public enum MGUErrorState
    {
        [Description("No Error")]
        NO_FAULT = 0x0000,

        [Description("Overspeed or Stall")]
        OVERSPEED_OR_STALL = 0x01,

        [Description("Torque Limit")]
        TORQUE_LIMIT = 0x02,

        [Description("Bus Voltage Range")]
        BUS_VOLTAGE_RANGE = 0x03,

        [Description("High Temperature")]
        HIGH_TEMPERATURE = 0x04,

        [Description("Software/Calibration")]
        SOFTWARE_CALIBRATION = 0x05,

        [Description("Cooling System")]
        COOLING_SYSTEM = 0x06,

        [Description("Communications")]
        COMMUNICATIONS = 0x07,

        [Description("Gate Driver Hardware")]
        GATE_DRIVER_HARDWARE = 0x08,

        [Description("Phase Overcurrent")]
        PHASE_OVERCURRENT = 0x09,

        [Description("Ignition / Enable")]
        IGNITION_ENABLE = 0x0A,

        /// <summary>
        /// The codes skip 0x0B and 0x0D, so casting either raw value yields an unnamed member with
        /// no Description.
        /// </summary>
        [Description("Standby Fault")]
        STANDBY_FAULT = 0x0C,

        [Description("FOC Control")]
        FOC_CONTROL = 0x0E,

        [Description("Critical Temperature")]
        CRITICAL_TEMPERATURE = 0x0F,

        /// <summary>
        /// Written 0x0010, this equals sixteen, one past CRITICAL_TEMPERATURE at fifteen.
        /// </summary>
        [Description("Other Error")]
        OTHER_FAULT = 0x0010,
    }
}
