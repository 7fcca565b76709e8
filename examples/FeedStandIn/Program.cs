// Example of the libraries: feeds a RIS server (such as the stand-in RIS server in stubs/) through
// the SDK with the parts' own schema creators. It connects, creates the timing, track, team,
// telemetry and base data sets that are missing, registers their schemas, prints what the
// validators report, creates the objects of data.json that are missing, modifies the Run, deletes
// one Results record and disconnects.
//   mono FeedStandIn.exe [host:port] [user] [password]      (defaults: 127.0.0.1:23232 admin secret)
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RentaVex.Types;
using RentaVex.Utilities;
using VALRAVIA.RIS.BaseSchema.Utils;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using Telemetry = GaldaLin.Utilities;

namespace FeedStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1:23232";
            string user = args.Length > 1 ? args[1] : "admin";
            string password = args.Length > 2 ? args[2] : "secret";

            IRisServerSdk sdk = RisServerSdkFactory.Create();
            sdk.Connect(address, user, password, EncryptionMethod.None, new ClientInformation { Name = "FeedStandIn", Description = "feed example" });
            Console.WriteLine("Connected to " + address);

            // The program skips team-schema sets whose name begins with "Telemetry-": that is how it
            // tells telemetry sets from the team set.
            string timing = DataSet(sdk, "Timing", out bool newTiming);
            string track = DataSet(sdk, "Track", out bool newTrack);
            string team = DataSet(sdk, "Team", out bool newTeam);
            string telemetry = DataSet(sdk, "Telemetry-TV", out bool newTelemetry);
            string baseData = DataSet(sdk, "Base", out bool newBase);
            Console.WriteLine("Registering the schemas of the new data sets (half a second a type)...");
            if (newTiming) RentaVexCreator.CreateTimingData(sdk, timing);
            if (newTrack) RentaVexCreator.CreateTrackData(sdk, track);
            if (newTeam) Telemetry.RentaVexCreator.CreateTireTelemetry(sdk, team);
            if (newTelemetry) Telemetry.RentaVexCreator.CreateTelevisionTelemetry(sdk, telemetry);
            if (newBase) BaseSchemaCreator.Create(sdk, baseData);

            Console.WriteLine("Timing: " + RentaVexValidator.ValidateTimingData(sdk, "Timing"));
            Console.WriteLine("Track: " + RentaVexValidator.ValidateTrackData(sdk, "Track"));
            Console.WriteLine("Team: " + Telemetry.RentaVexValidator.ValidateTireTelemetry(sdk, "Team"));
            Console.WriteLine("Telemetry-TV: " + Telemetry.RentaVexValidator.ValidateTelevisionTelemetry(sdk, "Telemetry-TV"));
            Console.WriteLine("Base: " + BaseSchemaValidator.Validate(sdk, baseData));

            // data.json: for each data set code, a list of { "Type": <RentaVex.Types name>, "Id", "Object" }.
            var data = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "data.json")));
            var create = typeof(IRisServerSdk).GetMethod(nameof(IRisServerSdk.CreateCustomObject));
            int created = 0;
            foreach (var set in data.Properties())
            {
                string dataSet = set.Name == "Timing" ? timing : track;
                foreach (JObject entry in set.Value)
                {
                    var type = typeof(Run).Assembly.GetType("RentaVex.Types." + (string)entry["Type"], true);
                    string id = (string)entry["Id"];
                    if (sdk.GetCustomObjects(dataSet, type.Name, 0, 1000).Any(o => o.ObjectIdentifier == id)) continue;
                    create.MakeGenericMethod(type).Invoke(sdk, new[] { id, dataSet, entry["Object"].ToObject(type), 15000 });
                    created++;
                }
            }
            Console.WriteLine("Created " + created + " objects of data.json.");

            var run = sdk.GetCustomObject<Run>("run-1", timing);
            run.TimeToGo = run.TimeToGo > (ulong)TimeSpan.FromMinutes(1).Ticks ? run.TimeToGo - (ulong)TimeSpan.FromMinutes(1).Ticks : 0;
            sdk.ModifyCustomObject("run-1", timing, run);
            Console.WriteLine("Modified run-1: time to go " + TimeSpan.FromTicks((long)run.TimeToGo));
            sdk.DeleteCustomObject("results-12", timing, typeof(Results));
            Console.WriteLine("Deleted results-12.");

            sdk.Disconnect();
            sdk.Dispose();
            Console.WriteLine("Disconnected.");
        }

        /// <summary>Returns the identifier of the data set with this code, creating it when it is missing.</summary>
        static string DataSet(IRisServerSdk sdk, string code, out bool created)
        {
            var existing = sdk.Management.GetDataSets().FirstOrDefault(d => d.Code == code);
            created = existing == null;
            return existing?.Identifier ?? sdk.Management.CreateDataSet(code, code, code + " data set of the feed example");
        }
    }
}
