/*
 * Defines the tire pressure payload. TPMSList batches TPMS records under one timestamp and is the
 * first schema the tire validation compares. Each record carries sensor ids, pressures, tire usage
 * counts and three TireSetTemperature readings.
 */
using GaldaLin.EnumTypes;
using GaldaLin.Types.TPMSTypes;
using System;
using System.Collections.Generic;

namespace GaldaLin.Types
{
    [Serializable]
    public class TPMSList : RIS_Telemetry_Type
    {
        public List<TPMS>? TPMS { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }
    }
    public class TPMS : RIS_Telemetry_Type
    {
        public string? Id { get; set; }

        public string? Number { get; set; }

        public uint SeriesId { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }

        public TireSetId SensorId { get; set; }

        public TireSetPressure Pressure { get; set; }

        public TireSetTemperature Temperature { get; set; }

        public TireType TireType { get; set; }

        public uint TireLapsUsed { get; set; }

        public TireSetTemperature SidewallTemperature { get; set; }

        public TireSetTemperature ShoulderTemperature { get; set; }

        public uint LapsSincePit { get; set; }
    }
}
