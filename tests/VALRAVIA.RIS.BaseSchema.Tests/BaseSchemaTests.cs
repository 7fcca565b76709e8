using System.Linq;
using Newtonsoft.Json.Linq;
using SchemaParts.Tests;
using VALRAVIA.RIS.BaseSchema.Types;
using VALRAVIA.RIS.BaseSchema.Utils;
using Xunit;

namespace VALRAVIA.RIS.BaseSchema.Tests
{
    public class BaseSchemaTests : IClassFixture<StandInSdk>
    {
        readonly StandInSdk _StandIn;

        public BaseSchemaTests(StandInSdk standIn)
        {
            _StandIn = standIn;
        }

        [Fact]
        public void Create_RegistersTheBundledSchemas_ThatValidate_UntilOneDiffersOrIsMissing()
        {
            var sdk = _StandIn.Sdk;
            var identifier = _StandIn.NewDataSet("base");

            Assert.Equal(17, BaseSchemaCreator.Create(sdk, identifier));
            Assert.Equal(BaseSchemaValidationResult.Ok, BaseSchemaValidator.Validate(sdk, identifier));

            // Stored formatting does not count: the comparer reads both sides as schemas.
            var definitions = new BaseSchema().SchemaDefinitions;
            sdk.Management.RegisterSchema<Announcement>(identifier, JObject.Parse(definitions[typeof(Announcement)].Schema).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(BaseSchemaValidationResult.Ok, BaseSchemaValidator.ValidateAsync(sdk, identifier).Result);

            // Announcement is the last definition.
            var withoutAnnouncement = _StandIn.CopyDataSet(identifier, "base-without-announcement",
                definitions.AllTypes.Where(type => type != typeof(Announcement)).ToArray());
            Assert.Equal(BaseSchemaValidationResult.SchemaDoesNotMatch, BaseSchemaValidator.Validate(sdk, withoutAnnouncement));

            sdk.Management.RegisterSchema<Announcement>(identifier, definitions[typeof(Flag)].Schema);
            Assert.Equal(BaseSchemaValidationResult.SchemaDoesNotMatch, BaseSchemaValidator.Validate(sdk, identifier));
            Assert.Equal(BaseSchemaValidationResult.SchemaDoesNotMatch, BaseSchemaValidator.ValidateAsync(sdk, identifier).Result);
        }

        [Fact]
        public void Validator_ReportsADataSetThatDoesNotExist()
        {
            _StandIn.NewDataSet("known");

            Assert.Equal(BaseSchemaValidationResult.DataSetDoesNotExist, BaseSchemaValidator.Validate(_StandIn.Sdk, "unknown"));
            Assert.Equal(BaseSchemaValidationResult.DataSetDoesNotExist, BaseSchemaValidator.ValidateAsync(_StandIn.Sdk, "unknown").Result);
        }
    }
}
