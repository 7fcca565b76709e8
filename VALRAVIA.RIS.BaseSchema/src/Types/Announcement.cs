/*
 * Plain settable data object for an announcement message tied to an event and a run, with a type
 * and a time-of-day timestamp.
 */
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class Announcement
    {
        public uint AnnouncementId { get; set; }

        public uint EventId { get; set; }

        public uint RunId { get; set; }

        public long TimeOfDayTimestampMicroseconds { get; set; }

        public AnnouncementType AnnouncementType { get; set; }

        public string Message { get; set; }
    }
}
