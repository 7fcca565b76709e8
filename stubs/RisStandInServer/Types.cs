// Stand-in RIS server (written for this project, because no real Race Information Server can be
// had): the objects it keeps and answers with. Json.NET writes them in the shape of the SDK's own
// types (same property names), so the SDK's deserializers read them back.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALRAVIA.RIS.Protocol.v1;

namespace RisStandInServer
{
    public class DataSetInfo
    {
        public string Identifier { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class UserInfo
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public bool IsAdministrator { get; set; }
        public string[] RoleIdentifiers { get; set; } = new string[0];

        [JsonIgnore]
        public string Password { get; set; }
    }

    public class RoleInfo
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public PermissionsInfo Permissions { get; set; }
    }

    public class PermissionsInfo
    {
        public List<Permissions> Permissions { get; set; } = new List<Permissions>();
        public List<DataSetPermissionInfo> DataSetPermissions { get; set; } = new List<DataSetPermissionInfo>();
    }

    public class DataSetPermissionInfo
    {
        public string DataSetIdentifier { get; set; }
        public DataSetPermissions Permission { get; set; }
    }

    public class LogInfo
    {
        public string Filename { get; set; }
        public long? FileSize { get; set; }
    }

    public class ConnectionInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Username { get; set; }
        public bool IsEncrypted { get; set; }
        public string ClientIpAddress { get; set; }
        public DateTime ConnectedAt { get; set; }
        public string ServerIpAddress { get; set; }
        public System.Net.Sockets.AddressFamily AddressFamily { get; set; }
        public System.Net.Sockets.ProtocolType ProtocolType { get; set; }
        public System.Net.Sockets.SocketType SocketType { get; set; }
        public int Ttl { get; set; }
    }

    public class PerformanceCountersInfo
    {
        public int ConnectedClients { get; set; }
        public long RequestsReceived { get; set; }
        public long ResponsesSent { get; set; }
        public long EventsSent { get; set; }
        public long UptimeSeconds { get; set; }
    }

    /// <summary>Level values as the SDK's EventLogLevel: Warning, Error.</summary>
    public enum EventLevel
    {
        Warning,
        Error
    }

    public class EventLogEntry
    {
        public DateTime Timestamp { get; set; }
        public EventLevel Level { get; set; }
        public string Message { get; set; }
    }

    /// <summary>Role values as the SDK's SynchronizationRole: StandAlone, Master, Slave.</summary>
    public enum SyncRole
    {
        StandAlone,
        Master,
        Slave
    }

    public class ServerInfo
    {
        public string ServerIdentifier { get; set; }
        public string Version { get; set; }
        public DateTime StartedAt { get; set; }
        public SyncRole SynchronizationRole { get; set; }
    }

    public class ListenEndPointInfo
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public string NetworkInterfaceCard { get; set; }
        public string SslCertificateFilename { get; set; }
        public string SslCertificatePassword { get; set; }
    }

    public class ConfigurationInfo
    {
        public string ServerIdentifier { get; set; } = "RisStandInServer";
        public int MessageQueueLimit { get; set; } = 10000;
        public bool UseConsole { get; set; } = true;
        public string FileLocation { get; set; }
        public int DispatchInterval { get; set; } = 100;
        public bool SnapshottingEnabled { get; set; }
        public int SnapshottingInterval { get; set; }
        public int SnapshottingMaximumBatchSize { get; set; }
        public int SnapshottingThreshold { get; set; }
        public ListenEndPointInfo[] ListenEndPoints { get; set; } = new ListenEndPointInfo[0];
        public SyncRole SynchronizationRole { get; set; }
        public string MasterServerIdentifier { get; set; }
        public string MasterServerAddress { get; set; }
        public int MasterServerPort { get; set; }
        public int HoldOffDelay { get; set; }
    }

    /// <summary>A stored custom object; Object holds its JSON nested, not as a string.</summary>
    public class StoredObject
    {
        public string ObjectIdentifier { get; set; }
        public long SequenceNumber { get; set; }
        public JToken Object { get; set; }

        [JsonIgnore]
        public string Type { get; set; }
    }

    /// <summary>A refused request: answered with an ExceptionResponse carrying Code.</summary>
    public class RequestException : Exception
    {
        public RequestException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
