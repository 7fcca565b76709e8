/*
 * Records one fuel-usage sample per car, run, stint and lap, with flag state, sensor readings and
 * distance.
 */
using System;
using GaldaLin.EnumTypes;

namespace GaldaLin.Types.ExtendedTelemetryTypes;

public class FuelUsage
{
    public UInt32   Id             { get; set; }
    public UInt32   RunId          { get; set; }
    public String   CarNo          { get; set; }
    public long     TimeOfDayTicks { get; set; }
    public UInt32   PassingId       { get; set; }
    public UInt32   StintNo        { get; set; }
    public UInt32   Lap            { get; set; }
    public FlagState TrackState    { get; set; }
    public FuelFlowSensor FuelFlowSensorData { get; set; }
    public Double Distance          { get; set; }
    /// <summary>
    /// Adds the ticks to a local 1970 epoch; 600,000,000 ticks (60 s) gives 00:01 on that day,
    /// offset by the machine's local zone.
    /// </summary>
    public DateTimeOffset TimeOfDayAsDateTime()
        => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local).AddTicks(TimeOfDayTicks);
}
