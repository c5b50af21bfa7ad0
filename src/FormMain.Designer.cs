namespace SageTray
{
    partial class FormMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.refreshStatusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configureSageTrayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.launchSageTvToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.launchSageServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.launchSageWebToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.homeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scheduleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.favoritesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.guideToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.conflictsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForUpdateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeSageTrayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timerStatus = new System.Windows.Forms.Timer(this.components);
            this.timerHover = new System.Windows.Forms.Timer(this.components);
            this.timerEmail = new System.Windows.Forms.Timer(this.components);
            this.timerConflict = new System.Windows.Forms.Timer(this.components);
            this.timerMouseClick = new System.Windows.Forms.Timer(this.components);
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPreferences = new System.Windows.Forms.TabPage();
            this.tabPluginSetup = new System.Windows.Forms.TabPage();
            this.tabEmailSetup = new System.Windows.Forms.TabPage();
            this.tabPowerOptions = new System.Windows.Forms.TabPage();
            this.tabOther = new System.Windows.Forms.TabPage();
            this.buttonApply = new System.Windows.Forms.Button();
            this.buttonSaveExit = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.numericRegularPollInterval = new System.Windows.Forms.NumericUpDown();
            this.numericErrorPollInterval = new System.Windows.Forms.NumericUpDown();
            this.numericWarningMinutes = new System.Windows.Forms.NumericUpDown();
            this.comboIconPreference = new System.Windows.Forms.ComboBox();
            this.comboDoubleClickPreference = new System.Windows.Forms.ComboBox();
            this.checkBoxIncludeEndTime = new System.Windows.Forms.CheckBox();
            this.checkBoxIncludeChannel = new System.Windows.Forms.CheckBox();
            this.checkBoxIncludeEpisode = new System.Windows.Forms.CheckBox();
            this.numericMaxRowsDisplayed = new System.Windows.Forms.NumericUpDown();
            this.numericPopupFontSize = new System.Windows.Forms.NumericUpDown();
            this.checkBoxShowRecorded = new System.Windows.Forms.CheckBox();
            this.numericMaxRecordedRows = new System.Windows.Forms.NumericUpDown();
            this.numericPopupDuration = new System.Windows.Forms.NumericUpDown();
            this.numericPopupOpacity = new System.Windows.Forms.NumericUpDown();
            this.numericPopupXmargin = new System.Windows.Forms.NumericUpDown();
            this.numericPopupYmargin = new System.Windows.Forms.NumericUpDown();
            this.checkBoxPopupShowOnTop = new System.Windows.Forms.CheckBox();
            this.checkBoxShowOnStateChange = new System.Windows.Forms.CheckBox();
            this.checkBoxShowOnScheduleChange = new System.Windows.Forms.CheckBox();
            this.buttonResetPreferences = new System.Windows.Forms.Button();
            this.textBoxServerAddress = new System.Windows.Forms.TextBox();
            this.numericWebServerPort = new System.Windows.Forms.NumericUpDown();
            this.checkBoxLoginRequired = new System.Windows.Forms.CheckBox();
            this.textWebServerUsername = new System.Windows.Forms.TextBox();
            this.textWebServerPassword = new System.Windows.Forms.TextBox();
            this.checkBoxAutoLogin = new System.Windows.Forms.CheckBox();
            this.textAutoLogin = new System.Windows.Forms.TextBox();
            this.checkBoxUseSsl = new System.Windows.Forms.CheckBox();
            this.numericWebServerTimeout = new System.Windows.Forms.NumericUpDown();
            this.radioButtonBrowserDefault = new System.Windows.Forms.RadioButton();
            this.radioButtonBrowserIE = new System.Windows.Forms.RadioButton();
            this.linkWebServerPlugin = new System.Windows.Forms.LinkLabel();
            this.buttonResetPluginSetup = new System.Windows.Forms.Button();
            this.textBoxEmailServer = new System.Windows.Forms.TextBox();
            this.checkBoxEmailUseManualSettings = new System.Windows.Forms.CheckBox();
            this.labelEmailPort = new System.Windows.Forms.Label();
            this.numericEmailPort = new System.Windows.Forms.NumericUpDown();
            this.checkBoxEmailUseSsl = new System.Windows.Forms.CheckBox();
            this.textBoxEmailFrom = new System.Windows.Forms.TextBox();
            this.textBoxEmailPassword = new System.Windows.Forms.TextBox();
            this.textBoxEmailTo = new System.Windows.Forms.TextBox();
            this.textBoxEmailSubject = new System.Windows.Forms.TextBox();
            this.checkBoxEmailScheduleConflicts = new System.Windows.Forms.CheckBox();
            this.checkBoxEmailSystemErrors = new System.Windows.Forms.CheckBox();
            this.buttonTestEmail = new System.Windows.Forms.Button();
            this.textBoxTestResults = new System.Windows.Forms.TextBox();
            this.buttonResetEmailSetup = new System.Windows.Forms.Button();
            this.groupBoxSleep = new System.Windows.Forms.GroupBox();
            this.comboBoxPreventSleep = new System.Windows.Forms.ComboBox();
            this.checkBoxPreventSleepWhenPlaying = new System.Windows.Forms.CheckBox();
            this.checkBoxPreventSleepWhenRecording = new System.Windows.Forms.CheckBox();
            this.checkBoxPreventSleepWhenPending = new System.Windows.Forms.CheckBox();
            this.labelWakeupTimeDescription = new System.Windows.Forms.Label();
            this.numericSleepWakeupTime = new System.Windows.Forms.NumericUpDown();
            this.checkBoxWakeMonitor = new System.Windows.Forms.CheckBox();
            this.groupBoxShutdown = new System.Windows.Forms.GroupBox();
            this.comboBoxPreventShutdown = new System.Windows.Forms.ComboBox();
            this.checkBoxPreventShutdownWhenPlaying = new System.Windows.Forms.CheckBox();
            this.checkBoxPreventShutdownWhenRecording = new System.Windows.Forms.CheckBox();
            this.checkBoxPreventShutdownWhenPending = new System.Windows.Forms.CheckBox();
            this.checkBoxReloadStartupApps = new System.Windows.Forms.CheckBox();
            this.buttonResetPowerOptions = new System.Windows.Forms.Button();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelBuildDate = new System.Windows.Forms.Label();
            this.textBoxCredits = new System.Windows.Forms.TextBox();
            this.linkSageTrayForum = new System.Windows.Forms.LinkLabel();
            this.linkSageTrayDownload = new System.Windows.Forms.LinkLabel();
            this.checkBoxCheckUpdateOnStartup = new System.Windows.Forms.CheckBox();
            this.contextMenuStrip1.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.SuspendLayout();
            //
            // notifyIcon1
            //
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = new System.Drawing.Icon(this.GetType().Assembly.GetManifestResourceStream("SageTray.Resources.notifyIconDkGrey.ico"), 32, 32);
            this.notifyIcon1.Text = "SageTray";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDown);
            this.notifyIcon1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseMove);
            //
            // contextMenuStrip1
            //
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshStatusToolStripMenuItem,
            this.configureSageTrayToolStripMenuItem,
            this.launchSageTvToolStripMenuItem,
            this.launchSageServiceToolStripMenuItem,
            this.launchSageWebToolStripMenuItem,
            this.checkForUpdateToolStripMenuItem,
            this.closeSageTrayToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.VisibleChanged += new System.EventHandler(this.contextMenuStrip1_VisibleChanged);
            this.InitializeMenuItem(this.refreshStatusToolStripMenuItem, "refreshStatusToolStripMenuItem", "Refresh status", this.refreshStatusToolStripMenuItem_Click);
            this.InitializeMenuItem(this.configureSageTrayToolStripMenuItem, "configureSageTrayToolStripMenuItem", "Configure...", this.configureSageTrayToolStripMenuItem_Click);
            this.InitializeMenuItem(this.launchSageTvToolStripMenuItem, "launchSageTvToolStripMenuItem", "Launch client", this.launchSageTvToolStripMenuItem_Click);
            this.InitializeMenuItem(this.launchSageServiceToolStripMenuItem, "launchSageServiceToolStripMenuItem", "Launch service control", this.launchSageServiceToolStripMenuItem_Click);
            this.InitializeMenuItem(this.launchSageWebToolStripMenuItem, "launchSageWebToolStripMenuItem", "Web interface", this.launchSageWebToolStripMenuItem_Click);
            this.launchSageWebToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.homeToolStripMenuItem,
            this.scheduleToolStripMenuItem,
            this.favoritesToolStripMenuItem,
            this.guideToolStripMenuItem,
            this.conflictsToolStripMenuItem});
            this.InitializeMenuItem(this.homeToolStripMenuItem, "homeToolStripMenuItem", "Home", this.homeToolStripMenuItem_Click);
            this.InitializeMenuItem(this.scheduleToolStripMenuItem, "scheduleToolStripMenuItem", "Schedule", this.scheduleToolStripMenuItem_Click);
            this.InitializeMenuItem(this.favoritesToolStripMenuItem, "favoritesToolStripMenuItem", "Favorites", this.favoritesToolStripMenuItem_Click);
            this.InitializeMenuItem(this.guideToolStripMenuItem, "guideToolStripMenuItem", "Guide", this.guideToolStripMenuItem_Click);
            this.InitializeMenuItem(this.conflictsToolStripMenuItem, "conflictsToolStripMenuItem", "Conflicts", this.conflictsToolStripMenuItem_Click);
            this.InitializeMenuItem(this.checkForUpdateToolStripMenuItem, "checkForUpdateToolStripMenuItem", "Check for update", this.checkForUpdateToolStripMenuItem_Click);
            this.InitializeMenuItem(this.closeSageTrayToolStripMenuItem, "closeSageTrayToolStripMenuItem", "Close", this.closeSageTrayToolStripMenuItem_Click);
            //
            // timers
            //
            this.timerStatus.Interval = 1000;
            this.timerStatus.Tick += new System.EventHandler(this.timerStatus_Tick);
            this.timerHover.Interval = 2000;
            this.timerHover.Tick += new System.EventHandler(this.timerHover_Tick);
            this.timerEmail.Interval = 100;
            this.timerEmail.Tick += new System.EventHandler(this.timerEmail_Tick);
            this.timerConflict.Interval = 1000;
            this.timerConflict.Tick += new System.EventHandler(this.timerConflict_Tick);
            this.timerMouseClick.Interval = 250;
            this.timerMouseClick.Tick += new System.EventHandler(this.timerMouseClick_Tick);
            //
            // tabControl
            //
            this.tabControl.Controls.Add(this.tabPreferences);
            this.tabControl.Controls.Add(this.tabPluginSetup);
            this.tabControl.Controls.Add(this.tabEmailSetup);
            this.tabControl.Controls.Add(this.tabPowerOptions);
            this.tabControl.Controls.Add(this.tabOther);
            this.tabControl.Location = new System.Drawing.Point(8, 8);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(544, 470);
            this.tabPreferences.Text = "Preferences";
            this.tabPluginSetup.Text = "Plugin Setup";
            this.tabEmailSetup.Text = "Email Setup";
            this.tabPowerOptions.Text = "Power Options";
            this.tabOther.Text = "Other";
            //
            // tabPreferences
            //
            this.InitializeNumeric(this.numericRegularPollInterval, 1, 3600);
            this.InitializeNumeric(this.numericErrorPollInterval, 2, 3600);
            this.InitializeNumeric(this.numericWarningMinutes, 1, 10080);
            this.InitializeNumeric(this.numericMaxRowsDisplayed, 0, 100);
            this.InitializeNumeric(this.numericPopupFontSize, 6, 24);
            this.InitializeNumeric(this.numericMaxRecordedRows, 0, 100);
            this.InitializeNumeric(this.numericPopupDuration, 1, 300);
            this.InitializeNumeric(this.numericPopupOpacity, 10, 100);
            this.InitializeNumeric(this.numericPopupXmargin, 0, 2000);
            this.InitializeNumeric(this.numericPopupYmargin, 0, 2000);
            this.comboIconPreference.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboDoubleClickPreference.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.checkBoxIncludeEndTime.CheckedChanged += new System.EventHandler(this.checkBoxIncludeEndTime_CheckedChanged);
            this.checkBoxIncludeChannel.CheckedChanged += new System.EventHandler(this.checkBoxIncludeChannel_CheckedChanged);
            this.checkBoxIncludeEpisode.CheckedChanged += new System.EventHandler(this.checkBoxIncludeEpisode_CheckedChanged);
            this.checkBoxShowRecorded.CheckedChanged += new System.EventHandler(this.checkBoxShowRecorded_CheckedChanged);
            this.AddRow(this.tabPreferences, 0, "Regular poll interval (seconds)", this.numericRegularPollInterval);
            this.AddRow(this.tabPreferences, 1, "Error poll interval (seconds)", this.numericErrorPollInterval);
            this.AddRow(this.tabPreferences, 2, "Pending warning (minutes)", this.numericWarningMinutes);
            this.AddRow(this.tabPreferences, 3, "Icon when playing and recording", this.comboIconPreference);
            this.AddRow(this.tabPreferences, 4, "Double click opens", this.comboDoubleClickPreference);
            this.AddRow(this.tabPreferences, 5, null, this.checkBoxIncludeEndTime, "Include end time");
            this.AddRow(this.tabPreferences, 6, null, this.checkBoxIncludeChannel, "Include channel");
            this.AddRow(this.tabPreferences, 7, null, this.checkBoxIncludeEpisode, "Include episode");
            this.AddRow(this.tabPreferences, 8, "Rows displayed (0: all)", this.numericMaxRowsDisplayed);
            this.AddRow(this.tabPreferences, 9, "Popup font size", this.numericPopupFontSize);
            this.AddRow(this.tabPreferences, 10, null, this.checkBoxShowRecorded, "Show recorded");
            this.AddRow(this.tabPreferences, 11, "Recorded rows (0: all)", this.numericMaxRecordedRows);
            this.AddRow(this.tabPreferences, 12, "Popup duration (seconds)", this.numericPopupDuration);
            this.AddRow(this.tabPreferences, 13, "Popup opacity (%)", this.numericPopupOpacity);
            this.AddRow(this.tabPreferences, 14, "Popup margins (x, y pixels)", this.numericPopupXmargin);
            this.numericPopupYmargin.Location = new System.Drawing.Point(350, this.numericPopupXmargin.Top);
            this.tabPreferences.Controls.Add(this.numericPopupYmargin);
            this.AddRow(this.tabPreferences, 15, null, this.checkBoxPopupShowOnTop, "Popup stays on top");
            this.AddRow(this.tabPreferences, 16, null, this.checkBoxShowOnStateChange, "Show popup on a state change");
            this.checkBoxShowOnScheduleChange.Text = "Show popup on a schedule change";
            this.checkBoxShowOnScheduleChange.AutoSize = true;
            this.checkBoxShowOnScheduleChange.Location = new System.Drawing.Point(250, this.checkBoxShowOnStateChange.Top);
            this.tabPreferences.Controls.Add(this.checkBoxShowOnScheduleChange);
            this.InitializeTabResetButton(this.tabPreferences, this.buttonResetPreferences, this.buttonResetPreferences_Click);
            //
            // tabPluginSetup
            //
            this.InitializeNumeric(this.numericWebServerPort, 1, 65535);
            this.InitializeNumeric(this.numericWebServerTimeout, 1, 300);
            this.textWebServerPassword.UseSystemPasswordChar = true;
            this.textAutoLogin.ReadOnly = true;
            this.textAutoLogin.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textAutoLogin.Text = "Web pages open logged in";
            this.checkBoxLoginRequired.CheckedChanged += new System.EventHandler(this.checkBoxLoginRequired_CheckedChanged);
            this.linkWebServerPlugin.AutoSize = true;
            this.linkWebServerPlugin.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkWebServerPlugin_LinkClicked);
            this.AddRow(this.tabPluginSetup, 0, "Server address", this.textBoxServerAddress);
            this.AddRow(this.tabPluginSetup, 1, "Web server port", this.numericWebServerPort);
            this.AddRow(this.tabPluginSetup, 2, null, this.checkBoxUseSsl, "Use SSL (https)");
            this.AddRow(this.tabPluginSetup, 3, null, this.checkBoxLoginRequired, "Login required");
            this.AddRow(this.tabPluginSetup, 4, "User name", this.textWebServerUsername);
            this.AddRow(this.tabPluginSetup, 5, "Password", this.textWebServerPassword);
            this.AddRow(this.tabPluginSetup, 6, null, this.checkBoxAutoLogin, "Auto login");
            this.textAutoLogin.Location = new System.Drawing.Point(250, this.checkBoxAutoLogin.Top + 4);
            this.textAutoLogin.Size = new System.Drawing.Size(250, 20);
            this.tabPluginSetup.Controls.Add(this.textAutoLogin);
            this.AddRow(this.tabPluginSetup, 7, "Web server timeout (seconds)", this.numericWebServerTimeout);
            this.AddRow(this.tabPluginSetup, 8, null, this.radioButtonBrowserDefault, "Open links with the default browser");
            this.AddRow(this.tabPluginSetup, 9, null, this.radioButtonBrowserIE, "Open links with Internet Explorer");
            this.AddRow(this.tabPluginSetup, 10, "Web server plugin:", this.linkWebServerPlugin);
            this.linkWebServerPlugin.Left = 130;
            this.InitializeTabResetButton(this.tabPluginSetup, this.buttonResetPluginSetup, this.buttonResetPluginSetup_Click);
            //
            // tabEmailSetup
            //
            this.InitializeNumeric(this.numericEmailPort, 1, 65535);
            this.textBoxEmailPassword.UseSystemPasswordChar = true;
            this.checkBoxEmailUseManualSettings.CheckedChanged += new System.EventHandler(this.checkBoxEmailUseManualSettings_CheckedChanged);
            this.AddRow(this.tabEmailSetup, 0, "SMTP server", this.textBoxEmailServer);
            this.AddRow(this.tabEmailSetup, 1, null, this.checkBoxEmailUseManualSettings, "Use manual port and SSL settings");
            this.labelEmailPort.Text = "Port";
            this.AddRow(this.tabEmailSetup, 2, null, this.labelEmailPort);
            this.labelEmailPort.Top += 3;
            this.numericEmailPort.Location = new System.Drawing.Point(250, this.labelEmailPort.Top - 3);
            this.tabEmailSetup.Controls.Add(this.numericEmailPort);
            this.AddRow(this.tabEmailSetup, 3, null, this.checkBoxEmailUseSsl, "Use SSL");
            this.AddRow(this.tabEmailSetup, 4, "From address (login)", this.textBoxEmailFrom);
            this.AddRow(this.tabEmailSetup, 5, "Password", this.textBoxEmailPassword);
            this.AddRow(this.tabEmailSetup, 6, "To address", this.textBoxEmailTo);
            this.AddRow(this.tabEmailSetup, 7, "Subject", this.textBoxEmailSubject);
            this.AddRow(this.tabEmailSetup, 8, null, this.checkBoxEmailScheduleConflicts, "Mail on schedule conflicts");
            this.AddRow(this.tabEmailSetup, 9, null, this.checkBoxEmailSystemErrors, "Mail on system errors");
            this.AddRow(this.tabEmailSetup, 10, null, this.buttonTestEmail, "Send test mail");
            this.buttonTestEmail.Click += new System.EventHandler(this.buttonTestEmail_Click);
            this.textBoxTestResults.Multiline = true;
            this.textBoxTestResults.ReadOnly = true;
            this.textBoxTestResults.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxTestResults.Location = new System.Drawing.Point(10, this.buttonTestEmail.Bottom + 6);
            this.textBoxTestResults.Size = new System.Drawing.Size(516, 100);
            this.tabEmailSetup.Controls.Add(this.textBoxTestResults);
            this.InitializeTabResetButton(this.tabEmailSetup, this.buttonResetEmailSetup, this.buttonResetEmailSetup_Click);
            //
            // tabPowerOptions
            //
            this.groupBoxSleep.Text = "Sleep";
            this.groupBoxSleep.Location = new System.Drawing.Point(6, 6);
            this.groupBoxSleep.Size = new System.Drawing.Size(524, 190);
            this.tabPowerOptions.Controls.Add(this.groupBoxSleep);
            this.comboBoxPreventSleep.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPreventSleep.SelectedIndexChanged += new System.EventHandler(this.comboBoxPreventSleep_SelectedIndexChanged);
            this.InitializeNumeric(this.numericSleepWakeupTime, 20, 3600);
            this.AddRow(this.groupBoxSleep, 0, "Prevent sleep", this.comboBoxPreventSleep);
            this.AddRow(this.groupBoxSleep, 1, null, this.checkBoxPreventSleepWhenPlaying, "when playing");
            this.AddRow(this.groupBoxSleep, 2, null, this.checkBoxPreventSleepWhenRecording, "when recording");
            this.AddRow(this.groupBoxSleep, 3, null, this.checkBoxPreventSleepWhenPending, "when pending");
            this.labelWakeupTimeDescription.Text = "Wake up after a prevented sleep (seconds)";
            this.AddRow(this.groupBoxSleep, 4, null, this.labelWakeupTimeDescription);
            this.labelWakeupTimeDescription.Top += 3;
            this.numericSleepWakeupTime.Location = new System.Drawing.Point(250, this.labelWakeupTimeDescription.Top - 3);
            this.groupBoxSleep.Controls.Add(this.numericSleepWakeupTime);
            this.AddRow(this.groupBoxSleep, 5, null, this.checkBoxWakeMonitor, "Wake the monitor on resume");
            this.groupBoxShutdown.Text = "Shutdown";
            this.groupBoxShutdown.Location = new System.Drawing.Point(6, 200);
            this.groupBoxShutdown.Size = new System.Drawing.Size(524, 160);
            this.tabPowerOptions.Controls.Add(this.groupBoxShutdown);
            this.comboBoxPreventShutdown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxPreventShutdown.SelectedIndexChanged += new System.EventHandler(this.comboBoxPreventShutdown_SelectedIndexChanged);
            this.AddRow(this.groupBoxShutdown, 0, "Prevent shutdown", this.comboBoxPreventShutdown);
            this.AddRow(this.groupBoxShutdown, 1, null, this.checkBoxPreventShutdownWhenPlaying, "when playing");
            this.AddRow(this.groupBoxShutdown, 2, null, this.checkBoxPreventShutdownWhenRecording, "when recording");
            this.AddRow(this.groupBoxShutdown, 3, null, this.checkBoxPreventShutdownWhenPending, "when pending");
            this.AddRow(this.groupBoxShutdown, 4, null, this.checkBoxReloadStartupApps, "Restart startup programs after a prevented shutdown");
            this.InitializeTabResetButton(this.tabPowerOptions, this.buttonResetPowerOptions, this.buttonResetPowerOptions_Click);
            //
            // tabOther
            //
            this.AddRow(this.tabOther, 0, "Version", this.labelVersion);
            this.AddRow(this.tabOther, 1, "Build date", this.labelBuildDate);
            this.textBoxCredits.Multiline = true;
            this.textBoxCredits.ReadOnly = true;
            this.AddRow(this.tabOther, 2, "Credits", this.textBoxCredits);
            this.textBoxCredits.Size = new System.Drawing.Size(270, 60);
            this.linkSageTrayForum.AutoSize = true;
            this.linkSageTrayForum.Text = "Forum";
            this.linkSageTrayForum.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkSageTrayForum_LinkClicked);
            this.AddRow(this.tabOther, 5, "Forum thread", this.linkSageTrayForum);
            this.linkSageTrayDownload.AutoSize = true;
            this.linkSageTrayDownload.Text = "Download page";
            this.linkSageTrayDownload.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkSageTrayDownload_LinkClicked);
            this.AddRow(this.tabOther, 6, "Downloads", this.linkSageTrayDownload);
            this.checkBoxCheckUpdateOnStartup.CheckedChanged += new System.EventHandler(this.checkBoxCheckUpdateOnStartup_CheckedChanged);
            this.AddRow(this.tabOther, 7, null, this.checkBoxCheckUpdateOnStartup, "Check for update on startup");
            //
            // buttons
            //
            this.InitializeButton(this.buttonReset, "Reset", 8, this.buttonReset_Click);
            this.InitializeButton(this.buttonApply, "Apply", 272, this.buttonApply_Click);
            this.InitializeButton(this.buttonSaveExit, "Save && Exit", 365, this.buttonSaveExit_Click);
            this.InitializeButton(this.buttonCancel, "Cancel", 458, this.buttonCancel_Click);
            //
            // FormMain
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 524);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Text = "SageTray Setup";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.VisibleChanged += new System.EventHandler(this.FormMain_VisibleChanged);
            this.contextMenuStrip1.ResumeLayout(false);
            this.tabControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void InitializeMenuItem(System.Windows.Forms.ToolStripMenuItem item, string sName, string sText, System.EventHandler handler)
        {
            item.Name = sName;
            item.Text = sText;
            item.Click += handler;
        }

        private void InitializeNumeric(System.Windows.Forms.NumericUpDown numeric, int nMinimum, int nMaximum)
        {
            numeric.Minimum = nMinimum;
            numeric.Maximum = nMaximum;
            numeric.Size = new System.Drawing.Size(80, 20);
        }

        /// <summary>
        /// Lays out one row of a tab: a label, if given, and its control beside it; a text names
        /// the control itself (check boxes, radio buttons, buttons).
        /// </summary>
        private void AddRow(System.Windows.Forms.Control parent, int nRow, string sLabel, System.Windows.Forms.Control control, string sText = null)
        {
            int nTop = ((parent is System.Windows.Forms.GroupBox) ? 20 : 10) + nRow * 25;
            if (sLabel != null)
            {
                System.Windows.Forms.Label label = new System.Windows.Forms.Label();
                label.AutoSize = true;
                label.Text = sLabel;
                label.Location = new System.Drawing.Point(10, nTop + 3);
                parent.Controls.Add(label);
            }
            if (sText != null)
            {
                control.Text = sText;
                control.AutoSize = true;
            }
            else if (control is System.Windows.Forms.Label)
            {
                control.AutoSize = true;
            }
            else if (control is System.Windows.Forms.TextBox || control is System.Windows.Forms.ComboBox)
            {
                control.Width = 250;
            }
            control.Location = new System.Drawing.Point((sLabel != null) ? 250 : 10, nTop);
            parent.Controls.Add(control);
        }

        private void InitializeTabResetButton(System.Windows.Forms.TabPage tab, System.Windows.Forms.Button button, System.EventHandler handler)
        {
            button.Text = "Reset tab";
            button.Location = new System.Drawing.Point(444, 412);
            button.Size = new System.Drawing.Size(85, 25);
            button.Click += handler;
            tab.Controls.Add(button);
        }

        private void InitializeButton(System.Windows.Forms.Button button, string sText, int nLeft, System.EventHandler handler)
        {
            button.Text = sText;
            button.Location = new System.Drawing.Point(nLeft, 488);
            button.Size = new System.Drawing.Size(88, 27);
            button.Click += handler;
            this.Controls.Add(button);
        }

        #endregion

        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem refreshStatusToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem configureSageTrayToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem launchSageTvToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem launchSageServiceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem launchSageWebToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem homeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scheduleToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem favoritesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem guideToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem conflictsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem checkForUpdateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeSageTrayToolStripMenuItem;
        private System.Windows.Forms.Timer timerStatus;
        private System.Windows.Forms.Timer timerHover;
        private System.Windows.Forms.Timer timerEmail;
        private System.Windows.Forms.Timer timerConflict;
        private System.Windows.Forms.Timer timerMouseClick;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPreferences;
        private System.Windows.Forms.TabPage tabPluginSetup;
        private System.Windows.Forms.TabPage tabEmailSetup;
        private System.Windows.Forms.TabPage tabPowerOptions;
        private System.Windows.Forms.TabPage tabOther;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Button buttonSaveExit;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonReset;
        private System.Windows.Forms.NumericUpDown numericRegularPollInterval;
        private System.Windows.Forms.NumericUpDown numericErrorPollInterval;
        private System.Windows.Forms.NumericUpDown numericWarningMinutes;
        private System.Windows.Forms.ComboBox comboIconPreference;
        private System.Windows.Forms.ComboBox comboDoubleClickPreference;
        private System.Windows.Forms.CheckBox checkBoxIncludeEndTime;
        private System.Windows.Forms.CheckBox checkBoxIncludeChannel;
        private System.Windows.Forms.CheckBox checkBoxIncludeEpisode;
        private System.Windows.Forms.NumericUpDown numericMaxRowsDisplayed;
        private System.Windows.Forms.NumericUpDown numericPopupFontSize;
        private System.Windows.Forms.CheckBox checkBoxShowRecorded;
        private System.Windows.Forms.NumericUpDown numericMaxRecordedRows;
        private System.Windows.Forms.NumericUpDown numericPopupDuration;
        private System.Windows.Forms.NumericUpDown numericPopupOpacity;
        private System.Windows.Forms.NumericUpDown numericPopupXmargin;
        private System.Windows.Forms.NumericUpDown numericPopupYmargin;
        private System.Windows.Forms.CheckBox checkBoxPopupShowOnTop;
        private System.Windows.Forms.CheckBox checkBoxShowOnStateChange;
        private System.Windows.Forms.CheckBox checkBoxShowOnScheduleChange;
        private System.Windows.Forms.Button buttonResetPreferences;
        private System.Windows.Forms.TextBox textBoxServerAddress;
        private System.Windows.Forms.NumericUpDown numericWebServerPort;
        private System.Windows.Forms.CheckBox checkBoxLoginRequired;
        private System.Windows.Forms.TextBox textWebServerUsername;
        private System.Windows.Forms.TextBox textWebServerPassword;
        private System.Windows.Forms.CheckBox checkBoxAutoLogin;
        private System.Windows.Forms.TextBox textAutoLogin;
        private System.Windows.Forms.CheckBox checkBoxUseSsl;
        private System.Windows.Forms.NumericUpDown numericWebServerTimeout;
        private System.Windows.Forms.RadioButton radioButtonBrowserDefault;
        private System.Windows.Forms.RadioButton radioButtonBrowserIE;
        private System.Windows.Forms.LinkLabel linkWebServerPlugin;
        private System.Windows.Forms.Button buttonResetPluginSetup;
        private System.Windows.Forms.TextBox textBoxEmailServer;
        private System.Windows.Forms.CheckBox checkBoxEmailUseManualSettings;
        private System.Windows.Forms.Label labelEmailPort;
        private System.Windows.Forms.NumericUpDown numericEmailPort;
        private System.Windows.Forms.CheckBox checkBoxEmailUseSsl;
        private System.Windows.Forms.TextBox textBoxEmailFrom;
        private System.Windows.Forms.TextBox textBoxEmailPassword;
        private System.Windows.Forms.TextBox textBoxEmailTo;
        private System.Windows.Forms.TextBox textBoxEmailSubject;
        private System.Windows.Forms.CheckBox checkBoxEmailScheduleConflicts;
        private System.Windows.Forms.CheckBox checkBoxEmailSystemErrors;
        private System.Windows.Forms.Button buttonTestEmail;
        private System.Windows.Forms.TextBox textBoxTestResults;
        private System.Windows.Forms.Button buttonResetEmailSetup;
        private System.Windows.Forms.GroupBox groupBoxSleep;
        private System.Windows.Forms.ComboBox comboBoxPreventSleep;
        private System.Windows.Forms.CheckBox checkBoxPreventSleepWhenPlaying;
        private System.Windows.Forms.CheckBox checkBoxPreventSleepWhenRecording;
        private System.Windows.Forms.CheckBox checkBoxPreventSleepWhenPending;
        private System.Windows.Forms.Label labelWakeupTimeDescription;
        private System.Windows.Forms.NumericUpDown numericSleepWakeupTime;
        private System.Windows.Forms.CheckBox checkBoxWakeMonitor;
        private System.Windows.Forms.GroupBox groupBoxShutdown;
        private System.Windows.Forms.ComboBox comboBoxPreventShutdown;
        private System.Windows.Forms.CheckBox checkBoxPreventShutdownWhenPlaying;
        private System.Windows.Forms.CheckBox checkBoxPreventShutdownWhenRecording;
        private System.Windows.Forms.CheckBox checkBoxPreventShutdownWhenPending;
        private System.Windows.Forms.CheckBox checkBoxReloadStartupApps;
        private System.Windows.Forms.Button buttonResetPowerOptions;
        private System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.Label labelBuildDate;
        private System.Windows.Forms.TextBox textBoxCredits;
        private System.Windows.Forms.LinkLabel linkSageTrayForum;
        private System.Windows.Forms.LinkLabel linkSageTrayDownload;
        private System.Windows.Forms.CheckBox checkBoxCheckUpdateOnStartup;
    }
}
