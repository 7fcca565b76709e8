/*
 * Defines the base telemetry payload. BaseTelemetryList batches BaseTelemetry records under one
 * timestamp, and it is the only type whose schema is registered and validated for this group. Both
 * classes derive from the empty RIS_Telemetry_Type base.
 */
using GaldaLin.Types.BaseTelemetryTypes;
using System;
using System.Collections.Generic;

namespace GaldaLin.Types
{
    [Serializable]
    public class BaseTelemetryList : RIS_Telemetry_Type
    {
        public List<BaseTelemetry>? BaseTelemetry { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }
    }
    public class BaseTelemetry : RIS_Telemetry_Type
    {
        public string? Id { get; set; }

        public string? Number { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }

        public double Speed { get; set; }

        public uint RPM { get; set; }

        public byte Gear { get; set; }

        public double Brake { get; set; }

        public double Throttle { get; set; }

        public double Steering { get; set; }

        public uint SeriesId { get; set; }

        public Hybrid HybridData { get; set; }
    }
}
