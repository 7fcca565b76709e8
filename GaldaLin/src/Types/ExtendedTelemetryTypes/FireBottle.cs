/*
 * Plain holder for a fire bottle pressure reading and switch position.
 */
using System;
namespace GaldaLin.Types.ExtendedTelemetryTypes
{
    public class FireBottle
    {
        public Double Pressure { get; set; }
        public Boolean SwitchPosition { get; set; }
    }
}
