/*
 * Sends server configuration commands and one configuration query over the RIS connection, each in
 * a blocking and a Task-returning form. Each public method copies its arguments into a protocol
 * message. LogAndSend or LogAndSendAsync then sends it, logs the returned message id with a
 * description, and waits on the ResponseService for a reply of the expected message type within
 * millisecondsTimeout, which defaults to 15000. Command methods discard the CommandResponse they
 * receive. The configuration query turns QueryResponse.DataJson into a CurrentConfiguration.
 */
using System.Linq;
using System.Threading.Tasks;
using Google.Protobuf;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Protocol.v1;
using VALRAVIA.RIS.Sdk.Logging;
using VALRAVIA.RIS.Sdk.ResponseHandling;
using VALRAVIA.RIS.Sdk.Types.Configuration;
using VALRAVIA.RIS.Sdk.Types.ProtocolHelpers;

namespace VALRAVIA.RIS.Sdk;

internal class Configuration : IConfiguration
{
    private readonly ILogger _Logger;

    private readonly ResponseService _ResponseService;

    private readonly RisConnection _RisConnection;

    public Configuration(RisConnection risConnection, ResponseService responseService, ILogger logger)
    {
        _RisConnection = risConnection;
        _ResponseService = responseService;
        _Logger = logger;
    }

    /// <summary>
    /// Both values are copied into the command as given; no range check happens here.
    /// </summary>
    public void ConfigureServerSettings(string serverIdentifier, int messageQueueLimit, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureServerSettingsCommand
        {
            ServerIdentifier = serverIdentifier,
            MessageQueueLimit = messageQueueLimit
        };

        LogAndSend<CommandResponse>("Configuring server settings.", command, millisecondsTimeout);
    }

    public Task ConfigureServerSettingsAsync(string serverIdentifier, int messageQueueLimit, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureServerSettingsCommand
        {
            ServerIdentifier = serverIdentifier,
            MessageQueueLimit = messageQueueLimit
        };

        return LogAndSendAsync<CommandResponse>("Configuring server settings.", command, millisecondsTimeout);
    }

    /// <summary>
    /// fileLocation goes into FileLocation and logToConsole into UseConsole.
    /// </summary>
    public void ConfigureLogTargets(string fileLocation, bool logToConsole = false, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureLogTargetsCommand
        {
            FileLocation = fileLocation,
            UseConsole = logToConsole
        };

        LogAndSend<CommandResponse>("Configuring server log targets.", command, millisecondsTimeout);
    }

    /// <summary>
    /// The filename argument fills the same FileLocation field as fileLocation in the blocking
    /// form.
    /// </summary>
    public Task ConfigureLogTargetsAsync(string filename, bool logToConsole = false, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureLogTargetsCommand
        {
            FileLocation = filename,
            UseConsole = logToConsole
        };

        return LogAndSendAsync<CommandResponse>("Configuring server log targets.", command, millisecondsTimeout);
    }

    public void ConfigureEndPoints(ListenEndPoint[] listenEndPoints, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureListenEndpointsCommand();
        // Each SDK endpoint is copied field by field into a protocol ListenEndPoint, including the
        // certificate file name and password. A null array makes Select throw
        // ArgumentNullException before anything is sent. An empty array sends a command with no
        // endpoints.
        command.ListenEndPoints.AddRange(listenEndPoints.Select(x => new VALRAVIA.RIS.Protocol.v1.ListenEndPoint
        {
            Address = x.Address,
            Port = x.Port,
            NetworkInterfaceCard = x.NetworkInterfaceCard,
            SslCertificateFilename = x.SslCertificateFilename,
            SslCertificatePassword = x.SslCertificatePassword
        }).ToArray());

        this.LogAndSend<CommandResponse>("Configuring server log targets.", command, millisecondsTimeout);
    }

    public Task ConfigureEndPointsAsync(ListenEndPoint[] listenEndPoints, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureListenEndpointsCommand();
        // Uses the same field-by-field mapping as ConfigureEndPoints, so a field added to one
        // mapping must be added to the other as well.
        command.ListenEndPoints.AddRange(listenEndPoints.Select(x => new VALRAVIA.RIS.Protocol.v1.ListenEndPoint
        {
            Address = x.Address,
            Port = x.Port,
            NetworkInterfaceCard = x.NetworkInterfaceCard,
            SslCertificateFilename = x.SslCertificateFilename,
            SslCertificatePassword = x.SslCertificatePassword
        }).ToArray());

        return this.LogAndSendAsync<CommandResponse>("Configuring server log targets.", command, millisecondsTimeout);
    }

    /// <summary>
    /// dispatchInterval is passed through unchanged; its unit is defined by the protocol.
    /// </summary>
    public void ConfigureProjections(int dispatchInterval, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureProjectionsCommand
        {
            DispatchInterval = dispatchInterval
        };

        LogAndSend<CommandResponse>("Configuring server projections.", command, millisecondsTimeout);
    }

    public Task ConfigureProjectionsAsync(int dispatchInterval, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureProjectionsCommand
        {
            DispatchInterval = dispatchInterval
        };

        return LogAndSendAsync<CommandResponse>("Configuring server projections.", command, millisecondsTimeout);
    }

    /// <summary>
    /// The four snapshot settings are sent together in one command, so each call replaces all of
    /// them at once.
    /// </summary>
    public void ConfigureSnapshotting(bool enabled, int interval, int maximumBatchSize, int threshold, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureSnapshottingCommand
        {
            Enabled = enabled,
            Interval = interval,
            MaximumBatchSize = maximumBatchSize,
            Threshold = threshold
        };

        LogAndSend<CommandResponse>("Configuring server snapshotting.", command, millisecondsTimeout);
    }

    public Task ConfigureSnapshottingAsync(bool enabled, int interval, int maximumBatchSize, int threshold, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureSnapshottingCommand
        {
            Enabled = enabled,
            Interval = interval,
            MaximumBatchSize = maximumBatchSize,
            Threshold = threshold
        };

        return LogAndSendAsync<CommandResponse>("Configuring server snapshotting.", command, millisecondsTimeout);
    }

    /// <summary>
    /// The reply is awaited as a QueryResponse rather than a CommandResponse, and its DataJson text
    /// is handed to the deserializer.
    /// </summary>
    public CurrentConfiguration GetCurrentConfiguration(int millisecondsTimeout = 15000)
    {
        var query = new CurrentConfigurationQuery();

        var queryResponse = LogAndSend<QueryResponse>("Getting current server configuration.", query, millisecondsTimeout);

        return CurrentConfigurationJsonDeserializer.Deserialize(queryResponse.DataJson);
    }

    /// <summary>
    /// The deserializer runs only after the awaited response arrives.
    /// </summary>
    public async Task<CurrentConfiguration> GetCurrentConfigurationAsync(int millisecondsTimeout = 15000)
    {
        var query = new CurrentConfigurationQuery();

        var queryResponse = await LogAndSendAsync<QueryResponse>("Getting current server configuration.", query, millisecondsTimeout).ConfigureAwait(false);

        return CurrentConfigurationJsonDeserializer.Deserialize(queryResponse.DataJson);
    }

    /// <summary>
    /// The command carries no fields; sending the message type alone selects the standalone role.
    /// </summary>
    public void ConfigureAsStandAlone(int millisecondsTimeout = 15000)
    {
        var command = new ConfigureAsStandAloneCommand();

        LogAndSend<CommandResponse>("Configuring server as standalone server.", command, millisecondsTimeout);
    }

    public Task ConfigureAsStandAloneAsync(int millisecondsTimeout = 15000)
    {
        var command = new ConfigureAsStandAloneCommand();

        return LogAndSendAsync<CommandResponse>("Configuring server as standalone server.", command, millisecondsTimeout);
    }

    /// <summary>
    /// Like ConfigureAsStandAlone, this sends an empty command whose message type selects the role.
    /// </summary>
    public void ConfigureAsMaster(int millisecondsTimeout = 15000)
    {
        var command = new ConfigureAsMasterCommand();

        LogAndSend<CommandResponse>("Configuring server as master server.", command, millisecondsTimeout);
    }

    public Task ConfigureAsMasterAsync(int millisecondsTimeout = 15000)
    {
        var command = new ConfigureAsMasterCommand();

        return LogAndSendAsync<CommandResponse>("Configuring server as master server.", command, millisecondsTimeout);
    }

    /// <summary>
    /// The username and password go into the command, but the log text carries only the master's
    /// identifier, address and port. For example, "m1", "srv" and 9000 log as "Configuring server
    /// as slave server of m1@srv:9000.".
    /// </summary>
    public void ConfigureAsSlave(string masterServerIdentifier, string masterServerAddress, int masterServerPort, string username, string password, int holdOffDelay, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureAsSlaveCommand
        {
            MasterServerIdentifier = masterServerIdentifier,
            MasterServerAddress = masterServerAddress,
            MasterServerPort = masterServerPort,
            Username = username,
            Password = password,
            HoldOffDelay = holdOffDelay
        };

        LogAndSend<CommandResponse>($"Configuring server as slave server of {masterServerIdentifier}@{masterServerAddress}:{masterServerPort}.", command, millisecondsTimeout);
    }

    /// <summary>
    /// Builds the same command and log text as ConfigureAsSlave, then returns the pending wait.
    /// </summary>
    public Task ConfigureAsSlaveAsync(string masterServerIdentifier, string masterServerAddress, int masterServerPort, string username, string password, int holdOffDelay, int millisecondsTimeout = 15000)
    {
        var command = new ConfigureAsSlaveCommand
        {
            MasterServerIdentifier = masterServerIdentifier,
            MasterServerAddress = masterServerAddress,
            MasterServerPort = masterServerPort,
            Username = username,
            Password = password,
            HoldOffDelay = holdOffDelay
        };

        return LogAndSendAsync<CommandResponse>($"Configuring server as slave server of {masterServerIdentifier}@{masterServerAddress}:{masterServerPort}.", command, millisecondsTimeout);
    }

    private T LogAndSend<T>(string logMessage, IMessage message, int millisecondsTimeout) where T : class, IMessage
    {
        // The message id exists only after sending, so the send has to come before the log line
        // that includes it.
        var messageId = _RisConnection.SendMsg(message);

        _Logger.Info($"[{messageId}]: {logMessage}");

        // The wait is matched to the reply by this message id and typed as T.
        return _ResponseService.WaitForResponse<T>(messageId, millisecondsTimeout);
    }

    /// <summary>
    /// The method is not async and returns the wait task directly. Sending and logging therefore
    /// happen at call time, before the caller awaits, and an exception from SendMsg is thrown at
    /// once rather than stored in the task.
    /// </summary>
    private Task<T> LogAndSendAsync<T>(string logMessage, IMessage message, int millisecondsTimeout) where T : class, IMessage
    {
        var messageId = _RisConnection.SendMsg(message);

        _Logger.Info($"[{messageId}]: {logMessage}");

        return _ResponseService.WaitForResponseAsync<T>(messageId, millisecondsTimeout);
    }
}
