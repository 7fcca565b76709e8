/*
 * Groups several SidewallShoulderTemp readings under one time of day.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.Types.TPMSTypes;

public class SidewallShoulderTempList : RIS_Telemetry_Type
{
    public List<SidewallShoulderTemp> SidewallShoulderTemp { get; set; }
    public DateTimeOffset TimeOfDay { get; set; }
}
