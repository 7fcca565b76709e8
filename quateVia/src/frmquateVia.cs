/*
 * Sets up a Windows Forms window that connects to up to two RIS servers and tests which schemas
 * each server's DataSets expose. The constructor fills the connection fields from saved settings,
 * asks for 1 ms system timer resolution, and builds two RisConnection objects bound to their own
 * server, port, button and status controls. Both connections share the user and password boxes and
 * the status timer. Errors raised through the static ExceptionHandler are sent to clients as
 * "#Comment ERROR:" lines. Each DataSetIs… probe asks one server for one or more schemas in
 * parallel and reports true only when every schema is found.
 */
using System.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RentaVex.Types;
using GaldaLin.Types;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using VALRAVIA.RIS.Sdk.Types;
using Newtonsoft.Json;
using NJsonSchema;
using quateVia.Properties;

namespace quateVia;

public partial class frmquateVia
    : Form
{
    /// <summary>
    /// timeBeginPeriod and timeEndPeriod are the winmm calls that request and release a minimum
    /// system timer resolution in milliseconds.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod", SetLastError = true)]
    private static extern uint timeBeginPeriod(uint uPeriod);
    [DllImport("winmm.dll", EntryPoint = "timeEndPeriod", SetLastError = true)]
    private static extern uint timeEndPeriod(uint uPeriod);
    /// <summary>
    /// Passing true requests 1 ms resolution and passing false releases it. The two must be called
    /// in matching pairs with the same period, because each begin call stays in force until an end
    /// call balances it. The uint status codes returned by winmm are discarded.
    /// </summary>
    private static void SetHighPrecisionTimer(bool enable)
    {
        if (enable)
            timeBeginPeriod(1);
        else
            timeEndPeriod(1);
    }

    /// <summary>
    /// The active RIS connection driven by the timing UI (single-connection path).
    /// Owns the connect/disconnect lifecycle for the timing tab.
    /// </summary>
    private RisConnection risConnection;

    /// <summary>
    /// The active RIS connection driven by the telemetry UI for the second RIS
    /// server, used by DataSetIsBaseTelemetry2 / DataSetIsExtendedTelemetry2 /
    /// DataSetIsTelevisionTelemetry2 / DataSetIsLocationTelemetry2.
    /// </summary>
    private RisConnection risConnection2;

    private VALRAVIA.RIS.Sdk.Types.DataSet[] _DataSets2;
    private VALRAVIA.RIS.Sdk.Types.DataSet[] _DataSets;
    private ClientDataSet[] _ClientDataSets;
    private IRisServerSdk _selectedDataSetServer;

    /// <summary>
    /// Reads risConnection.Server on every access, so it always returns whatever server the first
    /// connection holds at that moment. All the probes for the first server go through this
    /// property.
    /// </summary>
    private IRisServerSdk _RISServer => risConnection.Server;

    /// <summary>
    /// Running counts named for modified, created and deleted objects. All three start at zero.
    /// </summary>
    private int modcount = 0, createcount = 0, deletecount = 0;
    /// <summary>
    /// Both run ids start at 0 until they are assigned.
    /// </summary>
    private uint selectedRunId = 0, liveRunId = 0;

    public bool showform = false;
    public bool resetui = false;
    private bool SendDone = false;
    private int idlecount = 0;
    private SynchronizationContext _syncContext;
    private long _dataSetSelectionVersion;
    private long _typeSelectionVersion;

    /// <summary>
    /// A non-empty risServerOverride replaces the saved server address. disableConnection is passed
    /// only to the first connection. startVisible is copied into showform.
    /// </summary>
    public frmquateVia(
        string? risServerOverride = null,
        bool disableConnection = false,
        bool startVisible = false)
    {
        // The font is set before InitializeComponent so the designer-created controls that don't
        // set their own font inherit Segoe UI 9pt from the form.
        Font = new Font("Segoe UI", 9F);
        InitializeComponent();

        showform = startVisible;

        // Both null and "" fall back to the saved RISServer setting. For example, an override of
        // "" leaves the saved address in the box.
        edtRISServer.Text = !string.IsNullOrEmpty(risServerOverride)
            ? risServerOverride
            : Settings.Default.RISServer;
        edtRISPort.Text = Settings.Default.RISPort;
        edtUser.Text = Settings.Default.RISUser;
        try
        {
            // The stored password is kept encrypted and decrypted with SimpleAES. Any failure
            // leaves the box empty, so an unreadable stored value does not stop the form from
            // opening.
            edtPassword.Text = new SimpleAES().Decrypt(Settings.Default.RISPassword);
        }
        catch
        {
            edtPassword.Text = string.Empty;
        }
        ckAutoSelectSeries.Checked = Settings.Default.AutoSelect;
        ckAutoSubscribe.Checked = Settings.Default.AutoSubscribe;

        // Seed the secondary RIS server fields from the companion
        // RISServer2 / RISPort2 settings.
        edtRISServer2.Text = Settings.Default.RISServer2;
        // The second server has its own address and port settings, but it reuses the first
        // server's user and password boxes.
        edtRISPort2.Text = Settings.Default.RISPort2;

        // Only DllNotFoundException is caught here. Any other exception from the winmm call, such
        // as a missing entry point, propagates out of the constructor.
        try { SetHighPrecisionTimer(true); } catch (DllNotFoundException) { }

        // Wire the RIS connection state machine. We do this after the UI is
        // initialized so that the first connect path can update the status label.
        risConnection = new RisConnection(
            edtRISServer, edtRISPort, edtUser, edtPassword,
            btnConnectRIS, labConnectionStatus, tmrStatus,
            disableConnection);
        // These handlers are attached right after construction, so they receive every teardown and
        // state change of the first connection.
        risConnection.BeforeTeardown += RisConnection_BeforeTeardown;
        risConnection.StateChanged += RisConnection_StateChanged;

        // Second RIS connection, drives the telemetry-related RIS server 2
        // path (DataSetIsBaseTelemetry2 / DataSetIsExtendedTelemetry2 /
        // DataSetIsTelevisionTelemetry2 / DataSetIsLocationTelemetry2).
        risConnection2 = new RisConnection(
            edtRISServer2, edtRISPort2, edtUser, edtPassword,
            btnConnectRIS2, labConnectionStatus2, tmrStatus,
            true);
        // risConnection2 was built with the same user, password and status-timer controls as the
        // first connection. Its last argument is the constant true, where the first connection
        // receives disableConnection.
        risConnection2.BeforeTeardown += RisConnection2_BeforeTeardown;
        risConnection2.StateChanged += RisConnection2_StateChanged;

        // ExceptionHandler is static, so while this handler is attached it keeps a reference to
        // the form.
        ExceptionHandler.ErrorOccurred += ExceptionHandler_ErrorOccurred;
    }

    /// <summary>
    /// Fire-and-forget: the task is discarded on purpose. BroadcastErrorCommentAsync catches
    /// everything itself, so the discarded task cannot fault.
    /// </summary>
    private void ExceptionHandler_ErrorOccurred(Exception exception)
    {
        _ = BroadcastErrorCommentAsync(exception);
    }

    /// <summary>
    /// GetBaseException returns the innermost exception. For example, a wrapper around an
    /// InvalidOperationException("x") is sent as "#Comment ERROR: x". ConfigureAwait(false) lets
    /// the continuation run off the UI thread.
    /// </summary>
    private async Task BroadcastErrorCommentAsync(Exception exception)
    {
        try
        {
            await SendToClientsAsync(
                $"#Comment ERROR: {exception.GetBaseException().Message}",
                null,
                false).ConfigureAwait(false);
        }
        catch
        {
            // Avoid recursive exception reporting if the send path fails.
        }
    }

    /// <summary>
    /// Returns at once without waiting for the task, and does nothing for null. The continuation
    /// runs only if the task faults, and reading t.Exception marks the fault as observed so
    /// TaskScheduler.UnobservedTaskException is not raised for it.
    /// </summary>
    private static void SynchronizeQuietly(Task task)
    {
        if (task == null)
        {
            return;
        }

        _ = task.ContinueWith(
            t => _ = t.Exception,
            TaskContinuationOptions.OnlyOnFaulted);
    }

    /// <summary>
    /// These telemetry flags all start true.
    /// </summary>
    private bool liveMode = true;
    private bool tvtelem = true;
    private bool basetelem = true;
    private bool extendedtelem = true;
    private bool tiretelem = true;
    /// <summary>
    /// The help text describes $SLEEPTIME as the delay between sends in milliseconds; this field
    /// starts at 2.
    /// </summary>
    private int sleeptime = 2;
    /// <summary>
    /// A semaphore with one slot, so at most one holder can pass the gate at a time. SendTimeoutMs
    /// is 5,000 ms (5 s).
    /// </summary>
    private readonly SemaphoreSlim _sendGate = new(1, 1);
    private const int SendTimeoutMs = 5_000;

    /// <summary>
    /// The help text is grouped into sections. Every line ends with the same "\n\r" pair, so new
    /// lines should use that pair too. Fields for $POST TireTypeStatus are separated by U+FFFD.
    /// </summary>
    private const string CommandHelpText =
        "-- General --\n\r" +
        "? - show this help\n\r" +
        "$SHOW - show interface\n\r" +
        "$HIDE - hide interface\n\r" +
        "$RESETUI - reset UI window to top left\n\r" +
        "$CONNECT - connect to RIS server (alias for $RISSERVER CONNECT)\n\r" +
        "$DISCONNECT - disconnect from RIS server (alias for $RISSERVER DISCONNECT)\n\r" +
        "$QUIT - close the application\n\r" +
        "$SLEEPTIME - report the current inter-send throttle delay (ms)\n\r" +
        "$SLEEPTIME <ms> - set the inter-send throttle delay\n\r" +
        "$TESTTHROUGHPUT - measure send throughput to connected clients\n\r" +
        "\n\r" +
        "-- Status / info --\n\r" +
        "$CONFIGURATION - report RIS server/user/status and auto-select/subscribe flags\n\r" +
        "$STATS - report connection count and create/modify/delete input counts\n\r" +
        "$DATASETS - list available RIS DataSets\n\r" +
        "$TIMINGDATASET - report the currently selected timing DataSet\n\r" +
        "$TRACKDATASET - report the currently selected track DataSet\n\r" +
        "$OBJECTTYPES - list object types available in the selected DataSet\n\r" +
        "\n\r" +
        "-- RIS server control ($RISSERVER <subcommand>) --\n\r" +
        "$RISSERVER SERVER <address> - set the RIS server address\n\r" +
        "$RISSERVER PORT <port> - set the RIS server port\n\r" +
        "$RISSERVER USER <user> - set the RIS user\n\r" +
        "$RISSERVER PASSWORD <password> - set the RIS password\n\r" +
        "$RISSERVER CONNECT - connect to the RIS server\n\r" +
        "$RISSERVER DISCONNECT - disconnect from the RIS server\n\r" +
        "$RISSERVER DATASET <id> (or DATASET=<id>) - select the active DataSet\n\r" +
        "$RISSERVER AUTOSUBSCRIBE [True|False] - toggle auto-subscribe on connect\n\r" +
        "$RISSERVER AUTOSERIES [True|False] - toggle auto-select series\n\r" +
        "$RISSERVER RUNID <id> - set the active run id\n\r" +
        "$RISSERVER SUBSCRIBE <TYPE> - subscribe to a data type. TYPE = RESULTS, FLAG, DRIVER,\n\r" +
        "    COMPETITOR, ENGINEMILEAGE, ENTRANT, LAP, LINECROSSING, PITSTOP, RACEPASS, RUN,\n\r" +
        "    SECTIONTIME, TEAM, EVENT, TIRETYPESTATUS, MESSAGE, HEARTBEAT (or HEARTBEAT+/-),\n\r" +
        "    LOOP, SECTION, SEGMENT, SEQUENCE, SERIES, TRACKINDEX, TRACKSOLUTION,\n\r" +
        "    TRACKTEMPERATURE, WEATHER, TEAMTIRE, TRACK, TIMING, TIRECHOICE, BASETELEMETRY,\n\r" +
        "    LOCATIONTELEMETRY, TIRETELEMETRY, EXTENDEDTELEMETRY, TELEVISIONTELEMETRY,\n\r" +
        "    TELEMETRY, or ALL\n\r" +
        "\n\r" +
        "-- Post data --\n\r" +
        "$POST TireTypeStatus <CarNo>\uFFFD<LapNo>\uFFFD<TireState>\uFFFD<TireType>\uFFFD<Id> - create/update a\n\r" +
        "    TireTypeStatus record (fields separated by U+FFFD; TireState/TireType are enum names)\n\r" +
        "\n\r" +
        "-- Refresh data ($REFRESH ...) --\n\r" +
        "$REFRESH - refresh everything in the currently selected DataSet\n\r" +
        "$REFRESH CURRENT - refresh all current data (excludes LineCrossing/SectionTime)\n\r" +
        "$REFRESH TRACKINFO - refresh all track-related data (Loop, Section, Segment, Sequence,\n\r" +
        "    Series, Track, TrackIndex, TrackSolution, TrackTemperature)\n\r" +
        "$REFRESH <TYPE> - refresh a single type. TYPE = COMPETITOR, DRIVER, ENGINEMILEAGE,\n\r" +
        "    ENTRANT, EVENT, FLAG, HEARTBEAT, LAP, LINECROSSING, LOOP, MESSAGE, PITSTOP,\n\r" +
        "    RACEPASS, RESULTS, RUN, SECTION, SECTIONTIME, SEGMENT, SEQUENCE, SERIES, TEAM,\n\r" +
        "    TEAMTIRE, TIRETYPESTATUS, TRACK, TRACKINDEX, TRACKSOLUTION, TRACKTEMPERATURE,\n\r" +
        "    WEATHER\n\r" +
        "$REFRESH <TYPE> ALL - refresh all records of type. TYPE = COMPETITOR, FLAG, LAP,\n\r" +
        "    LINECROSSING, PITSTOP, RESULTS, SECTIONTIME, TIRETYPESTATUS\n\r" +
        "$REFRESH LAP <CarNo>,<LapNo> - refresh a specific lap for a car\n\r" +
        "$REFRESH LINECROSSING <CarNo> - refresh line crossings for a car\n\r" +
        "$REFRESH LOOPCROSSING <LoopId> - refresh line crossings for a loop\n\r" +
        "$REFRESH SECTIONTIME <CarNo> [LapNo] - refresh section times for a car, optionally\n\r" +
        "    for a specific lap\n\r";

    /// <summary>
    /// Has an event-handler signature so it can be attached to a control event. All connect and
    /// disconnect logic lives in RisConnection.ToggleConnect.
    /// </summary>
    private void ConnectToRIS(object sender, EventArgs e)
    {
        risConnection.ToggleConnect(sender, e);
    }

    /// <summary>
    /// The same delegation as ConnectToRIS, but for the second connection.
    /// </summary>
    private void ConnectToRIS2(object sender, EventArgs e)
    {
        risConnection2.ToggleConnect(sender, e);
    }

    /// <summary>
    /// Starts three schema lookups at once, each with a 15000 timeout argument. Returns true only
    /// if all three come back non-null. If any lookup faults, Task.WhenAll rethrows and the catch
    /// turns that into false.
    /// </summary>
    async Task<bool> DataSetIsBasedOnTimingSchema(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        try
        {
            var tasks = new[]
            {
                _RISServer.FindSchemaAsync<Run>(dataSet.Identifier, 15000),
                _RISServer.FindSchemaAsync<Results>(dataSet.Identifier, 15000),
                _RISServer.FindSchemaAsync<Competitor>(dataSet.Identifier, 15000),
            };
            await Task.WhenAll(tasks);
            return tasks.Select(x => x.Result).All(r => r != null);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Requires all seven track-related schemas. There is no try/catch here, so a faulting lookup
    /// reaches the caller as an exception instead of returning false.
    /// </summary>
    async Task<bool> DataSetIsBasedOnTrackSchema(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            _RISServer.FindSchemaAsync<Series>(dataSet.Identifier, 15000),
            _RISServer.FindSchemaAsync<TrackIndex>(dataSet.Identifier, 15000),
            _RISServer.FindSchemaAsync<TrackSolution>(dataSet.Identifier, 15000),
            _RISServer.FindSchemaAsync<Loop>(dataSet.Identifier, 15000),
            _RISServer.FindSchemaAsync<RentaVex.Types.Section>(dataSet.Identifier, 15000),
            _RISServer.FindSchemaAsync<Segment>(dataSet.Identifier, 15000),
            _RISServer.FindSchemaAsync<Sequence>(dataSet.Identifier, 15000),
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }

    /// <summary>
    /// Both TPMSList and Tire must be present. A DataSet that only has TPMSList passes
    /// DataSetIsTireTelemetry but fails this check.
    /// </summary>
    async Task<bool> DataSetIsTeam(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            _RISServer.FindSchemaAsync<TPMSList>(dataSet.Identifier, 15000),
            _RISServer.FindSchemaAsync<Tire>(dataSet.Identifier, 15000),
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }

    /// <summary>
    /// The single-schema probes that follow keep the same array-plus-WhenAll shape. With one
    /// element, the result is true exactly when that one schema is found. A faulted lookup
    /// propagates as an exception.
    /// </summary>
    async Task<bool> DataSetIsTireTelemetry(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            _RISServer.FindSchemaAsync<TPMSList>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }

    async Task<bool> DataSetIsBaseTelemetry(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            _RISServer.FindSchemaAsync<BaseTelemetryList>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }

    async Task<bool> DataSetIsExtendedTelemetry(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            _RISServer.FindSchemaAsync<ExtendedTelemetryList>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }

    async Task<bool> DataSetIsTelevisionTelemetry(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            _RISServer.FindSchemaAsync<TelevisionTelemetryList>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }

    async Task<bool> DataSetIsLocationTelemetry(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            _RISServer.FindSchemaAsync<LocationTelemetryList>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }

    /// <summary>
    /// The …2 probes match the single-schema ones above but query risConnection2.Server instead of
    /// _RISServer.
    /// </summary>
    async Task<bool> DataSetIsBaseTelemetry2(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            risConnection2.Server.FindSchemaAsync<BaseTelemetryList>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }
    async Task<bool> DataSetIsExtendedTelemetry2(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            risConnection2.Server.FindSchemaAsync<ExtendedTelemetryList>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }
    async Task<bool> DataSetIsTelevisionTelemetry2(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            risConnection2.Server.FindSchemaAsync<TelevisionTelemetryList>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }
    async Task<bool> DataSetIsLocationTelemetry2(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            risConnection2.Server.FindSchemaAsync<LocationTelemetryList>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }

    async Task<bool> DataSetIsTireTelemetry2(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            risConnection2.Server.FindSchemaAsync<TPMSList>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }

    /// <summary>
    /// Only Series is required, and Series is also one of the seven schemas in
    /// DataSetIsBasedOnTrackSchema. So any DataSet that passes the track probe also passes this
    /// one.
    /// </summary>
    async Task<bool> DataSetIsBasedOnTelemetrySchema(VALRAVIA.RIS.Sdk.Types.DataSet dataSet)
    {
        var tasks = new[]
        {
            _RISServer.FindSchemaAsync<Series>(dataSet.Identifier, 15000)
        };
        await Task.WhenAll(tasks);
        return tasks.Select(x => x.Result).All(r => r != null);
    }

    /// <summary>
    /// These selection properties can be read publicly but are set only inside the form. The
    /// dictionaries are keyed by string.
    /// </summary>
    public Dictionary<string, ClientDataSet> ClientDataSets2 { get; private set; }
    public Dictionary<string, VALRAVIA.RIS.Sdk.Types.DataSet> SelectedDataSets { get; private set; }
    public Dictionary<string, ClientDataSet> SelectedClientDataSets { get; private set; }
    public Dictionary<string, ClientDataSet> ClientDataSets { get; private set; }
    public ClientDataSet SelectedClientDataSet { get; private set; }
    public ClientDataSet TimingClientDataSet { get; private set; }
    public ClientDataSet TrackClientDataSet { get; private set; }
    public ClientDataSet TeamClientDataSet { get; private set; }
    public ClientDataSet TireTelemetryClientDataSet { get; private set; }
    public ClientDataSet BaseTelemetryClientDataSet { get; private set; }
    public ClientDataSet ExtendedTelemetryClientDataSet { get; private set; }
    public ClientDataSet TelevisionTelemetryClientDataSet { get; private set; }
    public ClientDataSet LocationTelemetryClientDataSet { get; private set; }
    public ClientDataSet HybridChevyTelemetryClientDataSet { get; private set; }
    public ClientDataSet HybridHondaTelemetryClientDataSet { get; private set; }
    public VALRAVIA.RIS.Sdk.Types.DataSet SelectedDataSet { get; private set; }
    public VALRAVIA.RIS.Sdk.Types.DataSet TimingDataSet { get; private set; }
    public VALRAVIA.RIS.Sdk.Types.DataSet TrackDataSet { get; private set; }
    public VALRAVIA.RIS.Sdk.Types.DataSet TelemetryDataSet { get; private set; }
    /// <summary>
    /// These public events let code outside the form subscribe to created, modified and deleted
    /// custom objects.
    /// </summary>
    public event CustomObjectEventHandler OnCustomObjectCreated;
    public event CustomObjectEventHandler OnCustomObjectModified;
    public event CustomObjectEventHandler OnCustomObjectDeleted;

    private System.ComponentModel.IContainer components;
    /// <summary>
    /// tmrStatus is handed to both RisConnection instances, so both connections share the same
    /// timer.
    /// </summary>
    private System.Windows.Forms.Timer tmrStatus;
    private System.Windows.Forms.Timer tmrHealth;
    private TextBox edtRISServer;
    private Label labRISServer;
    private Label labRISPort;
    private TextBox edtRISPort;
    private Button btnConnectRIS;
    private Label labConn2Header;
    private TextBox edtRISServer2;
    private Label labRISServer2;
    private Label labRISPort2;
    private TextBox edtRISPort2;
    private Button btnConnectRIS2;
    private Label labConnectionStatus2;
    private TextBox edtUser;
    private Label labUser;
    private Label labPassword;
    private TextBox edtPassword;
    private Label labConnectionStatus;
    private TabControl tabDataSetsView;
    private TabPage tabDataSetsTS;
    private ListBox lstDataSets;
    private TabPage tabDataSetsTelemetry;
    private ListBox lstDataSets2;
    private CheckedListBox clbDataTypes;
    private TabControl tabView;
    private TabPage tabSchema;
    private TabPage tabTable;
    private DataGridView dgvTable;
    private ComboBox cmbDataSets;
    private CheckBox ckAutoSelectSeries;
    private CheckBox ckAutoSubscribe;
    private Button btnSubscribe;
    private Label labRunID;
    private Label label1;
    private Label labSeries;
    private Label labStartTime;
    private Label labTimeToGo;
    private Label labRunType;
    private Label labTrackState;
    private Label labFlag;
    private Label labRunName;
    private Label labRISevents;
    private TabPage tabPage1;
    private Label labInputCount;
    /// <summary>
    /// Unlike the other controls, ipRISBridge is public, so code outside the form can reach this
    /// IPWorks IPDaemon TCP server component directly.
    /// </summary>
    public nsoftware.IPWorks.Ipdaemon ipRISBridge;
    private RichTextBox lstData;
    private Label labBridgeServerStatus;
    private Label labBridgeOutputStatus;
    private Label label2;
    private TabPage tabInfo;
    private Label labElapsedTime;
    private Label labTOD;
}
