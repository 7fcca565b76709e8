/*
 * Data object for a named stretch of a track running from an entry timeline to an exit timeline,
 * with its length, length unit and section type.
 */
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class Section
    {
        public uint SectionId { get; set; }

        public uint TrackId { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public SectionType SectionType { get; set; }

        public uint EntryTimelineId { get; set; }

        public uint ExitTimelineId { get; set; }

        public double Length { get; set; }

        public LengthUnit LengthUnit { get; set; }
    }
}
