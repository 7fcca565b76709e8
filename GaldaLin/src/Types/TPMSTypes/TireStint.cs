/*
 * Describes one tire stint for a car in a run: the tire set and type, the lap range within the
 * stint and within the session, and Changed and Used flags.
 */
using System;
using GaldaLin.EnumTypes;

namespace GaldaLin.Types.TPMSTypes;

public class TireStint
{
    public UInt32   RunId        { get; set; }
    public String   CarNo        { get; set; }
    public TireSetId TireSetId   { get; set; }
    public TireType TireType     { get; set; }
    public UInt32   StintLapStart { get; set; }
    public UInt32   StintLapEnd   { get; set; }
    public UInt32   SessionLapStart { get; set; }
    public UInt32   SessionLapEnd   { get; set; }
    public Boolean  Changed      { get; set; }
    public Boolean  Used         { get; set; }
}
