using System;
using System.Linq;
using Google.Protobuf;
using VALRAVIA.RIS.Protocol.v1;
using Xunit;

namespace VALRAVIA.RIS.Protocol.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void CommandWrappedInRisRequestComesBackWithItsFields()
        {
            var login = new LoginCommand { Username = "user", Password = "pw", ClientName = "client", ClientDescription = "desc" };
            var envelope = new v1.RisRequest { ConversationId = "42", MessageType = "VALRAVIA.RIS.Protocol.v1.LoginCommand", Message = login.ToByteString() };

            var request = MessageFactory.CreateRisRequestMessage(envelope.ToByteArray());

            Assert.Equal("42", request.ConversationId);
            Assert.Equal(login, MessageFactory.CreateProtocolMessage(request.MessageType, request.Message));
        }

        [Fact]
        public void UnknownMessageTypeNameIsAnError()
        {
            Assert.Throws<InvalidOperationException>(() => MessageFactory.CreateProtocolMessage("VALRAVIA.RIS.Protocol.v1.NoSuchCommand", new byte[0]));
        }

        [Fact]
        public void ResolverSortsCommandsAndQueriesByName()
        {
            var resolver = new ProtocolTypesResolver();
            var described = MYLAPSRISV1Reflection.Descriptor.MessageTypes.Select(m => m.ClrType).ToArray();

            Assert.Equal(described.Where(t => t.Name.EndsWith("Command")).OrderBy(t => t.Name), resolver.CommandMessageTypes.OrderBy(t => t.Name));
            Assert.Equal(described.Where(t => t.Name.EndsWith("Query")).OrderBy(t => t.Name), resolver.QueryMessageTypes.OrderBy(t => t.Name));
            Assert.Equal(68, resolver.AllMessageTypes.Length);
        }

        [Fact]
        public void RisResponseGivesPayloadTypeAndBytes()
        {
            var response = new ExceptionResponse { ConversationId = "7", IsInternalError = true, Code = "NotSupported", Message = "no" };

            var wrapped = new RisResponse(response);

            Assert.Equal("VALRAVIA.RIS.Protocol.v1.ExceptionResponse", wrapped.PayloadType);
            Assert.Equal(response, MessageFactory.CreateProtocolMessage(wrapped.PayloadType, wrapped.Payload));
            Assert.Equal("VALRAVIA.RIS.Protocol.v1.CustomObjectDeletedEvent", new RisResponse(new CustomObjectDeletedEvent()).PayloadType);
        }

        [Fact]
        public void RisResponseRefusesWhatIsNeitherResponseNorEvent()
        {
            Assert.Throws<InvalidOperationException>(() => new RisResponse(new LoginCommand()));
            Assert.Throws<InvalidOperationException>(() => new RisResponse("QueryResponse"));
        }

        public class Permission { public string Name; public string DataSetIdentifier; }
        public class Role { public string Identifier { get; set; } public Permission[] Permissions { get; set; } }
        public class EndPoint { public string Address; public int Port; public string Nic, Certificate, CertificatePassword; }
        public class EndPointsConfiguration { public EndPoint[] ListenEndPoints { get; set; } }

        private static MessageMapper<Permission, EndPoint> NewMapper() => new MessageMapper<Permission, EndPoint>(
            name => new Permission { Name = name },
            (name, dataSet) => new Permission { Name = name, DataSetIdentifier = dataSet },
            (address, port, nic, certificate, password) => new EndPoint { Address = address, Port = port, Nic = nic, Certificate = certificate, CertificatePassword = password });

        [Fact]
        public void MapperMapsPermissionAssignments()
        {
            var command = new CreateRoleCommand { Identifier = "r1", Name = "Role", Permissions = new PermissionAssignments() };
            command.Permissions.Permissions.Add(new PermissionAssignment { Permission = Permissions.QueryPings });
            command.Permissions.DataSetPermissions.Add(new DataSetPermissionAssignment { DataSetIdentifier = "ds", Permission = DataSetPermissions.ManageJsonSchemas });
            var role = new Role();

            NewMapper().CopyProperties(command, role);

            Assert.Equal("r1", role.Identifier);
            Assert.Equal(new[] { "QueryPingsPermission|", "ManageJsonSchemasPermission|ds" }, role.Permissions.Select(p => p.Name + "|" + p.DataSetIdentifier));
        }

        [Fact]
        public void MapperMapsListenEndPoints()
        {
            var command = new ConfigureListenEndpointsCommand();
            command.ListenEndPoints.Add(new ListenEndPoint { Address = "127.0.0.1", Port = 5000, NetworkInterfaceCard = "eth0", SslCertificateFilename = "c.pfx", SslCertificatePassword = "pw" });
            var configuration = new EndPointsConfiguration();

            NewMapper().CopyProperties(command, configuration);

            var endPoint = Assert.Single(configuration.ListenEndPoints);
            Assert.Equal("127.0.0.1|5000|eth0|c.pfx|pw", $"{endPoint.Address}|{endPoint.Port}|{endPoint.Nic}|{endPoint.Certificate}|{endPoint.CertificatePassword}");
        }
    }
}
