/*
 * Data object for one flag period within a run, with its state, start and end timestamps, duration
 * in microseconds and in laps, and the leader's lap; IsDeleted lets a record be marked deleted.
 */
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class Flag
    {
        public uint FlagId { get; set; }

        public uint RunId { get; set; }

        public uint EventId { get; set; }

        public FlagState FlagState { get; set; }

        public FlagStateSpecial FlagStateSpecial { get; set; }

        public ulong FlagStartTimestamp { get; set; }

        public ulong FlagEndTimestamp { get; set; }

        public ulong FlagDurationMicroseconds { get; set; }

        public uint FlagDurationLaps { get; set; }

        public uint LeaderLap { get; set; }

        public bool IsDeleted { get; set; }
    }
}
