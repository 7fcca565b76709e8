using GaldaLin.EnumTypes;
using System;

namespace GaldaLin.Types
{
    /// <summary>
    /// Not derived from RIS_Telemetry_Type, but it is still registered and validated with the tire
    /// layouts.
    /// </summary>
    public class Tire
    {
        public string Id { get; set; }

        /// <summary>
        /// This attribute represents the information about tire type (black or red)
        /// By law we note that black tires are primary and red are alternates.
        /// </summary>
        public TireType TireType { get; set; }

        /// <summary>
        /// This attribute represents the lync telemetry reading for tire laps used.
        /// This value will reset when the pit update type == InLap.
        /// </summary>
        public uint LapsUsed { get; set; }

        /// <summary>
        /// This attribute represents the time stamp when the tire data on this message happened.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// This field represents the team short name
        /// </summary>
        public string? TeamShortName { get; set; }

        /// <summary>
        /// This field represents the car number
        /// </summary>
        public string? CarNo { get; set; }

        /// <summary>
        /// The enum values of TireUpdateLocation are part of the generated schema.
        /// </summary>
        public TireUpdateLocation UpdateLocation { get; set; }
    }
}
