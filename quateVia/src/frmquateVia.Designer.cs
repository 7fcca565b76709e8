namespace quateVia
{
    public partial class frmquateVia : System.Windows.Forms.Form
    {
        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(quateVia.frmquateVia));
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
            this.labConn2Header = new System.Windows.Forms.Label();
            this.edtRISServer2 = new System.Windows.Forms.TextBox();
            this.labRISServer2 = new System.Windows.Forms.Label();
            this.labRISPort2 = new System.Windows.Forms.Label();
            this.edtRISPort2 = new System.Windows.Forms.TextBox();
            this.btnConnectRIS2 = new System.Windows.Forms.Button();
            this.labConnectionStatus2 = new System.Windows.Forms.Label();
            this.tabDataSetsView = new System.Windows.Forms.TabControl();
            this.tabDataSetsTS = new System.Windows.Forms.TabPage();
            this.lstDataSets = new System.Windows.Forms.ListBox();
            this.tabDataSetsTelemetry = new System.Windows.Forms.TabPage();
            this.lstDataSets2 = new System.Windows.Forms.ListBox();
            this.clbDataTypes = new System.Windows.Forms.CheckedListBox();
            this.tabView = new System.Windows.Forms.TabControl();
            this.tabSchema = new System.Windows.Forms.TabPage();
            this.lstData = new System.Windows.Forms.RichTextBox();
            this.tabTable = new System.Windows.Forms.TabPage();
            this.dgvTable = new System.Windows.Forms.DataGridView();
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
            this.tabDataSetsView.SuspendLayout();
            this.tabDataSetsTS.SuspendLayout();
            this.tabDataSetsTelemetry.SuspendLayout();
            this.tabView.SuspendLayout();
            this.tabSchema.SuspendLayout();
            this.tabTable.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTable)).BeginInit();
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
            this.ipRISBridge.SyncRoot = ((System.ComponentModel.ISynchronizeInvoke)(resources.GetObject("ipRISBridge.SyncRoot")));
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
            this.edtRISServer.Location = new System.Drawing.Point(275, 29);
            this.edtRISServer.Name = "edtRISServer";
            this.edtRISServer.Size = new System.Drawing.Size(189, 23);
            this.edtRISServer.TabIndex = 0;
            this.edtRISServer.Text = "203.0.113.67";
            // 
            // labRISServer
            // 
            this.labRISServer.AutoSize = true;
            this.labRISServer.Location = new System.Drawing.Point(275, 11);
            this.labRISServer.Name = "labRISServer";
            this.labRISServer.Size = new System.Drawing.Size(58, 15);
            this.labRISServer.TabIndex = 1;
            this.labRISServer.Text = "RIS Server";
            // 
            // labRISPort
            // 
            this.labRISPort.AutoSize = true;
            this.labRISPort.Location = new System.Drawing.Point(514, 11);
            this.labRISPort.Name = "labRISPort";
            this.labRISPort.Size = new System.Drawing.Size(29, 15);
            this.labRISPort.TabIndex = 3;
            this.labRISPort.Text = "Port";
            // 
            // edtRISPort
            // 
            this.edtRISPort.Location = new System.Drawing.Point(475, 29);
            this.edtRISPort.Name = "edtRISPort";
            this.edtRISPort.Size = new System.Drawing.Size(69, 23);
            this.edtRISPort.TabIndex = 2;
            this.edtRISPort.Text = "23232";
            // 
            // btnConnectRIS
            // 
            this.btnConnectRIS.Location = new System.Drawing.Point(557, 27);
            this.btnConnectRIS.Name = "btnConnectRIS";
            this.btnConnectRIS.Size = new System.Drawing.Size(121, 23);
            this.btnConnectRIS.TabIndex = 4;
            this.btnConnectRIS.Text = "Connect";
            this.btnConnectRIS.UseVisualStyleBackColor = true;
            this.btnConnectRIS.Click += new System.EventHandler(this.ConnectToRIS);
            // 
            // edtUser
            // 
            this.edtUser.Location = new System.Drawing.Point(376, 110);
            this.edtUser.Name = "edtUser";
            this.edtUser.Size = new System.Drawing.Size(168, 23);
            this.edtUser.TabIndex = 5;
            this.edtUser.Text = "admin";
            // 
            // labUser
            // 
            this.labUser.AutoSize = true;
            this.labUser.Location = new System.Drawing.Point(275, 113);
            this.labUser.Name = "labUser";
            this.labUser.Size = new System.Drawing.Size(30, 15);
            this.labUser.TabIndex = 6;
            this.labUser.Text = "User";
            // 
            // labPassword
            // 
            this.labPassword.AutoSize = true;
            this.labPassword.Location = new System.Drawing.Point(275, 142);
            this.labPassword.Name = "labPassword";
            this.labPassword.Size = new System.Drawing.Size(57, 15);
            this.labPassword.TabIndex = 8;
            this.labPassword.Text = "Password";
            // 
            // edtPassword
            // 
            this.edtPassword.Location = new System.Drawing.Point(376, 139);
            this.edtPassword.Name = "edtPassword";
            this.edtPassword.PasswordChar = '*';
            this.edtPassword.Size = new System.Drawing.Size(168, 23);
            this.edtPassword.TabIndex = 7;
            this.edtPassword.Text = "password";
            // 
            // labConn2Header
            // 
            this.labConn2Header.AutoSize = true;
            this.labConn2Header.Location = new System.Drawing.Point(275, 55);
            this.labConn2Header.Name = "labConn2Header";
            this.labConn2Header.Size = new System.Drawing.Size(113, 15);
            this.labConn2Header.TabIndex = 30;
            this.labConn2Header.Text = "Telemetry RIS Server";
            // 
            // edtRISServer2
            // 
            this.edtRISServer2.Location = new System.Drawing.Point(275, 70);
            this.edtRISServer2.Name = "edtRISServer2";
            this.edtRISServer2.Size = new System.Drawing.Size(189, 23);
            this.edtRISServer2.TabIndex = 31;
            // 
            // labRISServer2
            // 
            this.labRISServer2.AutoSize = true;
            this.labRISServer2.Location = new System.Drawing.Point(275, 96);
            this.labRISServer2.Name = "labRISServer2";
            this.labRISServer2.Size = new System.Drawing.Size(58, 15);
            this.labRISServer2.TabIndex = 32;
            this.labRISServer2.Text = "RIS Server";
            // 
            // labRISPort2
            // 
            this.labRISPort2.AutoSize = true;
            this.labRISPort2.Location = new System.Drawing.Point(515, 55);
            this.labRISPort2.Name = "labRISPort2";
            this.labRISPort2.Size = new System.Drawing.Size(29, 15);
            this.labRISPort2.TabIndex = 33;
            this.labRISPort2.Text = "Port";
            // 
            // edtRISPort2
            // 
            this.edtRISPort2.Location = new System.Drawing.Point(475, 68);
            this.edtRISPort2.Name = "edtRISPort2";
            this.edtRISPort2.Size = new System.Drawing.Size(68, 23);
            this.edtRISPort2.TabIndex = 34;
            // 
            // btnConnectRIS2
            // 
            this.btnConnectRIS2.Location = new System.Drawing.Point(557, 64);
            this.btnConnectRIS2.Name = "btnConnectRIS2";
            this.btnConnectRIS2.Size = new System.Drawing.Size(121, 23);
            this.btnConnectRIS2.TabIndex = 35;
            this.btnConnectRIS2.Text = "Connect";
            this.btnConnectRIS2.UseVisualStyleBackColor = true;
            this.btnConnectRIS2.Click += new System.EventHandler(this.ConnectToRIS2);
            // 
            // labConnectionStatus2
            // 
            this.labConnectionStatus2.AutoSize = true;
            this.labConnectionStatus2.Location = new System.Drawing.Point(7, 66);
            this.labConnectionStatus2.Name = "labConnectionStatus2";
            this.labConnectionStatus2.Size = new System.Drawing.Size(104, 15);
            this.labConnectionStatus2.TabIndex = 40;
            this.labConnectionStatus2.Text = "Connection Status";
            // 
            // tabDataSetsView
            // 
            this.tabDataSetsView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.tabDataSetsView.Controls.Add(this.tabDataSetsTS);
            this.tabDataSetsView.Controls.Add(this.tabDataSetsTelemetry);
            this.tabDataSetsView.Location = new System.Drawing.Point(7, 141);
            this.tabDataSetsView.Name = "tabDataSetsView";
            this.tabDataSetsView.SelectedIndex = 0;
            this.tabDataSetsView.Size = new System.Drawing.Size(120, 238);
            this.tabDataSetsView.TabIndex = 10;
            // 
            // tabDataSetsTS
            // 
            this.tabDataSetsTS.Controls.Add(this.lstDataSets);
            this.tabDataSetsTS.Location = new System.Drawing.Point(4, 24);
            this.tabDataSetsTS.Name = "tabDataSetsTS";
            this.tabDataSetsTS.Padding = new System.Windows.Forms.Padding(3);
            this.tabDataSetsTS.Size = new System.Drawing.Size(112, 210);
            this.tabDataSetsTS.TabIndex = 0;
            this.tabDataSetsTS.Text = "T&&S";
            this.tabDataSetsTS.UseVisualStyleBackColor = true;
            // 
            // lstDataSets
            // 
            this.lstDataSets.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstDataSets.FormattingEnabled = true;
            this.lstDataSets.ItemHeight = 15;
            this.lstDataSets.Location = new System.Drawing.Point(3, 3);
            this.lstDataSets.Name = "lstDataSets";
            this.lstDataSets.Size = new System.Drawing.Size(106, 199);
            this.lstDataSets.TabIndex = 0;
            this.lstDataSets.SelectedIndexChanged += new System.EventHandler(this.SelectDataSet);
            // 
            // tabDataSetsTelemetry
            // 
            this.tabDataSetsTelemetry.Controls.Add(this.lstDataSets2);
            this.tabDataSetsTelemetry.Location = new System.Drawing.Point(4, 24);
            this.tabDataSetsTelemetry.Name = "tabDataSetsTelemetry";
            this.tabDataSetsTelemetry.Padding = new System.Windows.Forms.Padding(3);
            this.tabDataSetsTelemetry.Size = new System.Drawing.Size(112, 210);
            this.tabDataSetsTelemetry.TabIndex = 1;
            this.tabDataSetsTelemetry.Text = "Telemetry";
            this.tabDataSetsTelemetry.UseVisualStyleBackColor = true;
            // 
            // lstDataSets2
            // 
            this.lstDataSets2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstDataSets2.FormattingEnabled = true;
            this.lstDataSets2.ItemHeight = 15;
            this.lstDataSets2.Location = new System.Drawing.Point(3, 3);
            this.lstDataSets2.Name = "lstDataSets2";
            this.lstDataSets2.Size = new System.Drawing.Size(106, 199);
            this.lstDataSets2.TabIndex = 0;
            this.lstDataSets2.SelectedIndexChanged += new System.EventHandler(this.SelectDataSet2);
            // 
            // clbDataTypes
            // 
            this.clbDataTypes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.clbDataTypes.FormattingEnabled = true;
            this.clbDataTypes.Location = new System.Drawing.Point(133, 141);
            this.clbDataTypes.Name = "clbDataTypes";
            this.clbDataTypes.Size = new System.Drawing.Size(120, 238);
            this.clbDataTypes.TabIndex = 11;
            this.clbDataTypes.SelectedIndexChanged += new System.EventHandler(this.SelectCollection);
            // 
            // tabView
            // 
            this.tabView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabView.Controls.Add(this.tabSchema);
            this.tabView.Controls.Add(this.tabTable);
            this.tabView.Controls.Add(this.tabInfo);
            this.tabView.Location = new System.Drawing.Point(259, 165);
            this.tabView.Name = "tabView";
            this.tabView.SelectedIndex = 0;
            this.tabView.Size = new System.Drawing.Size(534, 214);
            this.tabView.TabIndex = 12;
            // 
            // tabSchema
            // 
            this.tabSchema.Controls.Add(this.lstData);
            this.tabSchema.Location = new System.Drawing.Point(4, 24);
            this.tabSchema.Name = "tabSchema";
            this.tabSchema.Padding = new System.Windows.Forms.Padding(3);
            this.tabSchema.Size = new System.Drawing.Size(526, 186);
            this.tabSchema.TabIndex = 0;
            this.tabSchema.Text = "Schema";
            this.tabSchema.UseVisualStyleBackColor = true;
            // 
            // lstData
            // 
            this.lstData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstData.Location = new System.Drawing.Point(6, 0);
            this.lstData.Name = "lstData";
            this.lstData.Size = new System.Drawing.Size(518, 183);
            this.lstData.TabIndex = 19;
            this.lstData.Text = "";
            this.lstData.TextChanged += new System.EventHandler(this.lstData_TextChanged);
            // 
            // tabTable
            // 
            this.tabTable.Controls.Add(this.dgvTable);
            this.tabTable.Location = new System.Drawing.Point(4, 24);
            this.tabTable.Name = "tabTable";
            this.tabTable.Padding = new System.Windows.Forms.Padding(3);
            this.tabTable.Size = new System.Drawing.Size(526, 237);
            this.tabTable.TabIndex = 1;
            this.tabTable.Text = "Table";
            this.tabTable.UseVisualStyleBackColor = true;
            // 
            // dgvTable
            // 
            this.dgvTable.AllowUserToAddRows = false;
            this.dgvTable.AllowUserToDeleteRows = false;
            this.dgvTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvTable.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.dgvTable.Location = new System.Drawing.Point(1, 0);
            this.dgvTable.Name = "dgvTable";
            this.dgvTable.ReadOnly = true;
            this.dgvTable.RowHeadersWidth = 51;
            this.dgvTable.Size = new System.Drawing.Size(509, 376);
            this.dgvTable.TabIndex = 20;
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
            this.tabInfo.Size = new System.Drawing.Size(526, 237);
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
            this.label2.Size = new System.Drawing.Size(78, 15);
            this.label2.TabIndex = 12;
            this.label2.Text = "daltetix RIS Bridge";
            // 
            // labBridgeServerStatus
            // 
            this.labBridgeServerStatus.AutoSize = true;
            this.labBridgeServerStatus.Location = new System.Drawing.Point(6, 3);
            this.labBridgeServerStatus.Name = "labBridgeServerStatus";
            this.labBridgeServerStatus.Size = new System.Drawing.Size(78, 15);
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
            this.cmbDataSets.Location = new System.Drawing.Point(557, 136);
            this.cmbDataSets.Name = "cmbDataSets";
            this.cmbDataSets.Size = new System.Drawing.Size(236, 23);
            this.cmbDataSets.TabIndex = 13;
            this.cmbDataSets.SelectionChangeCommitted += new System.EventHandler(this.cmbDataSets_SelectionChangeCommitted);
            // 
            // ckAutoSelectSeries
            // 
            this.ckAutoSelectSeries.AutoSize = true;
            this.ckAutoSelectSeries.Location = new System.Drawing.Point(10, 17);
            this.ckAutoSelectSeries.Name = "ckAutoSelectSeries";
            this.ckAutoSelectSeries.Size = new System.Drawing.Size(86, 19);
            this.ckAutoSelectSeries.TabIndex = 14;
            this.ckAutoSelectSeries.Text = "Auto Select";
            this.ckAutoSelectSeries.UseVisualStyleBackColor = true;
            // 
            // ckAutoSubscribe
            // 
            this.ckAutoSubscribe.AutoSize = true;
            this.ckAutoSubscribe.Location = new System.Drawing.Point(680, 112);
            this.ckAutoSubscribe.Name = "ckAutoSubscribe";
            this.ckAutoSubscribe.Size = new System.Drawing.Size(106, 19);
            this.ckAutoSubscribe.TabIndex = 15;
            this.ckAutoSubscribe.Text = "Auto Subscribe";
            this.ckAutoSubscribe.UseVisualStyleBackColor = true;
            // 
            // btnSubscribe
            // 
            this.btnSubscribe.Location = new System.Drawing.Point(557, 108);
            this.btnSubscribe.Name = "btnSubscribe";
            this.btnSubscribe.Size = new System.Drawing.Size(121, 23);
            this.btnSubscribe.TabIndex = 16;
            this.btnSubscribe.Text = "N/A";
            this.btnSubscribe.UseVisualStyleBackColor = true;
            // 
            // labRunID
            // 
            this.labRunID.AutoSize = true;
            this.labRunID.Location = new System.Drawing.Point(106, 38);
            this.labRunID.Name = "labRunID";
            this.labRunID.Size = new System.Drawing.Size(39, 15);
            this.labRunID.TabIndex = 17;
            this.labRunID.Text = "RunID";
            // 
            // labSeries
            // 
            this.labSeries.AutoSize = true;
            this.labSeries.Location = new System.Drawing.Point(7, 38);
            this.labSeries.Name = "labSeries";
            this.labSeries.Size = new System.Drawing.Size(37, 15);
            this.labSeries.TabIndex = 19;
            this.labSeries.Text = "Series";
            // 
            // labStartTime
            // 
            this.labStartTime.AutoSize = true;
            this.labStartTime.Location = new System.Drawing.Point(103, -1);
            this.labStartTime.Name = "labStartTime";
            this.labStartTime.Size = new System.Drawing.Size(61, 15);
            this.labStartTime.TabIndex = 20;
            this.labStartTime.Text = "Start Time";
            // 
            // labTimeToGo
            // 
            this.labTimeToGo.AutoSize = true;
            this.labTimeToGo.Location = new System.Drawing.Point(106, 85);
            this.labTimeToGo.Name = "labTimeToGo";
            this.labTimeToGo.Size = new System.Drawing.Size(62, 15);
            this.labTimeToGo.TabIndex = 21;
            this.labTimeToGo.Text = "TimeToGo";
            // 
            // labRunType
            // 
            this.labRunType.AutoSize = true;
            this.labRunType.Location = new System.Drawing.Point(7, 52);
            this.labRunType.Name = "labRunType";
            this.labRunType.Size = new System.Drawing.Size(53, 15);
            this.labRunType.TabIndex = 22;
            this.labRunType.Text = "RunType";
            // 
            // labTrackState
            // 
            this.labTrackState.AutoSize = true;
            this.labTrackState.Location = new System.Drawing.Point(7, 85);
            this.labTrackState.Name = "labTrackState";
            this.labTrackState.Size = new System.Drawing.Size(64, 15);
            this.labTrackState.TabIndex = 23;
            this.labTrackState.Text = "Track State";
            // 
            // labFlag
            // 
            this.labFlag.AutoSize = true;
            this.labFlag.Location = new System.Drawing.Point(7, 68);
            this.labFlag.Name = "labFlag";
            this.labFlag.Size = new System.Drawing.Size(29, 15);
            this.labFlag.TabIndex = 24;
            this.labFlag.Text = "Flag";
            // 
            // labRunName
            // 
            this.labRunName.AutoSize = true;
            this.labRunName.Location = new System.Drawing.Point(7, -1);
            this.labRunName.Name = "labRunName";
            this.labRunName.Size = new System.Drawing.Size(63, 15);
            this.labRunName.TabIndex = 25;
            this.labRunName.Text = "Run Name";
            // 
            // labRISevents
            // 
            this.labRISevents.AutoSize = true;
            this.labRISevents.Location = new System.Drawing.Point(7, 102);
            this.labRISevents.Name = "labRISevents";
            this.labRISevents.Size = new System.Drawing.Size(41, 15);
            this.labRISevents.TabIndex = 26;
            this.labRISevents.Text = "Events";
            // 
            // labInputCount
            // 
            this.labInputCount.AutoSize = true;
            this.labInputCount.Location = new System.Drawing.Point(7, 117);
            this.labInputCount.Name = "labInputCount";
            this.labInputCount.Size = new System.Drawing.Size(40, 15);
            this.labInputCount.TabIndex = 27;
            this.labInputCount.Text = "Count";
            // 
            // labElapsedTime
            // 
            this.labElapsedTime.AutoSize = true;
            this.labElapsedTime.Location = new System.Drawing.Point(106, 68);
            this.labElapsedTime.Name = "labElapsedTime";
            this.labElapsedTime.Size = new System.Drawing.Size(50, 15);
            this.labElapsedTime.TabIndex = 28;
            this.labElapsedTime.Text = "Elapsed:";
            // 
            // labTOD
            // 
            this.labTOD.AutoSize = true;
            this.labTOD.Location = new System.Drawing.Point(106, 52);
            this.labTOD.Name = "labTOD";
            this.labTOD.Size = new System.Drawing.Size(30, 15);
            this.labTOD.TabIndex = 29;
            this.labTOD.Text = "TOD";
            // 
            // frmquateVia
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(798, 375);
            this.Controls.Add(this.labConnectionStatus2);
            this.Controls.Add(this.btnConnectRIS2);
            this.Controls.Add(this.edtRISPort2);
            this.Controls.Add(this.labRISPort2);
            this.Controls.Add(this.labRISServer2);
            this.Controls.Add(this.edtRISServer2);
            this.Controls.Add(this.labConn2Header);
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
            this.Controls.Add(this.tabDataSetsView);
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
            this.tabDataSetsView.ResumeLayout(false);
            this.tabDataSetsTS.ResumeLayout(false);
            this.tabDataSetsTelemetry.ResumeLayout(false);
            this.tabView.ResumeLayout(false);
            this.tabSchema.ResumeLayout(false);
            this.tabTable.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvTable)).EndInit();
            this.tabInfo.ResumeLayout(false);
            this.tabInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
