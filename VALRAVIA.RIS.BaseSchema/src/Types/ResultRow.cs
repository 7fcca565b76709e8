/*
 * Data object for one competitor row of a run's results: rank, lap counts, last, best and
 * second-best lap times and speeds, total time, and pit stop counters. Several values are paired
 * with an indicator enum. It defines no equality members, so two rows compare by reference.
 */
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class ResultRow
    {
        public uint RunId { get; set; }

        public uint ResultRowId { get; set; }

        /// <summary>
        /// Transponders are strings here while MainTransponder is a nullable number, as in
        /// Competitor.
        /// </summary>
        public string[] Transponders { get; set; }

        public uint? MainTransponder { get; set; }

        public string CompetitorNumber { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string TrackStatus { get; set; }

        public uint StartPosition { get; set; }

        public string Status { get; set; }

        public string Comment { get; set; }

        public uint Rank { get; set; }

        /// <summary>
        /// Rank changes use the same DiffIndicator enum as the diff and gap fields.
        /// </summary>
        public DiffIndicator RankIndicator { get; set; }

        public ulong LastLapTime { get; set; }

        public TimeIndicator LastLapTimeIndicator { get; set; }

        public double LastLapSpeed { get; set; }

        public uint Laps { get; set; }

        public uint LapsLed { get; set; }

        public ulong BestLapTime { get; set; }

        public double BestLapSpeed { get; set; }

        public uint BestLap { get; set; }

        public ulong SecondBestLapTime { get; set; }

        public double SecondBestLapSpeed { get; set; }

        public uint SecondBestLap { get; set; }

        public double AverageSpeed { get; set; }

        public ulong TotalTime { get; set; }

        /// <summary>
        /// Difference, gap and gap-behind values are each split into a lap count and a time, each
        /// with its own indicator.
        /// </summary>
        public uint DiffLaps { get; set; }

        public ulong DiffTime { get; set; }

        public DiffIndicator DiffIndicator { get; set; }

        public uint GapLaps { get; set; }

        public ulong GapTime { get; set; }

        public DiffIndicator GapIndicator { get; set; }

        public uint GapBehindLaps { get; set; }

        public ulong GapBehindTime { get; set; }

        public DiffIndicator GapBehindIndicator { get; set; }

        public uint PitStops { get; set; }

        public uint PitLastLap { get; set; }

        public uint LapsSincePit { get; set; }

        public PitIndicator PitIndicator { get; set; }
    }
}
