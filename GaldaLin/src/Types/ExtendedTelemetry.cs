using GaldaLin.EnumTypes;
using GaldaLin.Types.ExtendedTelemetryTypes;
using System;
using System.Collections.Generic;

namespace GaldaLin.Types
{
    [Serializable]
    public class ExtendedTelemetryList : RIS_Telemetry_Type
    {

        /// <summary>
        /// The list is nullable. The per-car entries carry their own Id, Number and SeriesId.
        /// </summary>
        public List<ExtendedTelemetry>? ExtendedTelemetry { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }
    }
    public class ExtendedTelemetry : RIS_Telemetry_Type
    {

        /// <summary>
        /// Id and Number have no nullable marker, so the generated schema requires non-null
        /// strings. This differs from BaseTelemetry.
        /// </summary>
        public string Id { get; set; }

        public string Number { get; set; }

        public uint SeriesId { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }

        /// <summary>
        /// This attribute will indicate the last timeline that the driver updated. If this value
        /// is set to 0 it is a "genuine" indicator that no sort of communication was made on track.
        /// 
        /// Ex timeline = 20250301-00000020
        /// </summary>
        public uint LastTimeline { get; set; }

        /// <summary>
        /// This attribute represents the number of laps a certain car has completed.
        /// </summary>
        public short LapNumber { get; set; }

        /// <summary>
        /// This attribute represents the fuel usage per lap for this extended telemetry message.
        /// </summary>
        public double FuelUsed { get; set; }

        /// <summary>
        /// This attribute indicates if the throttle needs to be capped / pulled
        /// </summary>
        public bool PLC { get; set; }

        /// <summary>
        /// Get information about overtake availability
        /// </summary>
        public OvertakeInfo Overtake { get; set; }

        /// <summary>
        /// This atrribute represents the throttle position in percentage.
        /// </summary>
        public double Throttle { get; set; }

        /// <summary>
        /// This attribute represents the data source type or enum.
        /// </summary>
        public DataProviderType DataProviderType { get; set; }

        /// <summary>
        /// This attribute represents the fuel flow sensor related data.
        /// </summary>
        public FuelFlowSensor FuelFlowSensor { get; set; }

        /// <summary>
        /// This attribute represents the fire bottle related data.
        /// </summary>
        public FireBottle? FireBottle { get; set; }

        /// <summary>
        /// WheelSpeed here is a nullable type, unlike the four-element tuple with the same name in
        /// SpecialTelemetry.
        /// </summary>
        public WheelSpeed? WheelSpeed { get; set; }

    }
}
