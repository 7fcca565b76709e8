/*
 * One car's sidewall and shoulder tire temperatures at a time of day, each as a four-corner set,
 * identified by Id, Number and SeriesId.
 */
using System;
namespace GaldaLin.Types.TPMSTypes
{
    public class SidewallShoulderTemp : RIS_Telemetry_Type
    {
        public string Id { get; set; }
        public string Number { get; set; }
        public uint SeriesId { get; set; }
        public DateTimeOffset TimeOfDay { get; set; }
        public TireSetTemperature SidewallTemperature { get; set; }
        public TireSetTemperature ShoulderTemperature { get; set; }
    }
}
