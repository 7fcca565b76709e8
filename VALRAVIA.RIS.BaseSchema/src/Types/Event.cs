/*
 * Plain settable data object for an event, linking it to a track and a parent event, with a
 * seconds-based start timestamp and a sport.
 */
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class Event
    {
        public uint EventId { get; set; }

        public uint TrackId { get; set; }

        public uint ParentEventId { get; set; }

        public string Name { get; set; }

        public long StartDateTimestampSeconds { get; set; }

        public SportType Sport { get; set; }
    }
}
