/*
 * Defines the television payload. TelevisionTelemetryList batches TelevisionTelemetry records
 * under one timestamp and is validated together with TrackMapList. Each record combines lap
 * distance, GPS and acceleration with tire, hybrid and overtake status. It reuses GPSInfo, also
 * used by LocationTelemetry, and OvertakeInfo, also used by ExtendedTelemetry.
 */
using GaldaLin.Types.ExtendedTelemetryTypes;
using GaldaLin.Types.TelevisionTelemetryTypes;
using System;
using System.Collections.Generic;

namespace GaldaLin.Types
{
    [Serializable]
    public class TelevisionTelemetryList : RIS_Telemetry_Type
    {

        public List<TelevisionTelemetry> TelevisionTelemetry { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }
    }
    public class TelevisionTelemetry : RIS_Telemetry_Type
    {
        public string Id { get; set; }

        public string Number { get; set; }

        public uint SeriesId { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }

        public double LapDistance { get; set; }

        public AccelerationInfo Acceleration { get; set; }

        public GPSInfo GPS { get; set; }

        /// <summary>
        /// This attribute indicates the last timeline that the driver updated for the
        /// fastest lap msc.
        /// </summary>
        public uint LastTimeline { get; set; }

        public uint TireLapsUsed { get; set; }

        public bool HybridAvailable { get; set; }

        public uint HybridLapPctRemain { get; set; }

        public OvertakeInfo Overtake { get; set; }
    }
}
