/*
 * Describes one timing line on a track, placed by TrackOrder and by distance from start/finish,
 * with flags marking its role.
 */
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class Timeline
    {
        #region Public Properties
        
        public uint TimelineId { get; set; }
        
        public uint TrackId { get; set; }
        
        public string Name { get; set; }
       
        public string ShortName { get; set; }
        
        public uint TrackOrder { get; set; }
        
        /// <summary>
        /// A double read in the unit given by LengthUnit below, not in a fixed unit.
        /// </summary>
        public double DistanceFromStartFinish { get; set; }
        
        public LengthUnit LengthUnit { get; set; }
        
        public bool InPitLane { get; set; }
        
        /// <summary>
        /// The role flags are independent booleans, so nothing here stops one timeline from being
        /// both lap counter and pit counter.
        /// </summary>
        public bool IsLapCounter { get; set; }
       
        public bool IsPitCounter { get; set; }

        public bool IsPitIn { get; set; }

        public bool IsPitOut { get; set; }

        public bool IsFirstAfterPitOut { get; set; }

        public bool IsBlendLine { get; set; }

        public uint X2LoopId { get; set; }

        #endregion
    }
}
