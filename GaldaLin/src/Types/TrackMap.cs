/*
 * Defines the track map payload. TrackMapList batches TrackMap records that hold pit status and
 * lap distance, and it is registered and validated alongside the television schema.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.Types
{
    public class TrackMapList : RIS_Telemetry_Type
    {

        public List<TrackMap> TrackMap { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }
    }

    public class TrackMap : RIS_Telemetry_Type
    {
        public string Id { get; set; }

        public string Number { get; set; }

        public uint SeriesId { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }

        public bool IsInPit { get; set; }

        public double LapDistance { get; set; }
    }
}
