/*
 * Keeps a desktop bridge window up to date and feeds series data from the RIS connection to TCP
 * clients that connect to an IPWorks Ipdaemon listener. A 1-second status timer retries the RIS
 * connection, matches window visibility to the showform flag, and refreshes the input counters and
 * per-client send statistics. A 10-second health timer sends the series list to clients,
 * optionally follows the active series, and picks a default dataset when none is loaded.
 */
using RentaVex;
using RentaVex.Types;
using GaldaLin;
using VALRAVIA.RIS.Sdk;
using VALRAVIA.RIS.Sdk.Common;
using Newtonsoft.Json;
using NJsonSchema;
using nsoftware.IPWorks;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Drawing2D;
using System.Reflection.PortableExecutable;
using System.Runtime.Intrinsics.Arm;

namespace quateVia
{
    public partial class frmquateVia : Form
    {
        #region systick processing

        private void tmrStatus_Tick(object sender, EventArgs e)
        {
            if (btnConnectRIS.Text != "Connect" & !Connected())
                ConnectToRIS(null, null);

            // Visibility follows showform on every tick, so a Show or Hide made elsewhere is
            // undone within about a second unless showform changes too.
            if (showform)
            {
                if (Visible == false)
                {
                    Show();
                }
            }
            else
            {
                if (Visible == true)
                {
                    this.Hide();
                }
            }
        

            labInputCount.Text = "Create:" + createcount.ToString() + ", Modified:" + modcount.ToString() + ", Delete:" + deletecount.ToString();
            if (ipRISBridge.Connections.Count > 0)
            {
                // The label is rebuilt from empty on each tick, with one line per connected
                // client; when no clients remain, the last text stays.
                labBridgeOutputStatus.Text = "";
                foreach (Connection connection in ipRISBridge.Connections.Values)
                {
                    if (connection.Connected)
                    {
                        // If reading a connection's properties throws, only that client's line is
                        // skipped.
                        try
                        {
                            labBridgeOutputStatus.Text = labBridgeOutputStatus.Text + "\r\nOut: " + connection.RemoteHost + " Accept: " + connection.AcceptData.ToString() + " BytesSent: " + connection.BytesSent.ToString();
                        }
                        catch { }
                    }
                }
            }
        }
        private void tmrHealth_Tick(object sender, EventArgs e)
        {
            if (TrackClientDataSet != null)
            {
                try
                {
                    var allSeries = TrackClientDataSet.All<Series>().ToArray();
                    if (allSeries != null && allSeries.Count() > 0)
                    {
                        foreach (var series in allSeries)
                        {
                            if (series.Item2.Active)
                            {
                                // The whole series array is sent once for each active series
                                // found, not just the active entry.
                                SendObjectToClients(allSeries, "*SERIES=", null);

                                if (ckAutoSelectSeries.Checked && series.Item2.Name != cmbDataSets.Text)
                                {
                                    cmbDataSets.Text = series.Item2.Name;
                                    // Setting Text in code does not raise
                                    // SelectionChangeCommitted, so the handler is called directly
                                    // to load the newly chosen series.
                                    cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                                }
                            }
                        }
                    }
                }
                catch { }
            }
            // With no timing dataset loaded yet, the first combo entry is committed as if the user
            // had picked it.
            if (TimingClientDataSet == null && cmbDataSets.Items.Count > 0)
            {
                cmbDataSets.Text = cmbDataSets.Items[0].ToString();
                cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
            }

            if (ipRISBridge.Listening) labBridgeServerStatus.Text = "daltetix RIS Bridge Listening (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ") " + ipRISBridge.Connections.Count.ToString() + " connections. ";
            else labBridgeServerStatus.Text = "daltetix RIS Bridge Closed (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ") " + ipRISBridge.Connections.Count.ToString() + " connections. ";

        }
        #endregion

        #region quateVia Socket Management
        private void ipRISBridge_SendLineCompleted(object sender, IpdaemonAsyncCompletedEventArgs e)
        {
            // Raised when the daemon finishes sending a queued line; it only sets the shared
            // SendDone flag.
            SendDone = true;
        }

        /// <summary>
        /// The designer wires btnConnectRIS.Click to ConnectToRIS, not to this handler.
        /// </summary>
        private void btnConnectRIS_Click(object sender, EventArgs e)
        {

        }

        #endregion

        #region Windows and Service Controller

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Sets the listener to accept on all interfaces at port 23230, in line mode with lines of
        /// up to 4096 characters, and starts both timers enabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmquateVia));
            this.ipRISBridge = new nsoftware.IPWorks.Ipdaemon();
            this.tmrStatus = new System.Windows.Forms.Timer(this.components);
            this.tmrHealth = new System.Windows.Forms.Timer(this.components);
            this.edtRISServer = new System.Windows.Forms.TextBox();
            this.labRISServer = new System.Windows.Forms.Label();
            this.labRISPort = new System.Windows.Forms.Label();
            this.edtRISPort = new System.Windows.Forms.TextBox();
            this.btnConnectRIS = new System.Windows.Forms.Button();
            this.edtUser = new System.Windows.Forms.TextBox();
            this.labUser = new System.Windows.Forms.Label();
            this.labPassword = new System.Windows.Forms.Label();
            this.edtPassword = new System.Windows.Forms.TextBox();
            this.lstDataSets = new System.Windows.Forms.ListBox();
            this.clbDataTypes = new System.Windows.Forms.CheckedListBox();
            this.tabView = new System.Windows.Forms.TabControl();
            this.tabSchema = new System.Windows.Forms.TabPage();
            this.lstData = new System.Windows.Forms.RichTextBox();
            this.tabTable = new System.Windows.Forms.TabPage();
            this.tabInfo = new System.Windows.Forms.TabPage();
            this.labBridgeOutputStatus = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labBridgeServerStatus = new System.Windows.Forms.Label();
            this.labConnectionStatus = new System.Windows.Forms.Label();
            this.cmbDataSets = new System.Windows.Forms.ComboBox();
            this.ckAutoSelectSeries = new System.Windows.Forms.CheckBox();
            this.ckAutoSubscribe = new System.Windows.Forms.CheckBox();
            this.btnSubscribe = new System.Windows.Forms.Button();
            this.labRunID = new System.Windows.Forms.Label();
            this.labSeries = new System.Windows.Forms.Label();
            this.labStartTime = new System.Windows.Forms.Label();
            this.labTimeToGo = new System.Windows.Forms.Label();
            this.labRunType = new System.Windows.Forms.Label();
            this.labTrackState = new System.Windows.Forms.Label();
            this.labFlag = new System.Windows.Forms.Label();
            this.labRunName = new System.Windows.Forms.Label();
            this.labRISevents = new System.Windows.Forms.Label();
            this.labInputCount = new System.Windows.Forms.Label();
            this.labElapsedTime = new System.Windows.Forms.Label();
            this.labTOD = new System.Windows.Forms.Label();
            this.tabView.SuspendLayout();
            this.tabSchema.SuspendLayout();
            this.tabInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // ipRISBridge
            // 
            this.ipRISBridge.About = "IPWorks 2020 [Build 8131]";
            this.ipRISBridge.ConnectionBacklog = 0;
            this.ipRISBridge.DefaultMaxLineLength = 4096;
            this.ipRISBridge.DefaultSingleLineMode = true;
            this.ipRISBridge.LocalHost = "0.0.0.0";
            this.ipRISBridge.LocalPort = 23230;
            this.ipRISBridge.RuntimeLicense = "YOUR_IPWORKS_RUNTIME_LICENSE";
            this.ipRISBridge.SyncRoot = ((object)(resources.GetObject("ipRISBridge.SyncRoot")));
            this.ipRISBridge.OnConnected += new nsoftware.IPWorks.Ipdaemon.OnConnectedHandler(this.ipRISBridge_OnConnected);
            this.ipRISBridge.OnDataIn += new nsoftware.IPWorks.Ipdaemon.OnDataInHandler(this.ipRISBridge_OnDataIn);
            this.ipRISBridge.SendLineCompleted += new nsoftware.IPWorks.Ipdaemon.OnSendLineCompletedHandler(this.ipRISBridge_SendLineCompleted);
            // 
            // tmrStatus
            // 
            this.tmrStatus.Enabled = true;
            this.tmrStatus.Interval = 1000;
            this.tmrStatus.Tick += new System.EventHandler(this.tmrStatus_Tick);
            // 
            // tmrHealth
            // 
            this.tmrHealth.Enabled = true;
            this.tmrHealth.Interval = 10000;
            this.tmrHealth.Tick += new System.EventHandler(this.tmrHealth_Tick);
            // 
            // edtRISServer
            // 
            this.edtRISServer.Location = new System.Drawing.Point(3, 26);
            this.edtRISServer.Name = "edtRISServer";
            this.edtRISServer.Size = new System.Drawing.Size(234, 23);
            this.edtRISServer.TabIndex = 0;
            this.edtRISServer.Text = "203.0.113.10";
            // 
            // labRISServer
            // 
            this.labRISServer.AutoSize = true;
            this.labRISServer.Location = new System.Drawing.Point(3, 8);
            this.labRISServer.Name = "labRISServer";
            this.labRISServer.Size = new System.Drawing.Size(58, 15);
            this.labRISServer.TabIndex = 1;
            this.labRISServer.Text = "RIS Server";
            // 
            // labRISPort
            // 
            this.labRISPort.AutoSize = true;
            this.labRISPort.Location = new System.Drawing.Point(243, 8);
            this.labRISPort.Name = "labRISPort";
            this.labRISPort.Size = new System.Drawing.Size(29, 15);
            this.labRISPort.TabIndex = 3;
            this.labRISPort.Text = "Port";
            // 
            // edtRISPort
            // 
            this.edtRISPort.Location = new System.Drawing.Point(243, 26);
            this.edtRISPort.Name = "edtRISPort";
            this.edtRISPort.Size = new System.Drawing.Size(48, 23);
            this.edtRISPort.TabIndex = 2;
            this.edtRISPort.Text = "23232";
            // 
            // btnConnectRIS
            // 
            this.btnConnectRIS.Location = new System.Drawing.Point(297, 26);
            this.btnConnectRIS.Name = "btnConnectRIS";
            this.btnConnectRIS.Size = new System.Drawing.Size(87, 23);
            this.btnConnectRIS.TabIndex = 4;
            this.btnConnectRIS.Text = "CONNECT";
            this.btnConnectRIS.UseVisualStyleBackColor = true;
            this.btnConnectRIS.Click += new System.EventHandler(this.ConnectToRIS);
            // 
            // edtUser
            // 
            this.edtUser.Location = new System.Drawing.Point(105, 55);
            this.edtUser.Name = "edtUser";
            this.edtUser.Size = new System.Drawing.Size(186, 23);
            this.edtUser.TabIndex = 5;
            this.edtUser.Text = "admin";
            // 
            // labUser
            // 
            this.labUser.AutoSize = true;
            this.labUser.Location = new System.Drawing.Point(3, 58);
            this.labUser.Name = "labUser";
            this.labUser.Size = new System.Drawing.Size(30, 15);
            this.labUser.TabIndex = 6;
            this.labUser.Text = "User";
            // 
            // labPassword
            // 
            this.labPassword.AutoSize = true;
            this.labPassword.Location = new System.Drawing.Point(3, 87);
            this.labPassword.Name = "labPassword";
            this.labPassword.Size = new System.Drawing.Size(57, 15);
            this.labPassword.TabIndex = 8;
            this.labPassword.Text = "Password";
            // 
            // edtPassword
            // 
            this.edtPassword.Location = new System.Drawing.Point(105, 84);
            this.edtPassword.Name = "edtPassword";
            this.edtPassword.PasswordChar = '*';
            this.edtPassword.Size = new System.Drawing.Size(186, 23);
            this.edtPassword.TabIndex = 7;
            this.edtPassword.Text = "password";
            // 
            // lstDataSets
            // 
            this.lstDataSets.FormattingEnabled = true;
            this.lstDataSets.ItemHeight = 15;
            this.lstDataSets.Location = new System.Drawing.Point(7, 141);
            this.lstDataSets.Name = "lstDataSets";
            this.lstDataSets.Size = new System.Drawing.Size(120, 304);
            this.lstDataSets.TabIndex = 10;
            this.lstDataSets.SelectedIndexChanged += new System.EventHandler(this.SelectDataSet);
            // 
            // clbDataTypes
            // 
            this.clbDataTypes.FormattingEnabled = true;
            this.clbDataTypes.Location = new System.Drawing.Point(133, 141);
            this.clbDataTypes.Name = "clbDataTypes";
            this.clbDataTypes.Size = new System.Drawing.Size(120, 274);
            this.clbDataTypes.TabIndex = 11;
            this.clbDataTypes.SelectedIndexChanged += new System.EventHandler(this.SelectCollection);
            // 
            // tabView
            // 
            this.tabView.Controls.Add(this.tabSchema);
            this.tabView.Controls.Add(this.tabTable);
            this.tabView.Controls.Add(this.tabInfo);
            this.tabView.Location = new System.Drawing.Point(269, 114);
            this.tabView.Name = "tabView";
            this.tabView.SelectedIndex = 0;
            this.tabView.Size = new System.Drawing.Size(531, 323);
            this.tabView.TabIndex = 12;
            // 
            // tabSchema
            // 
            this.tabSchema.Controls.Add(this.lstData);
            this.tabSchema.Location = new System.Drawing.Point(4, 24);
            this.tabSchema.Name = "tabSchema";
            this.tabSchema.Padding = new System.Windows.Forms.Padding(3);
            this.tabSchema.Size = new System.Drawing.Size(523, 295);
            this.tabSchema.TabIndex = 0;
            this.tabSchema.Text = "Schema";
            this.tabSchema.UseVisualStyleBackColor = true;
            // 
            // lstData
            // 
            this.lstData.Location = new System.Drawing.Point(1, 0);
            this.lstData.Name = "lstData";
            this.lstData.Size = new System.Drawing.Size(518, 295);
            this.lstData.TabIndex = 19;
            this.lstData.Text = "";
            // 
            // tabTable
            // 
            this.tabTable.Location = new System.Drawing.Point(4, 24);
            this.tabTable.Name = "tabTable";
            this.tabTable.Padding = new System.Windows.Forms.Padding(3);
            this.tabTable.Size = new System.Drawing.Size(523, 295);
            this.tabTable.TabIndex = 1;
            this.tabTable.Text = "Table";
            this.tabTable.UseVisualStyleBackColor = true;
            // 
            // tabInfo
            // 
            this.tabInfo.Controls.Add(this.labBridgeOutputStatus);
            this.tabInfo.Controls.Add(this.label2);
            this.tabInfo.Controls.Add(this.labBridgeServerStatus);
            this.tabInfo.Controls.Add(this.labConnectionStatus);
            this.tabInfo.Location = new System.Drawing.Point(4, 24);
            this.tabInfo.Name = "tabInfo";
            this.tabInfo.Padding = new System.Windows.Forms.Padding(3);
            this.tabInfo.Size = new System.Drawing.Size(523, 295);
            this.tabInfo.TabIndex = 2;
            this.tabInfo.Text = "Info";
            this.tabInfo.UseVisualStyleBackColor = true;
            // 
            // labBridgeOutputStatus
            // 
            this.labBridgeOutputStatus.AutoSize = true;
            this.labBridgeOutputStatus.Location = new System.Drawing.Point(6, 18);
            this.labBridgeOutputStatus.Name = "labBridgeOutputStatus";
            this.labBridgeOutputStatus.Size = new System.Drawing.Size(27, 15);
            this.labBridgeOutputStatus.TabIndex = 13;
            this.labBridgeOutputStatus.Text = "Out";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(221, 140);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(79, 15);
            this.label2.TabIndex = 12;
            this.label2.Text = "daltetix RIS Bridge";
            // 
            // labBridgeServerStatus
            // 
            this.labBridgeServerStatus.AutoSize = true;
            this.labBridgeServerStatus.Location = new System.Drawing.Point(6, 3);
            this.labBridgeServerStatus.Name = "labBridgeServerStatus";
            this.labBridgeServerStatus.Size = new System.Drawing.Size(79, 15);
            this.labBridgeServerStatus.TabIndex = 11;
            this.labBridgeServerStatus.Text = "daltetix RIS Bridge";
            // 
            // labConnectionStatus
            // 
            this.labConnectionStatus.AutoSize = true;
            this.labConnectionStatus.Location = new System.Drawing.Point(208, 140);
            this.labConnectionStatus.Name = "labConnectionStatus";
            this.labConnectionStatus.Size = new System.Drawing.Size(104, 15);
            this.labConnectionStatus.TabIndex = 10;
            this.labConnectionStatus.Text = "Connection Status";
            // 
            // cmbDataSets
            // 
            this.cmbDataSets.FormattingEnabled = true;
            this.cmbDataSets.Location = new System.Drawing.Point(388, 26);
            this.cmbDataSets.Name = "cmbDataSets";
            this.cmbDataSets.Size = new System.Drawing.Size(123, 23);
            this.cmbDataSets.TabIndex = 13;
            this.cmbDataSets.SelectionChangeCommitted += new System.EventHandler(this.cmbDataSets_SelectionChangeCommitted);
            // 
            // ckAutoSelectSeries
            // 
            this.ckAutoSelectSeries.AutoSize = true;
            this.ckAutoSelectSeries.Location = new System.Drawing.Point(388, 58);
            this.ckAutoSelectSeries.Name = "ckAutoSelectSeries";
            this.ckAutoSelectSeries.Size = new System.Drawing.Size(86, 19);
            this.ckAutoSelectSeries.TabIndex = 14;
            this.ckAutoSelectSeries.Text = "Auto Select";
            this.ckAutoSelectSeries.UseVisualStyleBackColor = true;
            // 
            // ckAutoSubscribe
            // 
            this.ckAutoSubscribe.AutoSize = true;
            this.ckAutoSubscribe.Location = new System.Drawing.Point(388, 82);
            this.ckAutoSubscribe.Name = "ckAutoSubscribe";
            this.ckAutoSubscribe.Size = new System.Drawing.Size(106, 19);
            this.ckAutoSubscribe.TabIndex = 15;
            this.ckAutoSubscribe.Text = "Auto Subscribe";
            this.ckAutoSubscribe.UseVisualStyleBackColor = true;
            // 
            // btnSubscribe
            // 
            this.btnSubscribe.Location = new System.Drawing.Point(298, 56);
            this.btnSubscribe.Name = "btnSubscribe";
            this.btnSubscribe.Size = new System.Drawing.Size(75, 23);
            this.btnSubscribe.TabIndex = 16;
            this.btnSubscribe.Text = "N/A";
            this.btnSubscribe.UseVisualStyleBackColor = true;
            // 
            // labRunID
            // 
            this.labRunID.AutoSize = true;
            this.labRunID.Location = new System.Drawing.Point(516, 12);
            this.labRunID.Name = "labRunID";
            this.labRunID.Size = new System.Drawing.Size(39, 15);
            this.labRunID.TabIndex = 17;
            this.labRunID.Text = "RunID";
            // 
            // labSeries
            // 
            this.labSeries.AutoSize = true;
            this.labSeries.Location = new System.Drawing.Point(610, 13);
            this.labSeries.Name = "labSeries";
            this.labSeries.Size = new System.Drawing.Size(37, 15);
            this.labSeries.TabIndex = 19;
            this.labSeries.Text = "Series";
            // 
            // labStartTime
            // 
            this.labStartTime.AutoSize = true;
            this.labStartTime.Location = new System.Drawing.Point(610, 42);
            this.labStartTime.Name = "labStartTime";
            this.labStartTime.Size = new System.Drawing.Size(60, 15);
            this.labStartTime.TabIndex = 20;
            this.labStartTime.Text = "Start Time";
            // 
            // labTimeToGo
            // 
            this.labTimeToGo.AutoSize = true;
            this.labTimeToGo.Location = new System.Drawing.Point(610, 72);
            this.labTimeToGo.Name = "labTimeToGo";
            this.labTimeToGo.Size = new System.Drawing.Size(60, 15);
            this.labTimeToGo.TabIndex = 21;
            this.labTimeToGo.Text = "TimeToGo";
            // 
            // labRunType
            // 
            this.labRunType.AutoSize = true;
            this.labRunType.Location = new System.Drawing.Point(515, 26);
            this.labRunType.Name = "labRunType";
            this.labRunType.Size = new System.Drawing.Size(52, 15);
            this.labRunType.TabIndex = 22;
            this.labRunType.Text = "RunType";
            // 
            // labTrackState
            // 
            this.labTrackState.AutoSize = true;
            this.labTrackState.Location = new System.Drawing.Point(516, 72);
            this.labTrackState.Name = "labTrackState";
            this.labTrackState.Size = new System.Drawing.Size(63, 15);
            this.labTrackState.TabIndex = 23;
            this.labTrackState.Text = "Track State";

            // 
            // labFlag
            // 
            this.labFlag.AutoSize = true;
            this.labFlag.Location = new System.Drawing.Point(516, 57);
            this.labFlag.Name = "labFlag";
            this.labFlag.Size = new System.Drawing.Size(29, 15);
            this.labFlag.TabIndex = 24;
            this.labFlag.Text = "Flag";
            // 
            // labRunName
            // 
            this.labRunName.AutoSize = true;
            this.labRunName.Location = new System.Drawing.Point(517, 42);
            this.labRunName.Name = "labRunName";
            this.labRunName.Size = new System.Drawing.Size(63, 15);
            this.labRunName.TabIndex = 25;
            this.labRunName.Text = "Run Name";

            // 
            // labRISevents
            // 
            this.labRISevents.AutoSize = true;
            this.labRISevents.Location = new System.Drawing.Point(516, 96);
            this.labRISevents.Name = "labRISevents";
            this.labRISevents.Size = new System.Drawing.Size(41, 15);
            this.labRISevents.TabIndex = 26;
            this.labRISevents.Text = "Events";
            // 
            // labInputCount
            // 
            this.labInputCount.AutoSize = true;
            this.labInputCount.Location = new System.Drawing.Point(7, 115);
            this.labInputCount.Name = "labInputCount";
            this.labInputCount.Size = new System.Drawing.Size(40, 15);
            this.labInputCount.TabIndex = 27;
            this.labInputCount.Text = "Count";
            // 
            // labElapsedTime
            // 
            this.labElapsedTime.AutoSize = true;
            this.labElapsedTime.Location = new System.Drawing.Point(610, 55);
            this.labElapsedTime.Name = "labElapsedTime";
            this.labElapsedTime.Size = new System.Drawing.Size(50, 15);
            this.labElapsedTime.TabIndex = 28;
            this.labElapsedTime.Text = "Elapsed:";
            // 
            // labTOD
            // 
            this.labTOD.AutoSize = true;
            this.labTOD.Location = new System.Drawing.Point(610, 26);
            this.labTOD.Name = "labTOD";
            this.labTOD.Size = new System.Drawing.Size(29, 15);
            this.labTOD.TabIndex = 29;
            this.labTOD.Text = "TOD";
            // 
            // frmquateVia
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(802, 450);
            this.Controls.Add(this.labTOD);
            this.Controls.Add(this.labElapsedTime);
            this.Controls.Add(this.labInputCount);
            this.Controls.Add(this.labRISevents);
            this.Controls.Add(this.labRunName);
            this.Controls.Add(this.labFlag);
            this.Controls.Add(this.labTrackState);
            this.Controls.Add(this.labRunType);
            this.Controls.Add(this.labTimeToGo);
            this.Controls.Add(this.labStartTime);
            this.Controls.Add(this.labSeries);
            this.Controls.Add(this.labRunID);
            this.Controls.Add(this.btnSubscribe);
            this.Controls.Add(this.ckAutoSubscribe);
            this.Controls.Add(this.ckAutoSelectSeries);
            this.Controls.Add(this.cmbDataSets);
            this.Controls.Add(this.tabView);
            this.Controls.Add(this.clbDataTypes);
            this.Controls.Add(this.lstDataSets);
            this.Controls.Add(this.labPassword);
            this.Controls.Add(this.edtPassword);
            this.Controls.Add(this.labUser);
            this.Controls.Add(this.edtUser);
            this.Controls.Add(this.btnConnectRIS);
            this.Controls.Add(this.labRISPort);
            this.Controls.Add(this.edtRISPort);
            this.Controls.Add(this.labRISServer);
            this.Controls.Add(this.edtRISServer);
            this.Name = "frmquateVia";
            this.Text = "daltetix RIS Bridge";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmquateVia_FormClosing);
            this.Load += new System.EventHandler(this.frmquateVia_Load);
            this.ResizeEnd += new System.EventHandler(this.frmquateVia_ResizeEnd);
            this.tabView.ResumeLayout(false);
            this.tabSchema.ResumeLayout(false);
            this.tabInfo.ResumeLayout(false);
            this.tabInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Delegates

        private delegate void HandleCreatedRunEventDelegate(Run customObject);
        private delegate void HandleDeleteResultsEventDelegate(Results customObject);
        private delegate void HandleDeleteRunEventDelegate(Run customObject);

        #endregion
    }

}
