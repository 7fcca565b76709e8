/*
 * Data object holding a run's settings: name, type, start timestamp, lap-counting rules, ignored
 * timelines and auto-finish limits by laps, time and method.
 */
using System;
using VALRAVIA.RIS.BaseSchema.EnumTypes;
using Newtonsoft.Json;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class Run
    {
        public uint RunId { get; set; }

        public uint EventId { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public bool IsRunning { get; set; }

        public bool HasData { get; set; }

        public RunType RunType { get; set; }

        public long StartTimestampSeconds { get; set; }

        public bool StartOnGreen { get; set; }

        /// <summary>
        /// Serves as an alias: reads and writes go straight to AutoFinishLaps, and JsonIgnore
        /// leaves it out of Newtonsoft.Json output so the value is written once, under
        /// AutoFinishLaps.
        /// </summary>
        [Obsolete("FinishAtLap is obsolete. Please use AutoFinishLaps from now on.")]
        [JsonIgnore]
        public uint FinishAtLap
        {
            get => AutoFinishLaps;
            set => AutoFinishLaps = value;
        }

        public long MinimumLapTime { get; set; }

        public bool CountFirstPassing { get; set; }

        public bool CountDuringYellowFlag { get; set; }

        public bool CountDuringRedFlag { get; set; }

        public bool HasStaggeredStart { get; set; }

        public uint[] IgnoredTimelineIds { get; set; }

        /// <summary>
        /// Also reachable through the obsolete FinishAtLap property.
        /// </summary>
        public uint AutoFinishLaps { get; set; }

        public long AutoFinishTime { get; set; }

        public AutoFinishMethod AutoFinishMethod { get; set; }

        public bool ShouldStopRaceClockUnderRed { get; set; }

        public bool IsGroupCompetitorLookupEnabled { get; set; }

        public bool CountAllSectionTimes { get; set; }
    }
}
