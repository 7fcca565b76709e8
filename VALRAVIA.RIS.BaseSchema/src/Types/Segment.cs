/*
 * Data object for a named, described stretch between the loops LoopId1 and LoopId2, with a length
 * and a length unit.
 */
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class Segment
    {
        public uint SegmentId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public uint LoopId1 { get; set; }

        public uint LoopId2 { get; set; }

        public double Length { get; set; }

        public LengthUnit LengthUnit { get; set; }
    }
}
