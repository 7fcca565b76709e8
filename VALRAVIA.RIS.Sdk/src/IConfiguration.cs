/*
 * Declares the server configuration contract. It reads the current configuration and changes
 * server settings, log targets, projections, snapshotting, synchronization role and listen end
 * points. Each operation is offered as a blocking call and a Task-returning twin, and each takes a
 * millisecondsTimeout that defaults to 15000.
 */
using System.Threading.Tasks;
using VALRAVIA.RIS.Sdk.Types.Configuration;

namespace VALRAVIA.RIS.Sdk
{
    public interface IConfiguration
    {
        CurrentConfiguration GetCurrentConfiguration(int millisecondsTimeout = 15000);

        Task<CurrentConfiguration> GetCurrentConfigurationAsync(int millisecondsTimeout = 15000);

        void ConfigureServerSettings(string serverIdentifier, int messageQueueLimit, int millisecondsTimeout = 15000);

        Task ConfigureServerSettingsAsync(string serverIdentifier, int messageQueueLimit, int millisecondsTimeout = 15000);

        void ConfigureLogTargets(string fileLocation, bool logToConsole = false, int millisecondsTimeout = 15000);

        Task ConfigureLogTargetsAsync(string filename, bool logToConsole = false, int millisecondsTimeout = 15000);

        /// <summary>
        /// Only the blocking form defaults dispatchInterval to 100; the async form below has no
        /// default, so callers must pass it.
        /// </summary>
        void ConfigureProjections(int dispatchInterval = 100, int millisecondsTimeout = 15000);

        Task ConfigureProjectionsAsync(int dispatchInterval, int millisecondsTimeout = 15000);

        void ConfigureSnapshotting(bool enabled, int interval, int maximumBatchSize, int threshold, int millisecondsTimeout = 15000);

        Task ConfigureSnapshottingAsync(bool enabled, int interval, int maximumBatchSize, int threshold, int millisecondsTimeout = 15000);

        /// <summary>
        /// Of the three role methods, only the slave form takes connection details: the master's
        /// identifier, address, port, credentials and a hold-off delay.
        /// </summary>
        void ConfigureAsStandAlone(int millisecondsTimeout = 15000);

        Task ConfigureAsStandAloneAsync(int millisecondsTimeout = 15000);

        void ConfigureAsMaster(int millisecondsTimeout = 15000);

        Task ConfigureAsMasterAsync(int millisecondsTimeout = 15000);

        void ConfigureAsSlave(string masterServerIdentifier, string masterServerAddress, int masterServerPort, string username, string password, int holdOffDelay, int millisecondsTimeout = 15000);

        Task ConfigureAsSlaveAsync(string masterServerIdentifier, string masterServerAddress, int masterServerPort, string username, string password, int holdOffDelay, int millisecondsTimeout = 15000);

        /// <summary>
        /// End points are passed together as one ListenEndPoint array in a single call.
        /// </summary>
        void ConfigureEndPoints(ListenEndPoint[] listenEndPoints, int millisecondsTimeout = 15000);

        Task ConfigureEndPointsAsync(ListenEndPoint[] listenEndPoints, int millisecondsTimeout = 15000);
    }
}
