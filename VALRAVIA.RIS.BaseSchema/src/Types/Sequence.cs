/*
 * Named, weighted sequence belonging to a track solution through TrackSolutionId; SequenceSegment
 * rows refer to it by SequenceId.
 */
namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class Sequence
    {
        #region Public Properties

        public uint SequenceId { get; set; }

        public uint TrackSolutionId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public uint Weight { get; set; }

        #endregion Public Properties
    }
}
