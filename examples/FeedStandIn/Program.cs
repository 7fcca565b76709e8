// Example of the libraries: feeds a RIS server (such as the stand-in RIS server in stubs/) through
// the SDK the way a timing system would. It connects, creates a "Timing" and a "Track" data set,
// registers the timing and track schemas, creates an Event, a Run, Competitors and Results, and
// then modifies the Run and the Results every few seconds so that clients see live events.
//   mono FeedStandIn.exe [host:port] [user] [password]      (defaults: 127.0.0.1:23232 admin secret)
using System;
using System.Linq;
using System.Threading;
using RentaVex.EnumTypes;
using RentaVex.Types;
using RentaVex.Utilities;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;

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
            sdk.Connect(address, user, password, EncryptionMethod.None, new ClientInformation { Name = "FeedStandIn", Description = "timing feed example" });
            Console.WriteLine("Connected to " + address);

            string timing = DataSet(sdk, "Timing", out bool fresh);
            string track = DataSet(sdk, "Track", out _);
            Console.WriteLine("Registering the timing and track schemas (about 15 s)...");
            RentaVexCreator.CreateTimingData(sdk, timing);
            RentaVexCreator.CreateTrackData(sdk, track);

            long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var ev = new Event { Id = 1, UniqueEventId = 1, Name = "Example Grand Prix", BeginDate = DateTimeOffset.UtcNow, EndDate = DateTimeOffset.UtcNow.AddDays(1) };
            var run = new Run { Id = 1, UniqueRunId = 1, EventId = 1, UniqueEventId = 1, Name = "Race", RunType = RunType.Race, Active = true, StartTime = start, ElapsedStartTime = start * TimeSpan.TicksPerSecond, TimeToGo = (ulong)TimeSpan.FromMinutes(30).Ticks, CurrentFlagState = FlagState.Green, CurrentTrackState = FlagState.Green };
            string[] cars = { "3", "7", "12", "27" };
            var results = cars.Select((car, i) => new Results { Id = (uint)i + 1, RunId = 1, CarNo = car, StartPosition = (uint)i + 1, Rank = (uint)i + 1, LiveRank = (uint)i + 1, LastUpdate = DateTimeOffset.UtcNow }).ToArray();

            Put(sdk, timing, fresh, "event-1", ev);
            Put(sdk, timing, fresh, "run-1", run);
            for (int i = 0; i < cars.Length; i++)
            {
                Put(sdk, timing, fresh, "competitor-" + cars[i], new Competitor { Id = (uint)i + 1, RunId = 1, CarNo = cars[i], IsActive = true, Transponder = 1000 + (uint)i });
                Put(sdk, timing, fresh, "results-" + cars[i], results[i]);
            }
            Console.WriteLine("Created an Event, a Run, " + cars.Length + " Competitors and Results; modifying them every 3 s (Ctrl+C stops).");

            var random = new Random();
            for (int tick = 1; ; tick++)
            {
                Thread.Sleep(3000);
                run.TimeToGo = run.TimeToGo > (ulong)TimeSpan.FromSeconds(3).Ticks ? run.TimeToGo - (ulong)TimeSpan.FromSeconds(3).Ticks : 0;
                run.CurrentFlagState = tick % 10 == 0 ? FlagState.Yellow : FlagState.Green;
                sdk.ModifyCustomObject("run-1", timing, run);

                // One car passes the car ahead of it; every car completes a lap now and then.
                int passer = random.Next(1, results.Length);
                var order = results.OrderBy(r => r.Rank).ToArray();
                (order[passer].Rank, order[passer - 1].Rank) = (order[passer - 1].Rank, order[passer].Rank);
                foreach (var r in results)
                {
                    r.LiveRank = r.Rank;
                    if (tick % 2 == 0) r.Laps++;
                    r.LastUpdate = DateTimeOffset.UtcNow;
                    sdk.ModifyCustomObject("results-" + r.CarNo, timing, r);
                }
                Console.WriteLine($"tick {tick}: car {order[passer].CarNo} takes P{order[passer].Rank}; flag {run.CurrentFlagState}");
            }
        }

        /// <summary>Returns the identifier of the data set with this code, creating it when it is missing.</summary>
        static string DataSet(IRisServerSdk sdk, string code, out bool created)
        {
            var existing = sdk.Management.GetDataSets().FirstOrDefault(d => d.Code == code);
            created = existing == null;
            return existing?.Identifier ?? sdk.Management.CreateDataSet(code, code, code + " data set of the feed example");
        }

        static void Put<T>(IRisServerSdk sdk, string dataSet, bool create, string id, T obj)
        {
            if (create) sdk.CreateCustomObject(id, dataSet, obj);
            else sdk.ModifyCustomObject(id, dataSet, obj);
        }
    }
}
