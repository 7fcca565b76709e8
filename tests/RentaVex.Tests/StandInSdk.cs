using System;
using RisStandInServer;
using VALRAVIA.RIS.Sdk;

namespace SchemaParts.Tests
{
    /// <summary>
    /// The stand-in RIS server, started in-process on a free 127.0.0.1 port, and an SDK connected
    /// to it through RisServerSdkFactory, shared by the tests of one class.
    /// </summary>
    public sealed class StandInSdk : IDisposable
    {
        const string User = "admin";
        const string Password = "secret";

        readonly StandInServer _Server = new StandInServer();

        public StandInSdk()
        {
            var port = _Server.Start(0, User, Password);
            Sdk = RisServerSdkFactory.Create();
            Sdk.Connect($"127.0.0.1:{port}", User, Password, connectionTimeoutMs: 10000);
        }

        public IRisServerSdk Sdk { get; }

        /// <summary>Creates a data set whose code and name are <paramref name="code"/>; returns its identifier.</summary>
        public string NewDataSet(string code) => Sdk.Management.CreateDataSet(code, code, "", 5000);

        /// <summary>Creates a data set holding the schemas that <paramref name="from"/> holds for <paramref name="types"/>.</summary>
        public string CopyDataSet(string from, string code, params Type[] types)
        {
            var identifier = NewDataSet(code);
            foreach (var type in types)
            {
                Sdk.Management.RegisterSchema(identifier, type, Sdk.FindSchema(from, type, 5000), 5000);
            }

            return identifier;
        }

        public void Dispose()
        {
            Sdk.Dispose();
            _Server.Stop();
        }
    }
}
