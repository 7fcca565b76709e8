using System;
using System.Collections.Generic;
using RentaVex.EnumTypes;
using RentaVex.Types;
using RentaVex.Utilities;
using SchemaParts.Tests;
using Xunit;

namespace RentaVex.Tests
{
    public class RentaVexSchemaTests : IClassFixture<StandInSdk>
    {
        readonly StandInSdk _StandIn;

        public RentaVexSchemaTests(StandInSdk standIn)
        {
            _StandIn = standIn;
        }

        [Fact]
        public void CreateTimingData_RegistersSchemasThatValidate_UntilOneDiffers()
        {
            var sdk = _StandIn.Sdk;
            var identifier = _StandIn.NewDataSet("timing");

            RentaVexCreator.CreateTimingData(sdk, identifier);
            Assert.Equal(RentaVexValidationResult.Ok, RentaVexValidator.ValidateTimingData(sdk, "timing"));

            // Message is the last type the validator checks.
            sdk.Management.RegisterSchema<Message>(identifier, sdk.FindSchema<Team>(identifier));
            Assert.Equal(RentaVexValidationResult.SchemaDoesNotMatch, RentaVexValidator.ValidateTimingData(sdk, "timing"));
        }

        [Fact]
        public void CreateTrackData_RegistersSchemasThatValidate_AndAMissingOneDoesNotMatch()
        {
            var sdk = _StandIn.Sdk;
            var identifier = _StandIn.NewDataSet("track");

            RentaVexCreator.CreateTrackData(sdk, identifier);
            Assert.Equal(RentaVexValidationResult.Ok, RentaVexValidator.ValidateTrackData(sdk, "track"));

            // Every track schema but HeartBeat's, the last type the validator checks.
            _StandIn.CopyDataSet(identifier, "track-without-heartbeat",
                typeof(Weather), typeof(TrackTemperature), typeof(Loop), typeof(TrackSolution), typeof(Track), typeof(TrackIndex),
                typeof(Sequence), typeof(Segment), typeof(Section), typeof(MarshalSection), typeof(Series));
            Assert.Equal(RentaVexValidationResult.SchemaDoesNotMatch, RentaVexValidator.ValidateTrackData(sdk, "track-without-heartbeat"));
        }

        [Fact]
        public void FlagsEqualByTheirTicks_AreOneEntryInAHashSet()
        {
            var start = new DateTimeOffset(2026, 5, 1, 12, 0, 0, TimeSpan.Zero);
            var flag = new Flag { Id = "f1", FlagStartTimeTicks = 5, FlagStartTime = start };
            var sameTicks = new Flag { Id = "f1", FlagStartTimeTicks = 5, FlagStartTime = start.AddHours(2) };

            Assert.Single(new HashSet<Flag> { flag, sameTicks });
        }

        [Fact]
        public void Validators_ReportADataSetCodeThatDoesNotExist()
        {
            _StandIn.NewDataSet("known");

            Assert.Equal(RentaVexValidationResult.DataSetDoesNotExist, RentaVexValidator.ValidateTimingData(_StandIn.Sdk, "unknown"));
            Assert.Equal(RentaVexValidationResult.DataSetDoesNotExist, RentaVexValidator.ValidateTrackData(_StandIn.Sdk, "unknown"));
        }
    }
}
