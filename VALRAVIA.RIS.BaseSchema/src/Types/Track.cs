/*
 * Track master data: identity, names, length in LengthUnit, a decimal count, photocell settings
 * and an active flag.
 */
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class Track
    {
        #region Public Properties

        public uint TrackId { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public double Length { get; set; }

        public LengthUnit LengthUnit { get; set; }

        /// <summary>
        /// Held as uint, so the decimal count cannot be negative.
        /// </summary>
        public uint NrOfDecimals { get; set; }

        public uint PhotocellSeparation { get; set; }

        public uint PhotocellTimeout { get; set; }

        public bool IsActive { get; set; }


        #endregion Public Properties
    }
}
