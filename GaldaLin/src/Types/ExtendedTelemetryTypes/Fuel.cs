/*
 * Holds one lap's fuel record for a car in a run, with a helper that turns the stored tick count
 * into a date-time value.
 */
using System;
using System.ComponentModel;
using GaldaLin.EnumTypes;

namespace GaldaLin.Types.ExtendedTelemetryTypes
{
    public class Fuel
    {
        [Description("Unique identifier for the row in the table and the primary key")]
        public uint Id { get; set; }
        
        [Description("The run id for the session")]
        public uint RunId { get; set; }
        
        [Description("The car number")]
        public string CarNo { get; set; }
        
        [Description("Time of day in ticks")]
        public long TimeOfDayTicks { get; set; }

        [Description("The id of the passing")]
        public uint PassingId { get; set; }

        [Description("The stint id for the car - how many times has they run?")]
        public uint StintNo { get; set; }

        [Description("Lap the car is on")]
        public uint Lap { get; set; }

        [Description("The current track flag state")]
        public FlagState TrackState { get; set; }

        /// <summary>
        /// Read together with Distance on the same row, these give the fuel used and the miles
        /// driven at this lap.
        /// </summary>
        [Description("The amount of fuel used in gallons at this lap")]
        public double FuelUsed { get; set; }

        [Description("distance driven in miles")]
        public double Distance { get; set; }

        /// <summary>
        /// Adds the ticks, in 100-nanosecond units, to a local-kind epoch start, and the result
        /// converts implicitly to DateTimeOffset with the local offset. Example: 36,000,000,000
        /// ticks gives one hour after that start.
        /// </summary>
        public DateTimeOffset TimeOfDayAsDateTime()
        
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local).AddTicks(TimeOfDayTicks);
        }

    }
}
