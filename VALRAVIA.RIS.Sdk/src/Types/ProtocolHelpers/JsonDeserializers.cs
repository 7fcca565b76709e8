using Newtonsoft.Json;
using VALRAVIA.RIS.Sdk.Types.Configuration;

namespace VALRAVIA.RIS.Sdk.Types.ProtocolHelpers
{
    /// <summary>
    /// Reads the DataJson of a query or command response, which the server writes as Json.NET of
    /// the SDK type. Each named deserializer below fixes the type it reads.
    /// </summary>
    internal abstract class JsonDeserializer<T>
    {
        public static T Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    internal sealed class UsersJsonDeserializer : JsonDeserializer<User[]> { }

    internal sealed class RolesJsonDeserializer : JsonDeserializer<Role[]> { }

    /// <summary>
    /// The reply to a create data set command carries the new identifier as a JSON string.
    /// </summary>
    internal sealed class CreateDataSetJsonDeserializer : JsonDeserializer<string> { }

    internal sealed class DataSetsJsonDeserializer : JsonDeserializer<DataSet[]> { }

    internal sealed class LogInformationDeserializer : JsonDeserializer<LogInformation[]> { }

    /// <summary>
    /// One block of a log file, sent as a base64 JSON string; a block shorter than 1 MiB is the
    /// last.
    /// </summary>
    internal sealed class LogfileDeserializer : JsonDeserializer<byte[]> { }

    internal sealed class ClientInfoJsonDeserializer : JsonDeserializer<ConnectionInformation[]> { }

    internal sealed class PerformanceCountersInfoJsonDeserializer : JsonDeserializer<PerformanceCounterInformation> { }

    internal sealed class EventDataDeserializer : JsonDeserializer<EventLog[]> { }

    internal sealed class CurrentConfigurationJsonDeserializer : JsonDeserializer<CurrentConfiguration> { }
}
