/*
 * One segment placed in a sequence: links SequenceId and SegmentId, with Order giving its
 * position, plus entry and exit loop ids.
 */
namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class SequenceSegment
    {
        #region Public Properties

        public uint SequenceSegmentId { get; set; }

        public uint TrackSolutionId { get; set; }

        public uint SequenceId { get; set; }

        public uint SegmentId { get; set; }

        public uint Order { get; set; }

        public uint EntryLoopId { get; set; }

        public uint ExitLoopId { get; set; }

        #endregion
    }
}
