/*
 * Lists the DCDC converter run states as codes, each with display text in a Description attribute;
 * the codes are gapped, and OTHER is hexadecimal 0x10, which is sixteen.
 */
namespace GaldaLin.EnumTypes
{
    using System.ComponentModel;

    /// <summary>
    /// Run state of the DCDC Converter
    /// </summary>
    public enum DCDCRunState
    {
        [Description("DCDC Sleep")]
        SLEEP = 0x01,

        [Description("DCDC Wakeup")]
        WAKEUP = 0x02,

        [Description("DCDC Power B Side")]
        POWER_B_SIDE = 0x04,

        [Description("DCDC Power A Side")]
        POWER_A_SIDE = 0x06,

        [Description("DCDC Shutdown")]
        SHUTDOWN = 0x09,

        [Description("Other State")]
        OTHER = 0x10,
    }
}
