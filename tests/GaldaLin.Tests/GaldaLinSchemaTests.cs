using GaldaLin.EnumTypes;
using GaldaLin.Types;
using GaldaLin.Types.TPMSTypes;
using GaldaLin.Utilities;
using SchemaParts.Tests;
using Xunit;

namespace GaldaLin.Tests
{
    public class GaldaLinSchemaTests : IClassFixture<StandInSdk>
    {
        readonly StandInSdk _StandIn;

        public GaldaLinSchemaTests(StandInSdk standIn)
        {
            _StandIn = standIn;
        }

        [Fact]
        public void CreateTireTelemetry_RegistersSchemasThatValidate_UntilOneDiffersOrIsMissing()
        {
            var sdk = _StandIn.Sdk;
            var identifier = _StandIn.NewDataSet("tires");

            RentaVexCreator.CreateTireTelemetry(sdk, identifier);
            Assert.Equal(RentaVexValidationResult.Ok, RentaVexValidator.ValidateTireTelemetry(sdk, "tires"));

            // TireStint is the last type the validator checks.
            _StandIn.CopyDataSet(identifier, "tires-without-stint", typeof(TPMSList), typeof(Tire), typeof(SidewallShoulderTempList));
            Assert.Equal(RentaVexValidationResult.SchemaDoesNotMatch, RentaVexValidator.ValidateTireTelemetry(sdk, "tires-without-stint"));

            sdk.Management.RegisterSchema<TireStint>(identifier, sdk.FindSchema<Tire>(identifier));
            Assert.Equal(RentaVexValidationResult.SchemaDoesNotMatch, RentaVexValidator.ValidateTireTelemetry(sdk, "tires"));
        }

        [Fact]
        public void Validator_ReportsADataSetCodeThatDoesNotExist()
        {
            _StandIn.NewDataSet("known");

            Assert.Equal(RentaVexValidationResult.DataSetDoesNotExist, RentaVexValidator.ValidateTireTelemetry(_StandIn.Sdk, "unknown"));
        }
    }
}
