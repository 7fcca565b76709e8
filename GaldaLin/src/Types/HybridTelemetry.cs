using GaldaLin.EnumTypes;
using GaldaLin.Types.ExtendedTelemetryTypes;
using System;
using System.Collections.Generic;

namespace GaldaLin.Types
{
    [Serializable]
    public class HybridTelemetryList : RIS_Telemetry_Type
    {

        /// <summary>
        /// Unlike the other list wrappers, this list has no nullable marker, so the schema requires
        /// it.
        /// </summary>
        public List<HybridTelemetry> HybridTelemetry { get; set; }

        public DateTimeOffset TimeOfDay { get; set; }
    }
    [Serializable]
    public class HybridTelemetry : RIS_Telemetry_Type
    {

        public string Id { get; set; }

        public string Number { get; set; }
        public DateTimeOffset TimeOfDay { get; set; }

        public bool OnTrack { get; set; }

        /// <summary>
        /// This attribute represents the RPM.
        /// </summary>
        public uint RPM { get; set; }

        /// <summary>
        /// This attribute indicates the gear the car is in.
        /// 0 = N/A, 1-8. 
        /// </summary>
        public byte Gear { get; set; }

        /// <summary>
        /// This attribute represents the LION battery cell charge percentage.
        /// </summary>
        public double CellCharge { get; set; }

        /// <summary>
        /// This attribute represents the "max" allowable emergy left for the degredation window
        /// foreach individual car. So technically a pass would be able to be made.
        /// </summary>
        public double CellRangeCharge { get; set; }

        /// <summary>
        /// This attribute will indicate to the website when we should start reseting the charge depletion bar.
        /// Usually starts on the Outside line at a given lap number like. 15
        /// </summary>
        public double DeploymentLap { get; set; }

        /// <summary>
        /// This attribute represents the the coolant in pressure reading in PSI.
        /// </summary>
        public double CoolantInPressure { get; set; }

        /// <summary>
        /// This attribute represents the the coolant out pressure reading in PSI.
        /// </summary>
        public double CoolantOutPressure { get; set; }

        /// <summary>
        /// This attribute represents the coolant in temperature reading in degrees celsius.
        /// </summary>
        public double CoolantInTemperature { get; set; }

        /// <summary>
        /// This attribute represents the coolant out temperature reading in degrees celsius.
        /// </summary>
        public double CoolantOutTemperature { get; set; }

        /// <summary>
        /// This attribute represents the Lion Cell max temperature reading in degrees celsius.
        /// </summary>
        public double CellMaxTemperature { get; set; }

        /// <summary>
        /// This attribute represents the Lion Cell avg temperature reading in degrees celsius.
        /// </summary>
        public double CellAvgTemperature { get; set; }

        /// <summary>
        /// This attribute represents the MGU Electronics temperature reading in degrees celsius.
        /// </summary>
        public double MGUElectronicsTemperature { get; set; }

        /// <summary>
        /// This attribute represents the MGU Inverter temperature reading in degrees celsius.
        /// </summary>
        public double MGUInverterTemperature { get; set; }

        /// <summary>
        /// This attribute represents the MGU Winding temperature reading in degrees celsius.
        /// </summary>
        public double MGUWindingTemperature { get; set; }

        /// <summary>
        /// This attribute represents the the hybrid pump.
        /// </summary>
        public double HybridPump { get; set; }

        /// <summary>
        /// This attribute indicates the MGU State.
        /// 5 - 1080 Deploy
        /// 7 - 1080 Regen
        /// </summary>
        public MGURunState MGUState { get; set; }

        /// <summary>
        /// This attribute indicates teh mgu error state.
        /// </summary>
        public MGUErrorState MGUError { get; set; }

        /// <summary>
        /// Same enum as MGUError. The schema lists the enum's values for both.
        /// </summary>
        public MGUErrorState MGUErrorMax { get; set; }

        public uint MGUErrorCount { get; set; }

        public byte CellInError { get; set; }

        public bool DCDCXcpError { get; set; }
        /// <summary>
        /// This attribute indicates teh DCDC state.
        /// </summary>
        public DCDCRunState DCDCState { get; set; }

        public bool DeployEnable { get; set; }

        public bool RegenEnable { get; set; }

        public bool StartEnable { get; set; }

        /// <summary>
        /// This is a double percentage, while TelevisionTelemetry.HybridLapPctRemain is a uint.
        /// </summary>
        public double PctRemain { get; set; }

        public bool DeployActive { get; set; }

        public bool RegenActive { get; set; }

        /// <summary>
        /// This attribute represents the fuel flow sensor related data.
        /// </summary>
        public FuelFlowSensor FuelFlowSensor { get; set; }

        /// <summary>
        /// This attribute represents the fire bottle related data.
        /// </summary>
        public FireBottle? FireBottle { get; set; }

        /// <summary>
        /// An int, unlike the other temperatures, which are doubles.
        /// </summary>
        public int AmbientTemperature { get; set; }

        public double BatteryVoltage { get; set; }

        /// <summary>
        /// This flag shares its name with the HybridStart class, but it is only a boolean, not that
        /// layout.
        /// </summary>
        public bool HybridStart { get; set; }

    }
    /// <summary>
    /// Registered and checked as its own layout. Its Id is a uint and it uses CarNo, where the
    /// other layouts use a string Id and Number.
    /// </summary>
    public class HybridStart : RIS_Telemetry_Type
    {
        public uint Id { get; set; }

        public string CarNo { get; set; }

        /// <summary>
        /// This attribute indicates the rpm / speed data for analyzing lion starts on track.
        /// </summary>
        public DateTimeOffset HybridStartTime { get; set; }

        /// <summary>
        /// The lowercase name becomes the property name in the schema, so renaming it breaks the
        /// match with the stored layout.
        /// </summary>
        public List<uint> rpmHistory { get; set; }

        public List<double> speedHistory { get; set; }

        public byte Gear { get; set; }
        
    }
}
