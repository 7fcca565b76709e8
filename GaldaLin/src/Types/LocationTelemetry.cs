/*
 * Defines the location payload. LocationTelemetryList batches LocationTelemetry records under one
 * timestamp and is registered and validated as its own schema. Only GPS is a location field not
 * marked obsolete.
 */
using GaldaLin.Types.TelevisionTelemetryTypes;
using System;
using System.Collections.Generic;

namespace GaldaLin.Types
{
    public class LocationTelemetryList : RIS_Telemetry_Type
    {

        public List<LocationTelemetry>? LocationTelemetry { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }
    }
    public class LocationTelemetry : RIS_Telemetry_Type
    {
        public string Id { get; set; }

        public string Number { get; set; }

        public uint SeriesId { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }

        public GPSInfo GPS { get; set; }

        /// <summary>
        /// Obsolete only raises compiler warnings where these properties are used. They stay
        /// members of the type.
        /// </summary>
        [Obsolete("Not currently used or populated.")]
        public double Heading { get; set; }

        [Obsolete("Not currently used or populated.")]
        public AccelerationInfo Acceleration { get; set; }

        [Obsolete("Not currently used or populated.")]
        public double LapFraction { get; set; }

        [Obsolete("Not currently used or populated.")]
        public int LapNumber { get; set; }
    }
}
