/*
 * Holds one special telemetry record with tuple values named FL, FR, RL and RR. Unlike most
 * payloads it has no list wrapper and no base class, and it uses DateTime.
 */
using System;

namespace GaldaLin.Types
{
    public class SpecialTelemetry
    {
        public string? Id { get; set; }

        public string? Number { get; set; }

        public uint SeriesId { get; set; }

        public DateTime TimeOfDay { get; set; }

        public short YawRate { get; set; }

        public (short FL, short FR, short RL, short RR) PushrodLoad { get; set; }

        public (uint FL, uint FR, uint RL, uint RR) WheelSpeed { get; set; }
    }
}
