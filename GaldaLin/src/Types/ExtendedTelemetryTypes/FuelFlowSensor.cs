/*
 * Plain holder for one fuel flow sensor's rate, amount used and temperature.
 */
using System;
namespace GaldaLin.Types.ExtendedTelemetryTypes
{
    public class FuelFlowSensor
    {
        public Double FlowRate { get; set; }

        public Double AmountUsed { get; set; }

        public Double Temperature { get; set; }
    }
}
