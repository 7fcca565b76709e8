/*
 * Data object summarizing a run's state: clock values, leader details and lap counts, laps and
 * time to go, best lap, the current flag state, and totals of green, yellow and red time.
 */
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class RunInfo
    {
        public uint RunId { get; set; }

        public uint EventId { get; set; }

        public LengthUnit LengthUnit { get; set; }

        public ulong TimeOfDay { get; set; }

        public ulong ElapsedTime { get; set; }

        public uint LeadChanges { get; set; }

        /// <summary>
        /// LeaderId, LeaderNr and LeaderName describe the same leader by id, by number string and
        /// by name.
        /// </summary>
        public uint LeaderId { get; set; }

        public string LeaderNr { get; set; }

        public string LeaderName { get; set; }

        public uint LeaderStartLap { get; set; }

        public ulong LeaderStartTime { get; set; }

        public uint LeaderLaps { get; set; }

        public double LeaderAverageSpeed { get; set; }

        public uint LapsToGo { get; set; }

        public uint TotalLaps { get; set; }

        public ulong TimeToGo { get; set; }

        public ulong BestLapTime { get; set; }

        public double BestSpeed { get; set; }

        public string BestLapTimeCompetitorName { get; set; }

        public uint BestLap { get; set; }

        public FlagState FlagState { get; set; }

        public FlagStateSpecial FlagStateSpecial { get; set; }

        public uint FlagLap { get; set; }

        public ulong FlagTime { get; set; }

        public uint FlagCount { get; set; }

        public uint GreenLaps { get; set; }

        public uint YellowLaps { get; set; }

        public uint YellowCount { get; set; }

        /// <summary>
        /// Only these flag totals name their unit in the property name; the other time fields here
        /// do not state one.
        /// </summary>
        public ulong GreenTimeMicroseconds { get; set; }

        public ulong YellowTimeMicroseconds { get; set; }

        public ulong RedTimeMicroseconds { get; set; }
    }
}
