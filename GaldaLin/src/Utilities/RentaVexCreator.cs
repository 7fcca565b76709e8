using VALRAVIA.RIS.Sdk;

using GaldaLin.Types;
using TPMSTypes = GaldaLin.Types.TPMSTypes;
using ExtendedTelemetryTypes = GaldaLin.Types.ExtendedTelemetryTypes;

namespace GaldaLin.Utilities
{
    /// <summary>
    /// Registers each telemetry layout against a data set on the timing server, one schema per
    /// type.
    /// </summary>
    public static class RentaVexCreator
    {
        /// <summary>
        /// Registers the four tire layouts in the same order ValidateTireTelemetry checks them.
        /// </summary>
        public static void CreateTireTelemetry(IRisServerSdk _sdk, string dataSetIdentifier)
        {
            // Each registration is followed by a half-second pause, so a call here blocks for
            // about two seconds.
            _sdk.Management.RegisterSchema<TPMSList>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<TPMSList>().ToJson());
            // The pause spaces out the registration calls; removing it changes how quickly calls
            // reach the server.
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Tire>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Tire>().ToJson());
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<TPMSTypes.SidewallShoulderTempList>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<TPMSTypes.SidewallShoulderTempList>().ToJson());
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<TPMSTypes.TireStint>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<TPMSTypes.TireStint>().ToJson());
            Thread.Sleep(500);
        }

        /// <summary>
        /// This function will automatically create the dorriria base telemetry schema.
        /// 1) BaseTelemetry
        /// </summary>
        /// <param name="dataSetIdentifier"></param>
        public static void CreateBaseTelemetry(IRisServerSdk _sdk, string dataSetIdentifier)
        {
            _sdk.Management.RegisterSchema<BaseTelemetryList>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<BaseTelemetryList>().ToJson());
            Thread.Sleep(500);
        }

        /// <summary>
        /// This function will automatically create the dorriria extended telemetry schema.
        /// 1) ExtendedTelemetry
        /// 2) FuelUsage
        /// </summary>
        /// <param name="dataSetIdentifier"></param>
        public static void CreateExtendedTelemetry(IRisServerSdk _sdk, string dataSetIdentifier)
        {
            _sdk.Management.RegisterSchema<ExtendedTelemetryList>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<ExtendedTelemetryList>().ToJson());
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<ExtendedTelemetryTypes.FuelUsage>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<ExtendedTelemetryTypes.FuelUsage>().ToJson());
            Thread.Sleep(500);
        }

        /// <summary>
        /// This function will automatically create the dorriria television telemetry schema.
        /// 1) TelevisionTelemetry
        /// 2) TrackMap
        /// </summary>
        /// <param name="dataSetIdentifier"></param>
        public static void CreateTelevisionTelemetry(IRisServerSdk _sdk, string dataSetIdentifier)
        {
            _sdk.Management.RegisterSchema<TelevisionTelemetryList>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<TelevisionTelemetryList>().ToJson());
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<TrackMapList>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<TrackMapList>().ToJson());
            Thread.Sleep(500);
        }
        /// <summary>
        /// This function will automatically create the dorriria special telemetry schema.
        /// 1) SpecialTelemetry
        /// </summary>
        /// <param name="dataSetIdentifier"></param>
        public static void CreateSpecialTelemetry(IRisServerSdk _sdk, string dataSetIdentifier)
        {
            _sdk.Management.RegisterSchema<SpecialTelemetry>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<SpecialTelemetry>().ToJson());
            Thread.Sleep(500);
        }

        /// <summary>
        /// This function will automatically create the dorriria hybrid telemetry schema.
        /// 1) HybridTelemetry
        /// 2) HybridStart
        /// </summary>
        /// <param name="dataSetIdentifier"></param>
        public static void CreateHybridTelemetry(IRisServerSdk _sdk, string dataSetIdentifier)
        {
            _sdk.Management.RegisterSchema<HybridTelemetryList>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<HybridTelemetryList>().ToJson());
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<HybridStart>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<HybridStart>().ToJson());
            Thread.Sleep(500);
        }

        /// <summary>
        /// Created This to handle location telemetry being on its own schema.
        /// </summary>
        /// <param name="_sdk"></param>
        /// <param name="dataSetIdentifier"></param>
        public static void CreateLocationTelemetry(IRisServerSdk _sdk, string dataSetIdentifier) { 
            _sdk.Management.RegisterSchema<LocationTelemetryList>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<LocationTelemetryList>().ToJson());
            Thread.Sleep(500);
        }
    }
}
