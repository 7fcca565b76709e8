/*
 * Named layout of a track, linked by TrackId, with its own length, unit and lap-counter loop ids.
 */
using System.Collections.Generic;
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class TrackSolution
    {
        #region Public Properties

        public uint TrackSolutionId { get; set; }

        public uint TrackId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public double Length { get; set; }

        public LengthUnit LengthUnit { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add ids without a null check.
        /// </summary>
        public List<uint> LapCounterX2LoopIds { get; set; } = new List<uint>();

        #endregion Public Properties
    }
}
