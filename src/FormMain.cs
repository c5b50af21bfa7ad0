using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace SageTray
{
    public partial class FormMain : Form
    {
        #region Private Variables

        private string      m_sBuildDate = "1/1/2000";
        private string      m_sSagePath = "";
        private enumSageStates    m_eState = enumSageStates.Error;
        private enumSageStates    m_eLastState = enumSageStates.Error;
        private string      m_sPopupTitle = "";
        private string      m_sTooltipStatus = "";
        private string      m_sPopupDataShown = "";
        private bool        m_bServerOptionsEnabled = true;
        private WakeUpTimer m_wakeup = new WakeUpTimer();
        private FormGridPopup m_formPopup = null;
        private int         m_nErrorCount = 0;
        private int         m_nLeftMouseClicks = 0;
        private bool        m_bFirstStart = false;
        private bool        m_bInitComplete = false;
        private bool        m_bExitIntended = false;
        private bool        m_bPauseStatusChecks = false;
        private bool        m_bForceUpdate = false;
        private bool        m_bForceOnTop = false;
        private bool        m_bInitialStatusObtained = false;
        private bool        m_bConflictShown = false;
        private bool        m_bBalloonTipShown = false;
        private bool        m_bErrorEmailSent = false;
        private bool        m_bConflictEmailSent = false;
        private bool        m_bShowWakeupReason = false;
        private bool        m_bShowSleepPreventedReason = false;
        private bool        m_bShowShutdownPreventedReason = false;
        private bool        m_bRestoreStartupProcesses = false;
        private bool        m_bVisibleRequested = false;

        //  The status timer ticks at the blink rate; seconds times this rate give milliseconds.
        private const int   c_nConflictIconBlinkRate = 1000;
        //  Shorter than a tick, so the tick that follows checks at once.
        private const int   c_nInitialStatusInterval = 200;
        //  NotifyIcon.Text takes at most 63 characters.
        private const int   c_nMaxTooltipLength = 63;
        private const string c_sFilenameAppData = "SageTrayData.xml";

        private const int   c_nWmPower = 0x0048;
        private const int   c_nPwrSuspendRequest = 1;
        private const int   c_nBroadcastQueryDeny = 0x424D5144;
        #endregion

        #region Construction and Init Code

        public FormMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read of this property goes back to the file; a missing, empty or unreadable file is
        /// replaced by a new default file.
        /// </summary>
        private SageTrayData PersistentAppData
        {
            get
            {
                StreamReader reader = null;
                SageTrayData sageData = null;

                if (File.Exists
                    (
                        FormMain.c_sFilenameAppData
                    )
                )
                {
                    try
                    {
                        reader = new StreamReader
                        (
                            FormMain.c_sFilenameAppData
                        );

                        try
                        {
                            XmlSerializer xmlSerial = new XmlSerializer
                            (
                                typeof(SageTrayData)
                            );

                            sageData = (SageTrayData)xmlSerial.Deserialize
                            (
                                reader
                            );

                            if (reader != null)
                            {
                                reader.Close();
                                reader = null;
                            }

                            //	In case we read a blank file, write out a new one.
                            //
                            if (sageData == null)
                            {
                                sageData = new SageTrayData();
                                // Writing the defaults back means the next start finds a valid
                                // file.
                                PersistentAppData = sageData;
                            }

                            return sageData;
                        }
                        catch (Exception)
                        {
                            if (reader != null)
                            {
                                reader.Close();
                                reader = null;
                            }
                            sageData = new SageTrayData();
                            PersistentAppData = sageData;
                            return sageData;
                        }

                    }
                    catch (Exception)
                    {
                        if (reader != null)
                        {
                            reader.Close();
                        }
                        sageData = new SageTrayData();
                        PersistentAppData = sageData;
                        return sageData;
                    }
                }
                else
                {
                    // Only a missing file counts as a first start; a damaged file is silently
                    // reset to defaults.
                    m_bFirstStart = true;

                    sageData = new SageTrayData();
                    PersistentAppData = sageData;
                    return sageData;
                }

            }

            set
            {
                StreamWriter writer = null;
                try
                {
                    writer = new StreamWriter
                    (
                        FormMain.c_sFilenameAppData
                    );
                    XmlSerializer x = new XmlSerializer
                    (
                        typeof(SageTrayData)
                    );
                    x.Serialize
                    (
                        writer,
                        value
                    );

                    if (writer != null)
                    {
                        writer.Close();
                        writer = null;
                    }
                }
                catch (Exception exc)
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }

                    // A failed save shows a message box; the settings passed in are kept in memory
                    // but not on disk.
                    ShowException(exc.Message);
                }
            }
        }

        private void ShowException(string sException)
        {
            MessageBox.Show

            (
                this,
                sException,
                "Exception Detected",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
        }


        private void FormMain_Load(object sender, EventArgs e)
        {
            //	the app version is now embedded in the project properties
            //
            s_sVersion = Application.ProductVersion.Trim();

            //	the build date is part of the PE header
            //
            DateTime buildDate = PeHeaderReader.GetCallingAssemblyHeader().TimeStamp;
            m_sBuildDate = buildDate.ToShortDateString();

            textBoxCredits.TextAlign = HorizontalAlignment.Left;

            textBoxCredits.Text =    "    + tvfan77 for help with power options." + Environment.NewLine +
                                "    + Sam Ridley and the SageMon plugin, " + Environment.NewLine +
                                "       which inspired this work.";

            //	hide the form.  Forms load minimized by default even
            //	if the .StartMinimized attribute was set in the
            //	owner's constructor.
            ShowInTaskbar = false;
            WindowState = System.Windows.Forms.FormWindowState.Minimized;

            comboDoubleClickPreference.Items.Clear();
            foreach (string s in Enum.GetNames
                                (
                                    typeof(enumDoubleClickPreference)
                                )
                    )
            {
                comboDoubleClickPreference.Items.Add
                (
                     s
                );
            }

            comboIconPreference.Items.Clear();
            foreach (string s in Enum.GetNames
                                (
                                    typeof(enumIconPreference)
                                )
                    )
            {
                comboIconPreference.Items.Add
                (
                     s
                );
            }

            foreach (string s in Enum.GetNames
                        (
            typeof(enumPowerPreventOptions)
                                )
                    )
            {
                comboBoxPreventSleep.Items.Add
                (
                     s
                );

                comboBoxPreventShutdown.Items.Add
                (
                     s
                );
            }

            WindowManagement.InitFullscreenAppDetect();
            WindowManagement.AllowForegroundWindows();

            m_appData = this.PersistentAppData;
            this.LoadFormData(m_appData);
            // A missing registry value returns null here; only then is the 64 bit key tried, and
            // if both fail the server options are disabled.
            m_sSagePath = (string)Registry.GetValue
                                    (
                                        m_appData.SageInstallRegKeyName,
                                        m_appData.SageInstallRegValueName,
                                        null
                                    );

            //	MediaCenter does not provide a registry entry for 64 bit
            //	systems.  However, the original 32 bit registry key exists
            //	as well and solves this problem.
            if (m_sSagePath == null)
            {
                m_sSagePath = (string)Registry.GetValue
                                        (
                                            m_appData.SageInstallRegKeyName64,
                                            m_appData.SageInstallRegValueName,
                                            null
                                        );
                if (m_sSagePath == null)
                {
                     m_bServerOptionsEnabled = false;
                }
            }

            //  Now that the .FormData has been loaded, create the context menu which was delayed.
            CreateContextMenu();

            linkWebServerPlugin.Text = m_appData.WebServerForumUrl.ToString();
            // Close only hides the form here, because FormClosing cancels the close unless an
            // exit is intended.
            Close();
            // The change handlers are called by hand so that dependent controls match the settings
            // just loaded.
            this.checkBoxIncludeEndTime_CheckedChanged(null, null);
            this.checkBoxIncludeChannel_CheckedChanged(null, null);
            this.checkBoxIncludeEpisode_CheckedChanged(null, null);
            this.checkBoxEmailUseManualSettings_CheckedChanged(null, null);
            this.comboBoxPreventSleep_SelectedIndexChanged(null, null);
            this.comboBoxPreventShutdown_SelectedIndexChanged(null, null);
            this.checkBoxCheckUpdateOnStartup_CheckedChanged(null, null);

            if (!m_bServerOptionsEnabled)
            {
                launchSageTvToolStripMenuItem.Enabled = false;
                launchSageServiceToolStripMenuItem.Enabled = false;
                this.comboDoubleClickPreference.Text = enumDoubleClickPreference.SageTV.ToString();
                this.comboDoubleClickPreference.Enabled = false;
            }

            WindowManagement.OptimizeMemory();

            if (m_appData.CheckUpdateOnStartup)
            {
                CheckForUpdate(true);
            }
            // The flag is set before checks start, so that hiding the form resumes status checks
            // only after load has finished.
            m_bInitComplete = true;

            // On the first start, the configure dialog opens in place of polling; polling resumes
            // when the dialog is hidden.
            if (m_bFirstStart)
            {
                configureSageTrayToolStripMenuItem_Click(null, null);
            }
            else
            {
                RestartStatusChecks();
            }
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            PowerManagement.ShowDebugPopup("FormMain_FormClosing: Start");

            if (m_bExitIntended)
            {
                CloseStatusResources();

                // Once the mutex is closed, a tick that is still queued would throw on WaitOne;
                // the process is killed below before any such tick can run.
                s_mutexStatus.Close();

                if (s_threadGetDownloadVersion != null)
                {
                    s_threadGetDownloadVersion.Abort();
                    s_threadGetDownloadVersion = null;
                }

                if (s_threadCheckNewVersion != null)
                {
                    s_threadCheckNewVersion.Abort();
                    s_threadCheckNewVersion = null;
                }

                //  Any shutdown preventions should be removed here. Even though 
                //  Shutdown might not be blocked by SageTray, it would be good to
                //  guarantee any preventions are removed before exit.
                notifyIcon1.Visible = false;
                // Sleep and shutdown blocks are removed before exit so a kill cannot leave the
                // system unable to sleep or shut down.
                PowerManagement.AllowSleep();
                PowerManagement.AllowShutdown(this.Handle);
                PowerManagement.DisableWakeMonitorOnResume();
                Dispose(true);

                //	ugly, but...
                //	never the less seems to be effective in the given context.
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                //  Ignore requests to close.  These events are 
                //  also the result of calling Close() during underlying
                //  windows messages, and OnShutdown can override them.
                WindowState = FormWindowState.Minimized;

                // A Windows shutdown is cancelled only while shutdown is blocked; every other
                // close request that is not an exit just hides the form.
                if
                (
                    e.CloseReason == CloseReason.WindowsShutDown &&
                    PowerManagement.IsShutdownBlocked()
                )
                {
                    PowerManagement.ShowDebugPopup("FormMain_FormClosing: Prevent Shutdown");
                    e.Cancel = true;

                    //  Prior to Vista, WM_VISIBILITY messages were not sent
                    //  when the preventshutdown() function was called.  This made
                    //  it impossible to detect a failed shutdown and recover.  On
                    //  Vista and above, a failed shutdown will also cause us to detect
                    //  other events, so these flags will be reset prior to having
                    //  a chance to show the prevented shutdown reason.
                    //
                    m_bShowShutdownPreventedReason = (Environment.OSVersion.Version.Major <= 5);
                    // After a blocked shutdown, apps closed by it are restored on the next status
                    // tick.
                    m_bRestoreStartupProcesses = true;
                }
                else if (e.CloseReason != CloseReason.WindowsShutDown)
                {
                    e.Cancel = true;
                    Visible = false;
                }
            }

        }

        void CloseStatusResources()
        {
            timerStatus.Stop();
            timerHover.Stop();
            timerEmail.Stop();
            timerConflict.Stop();

            ResetWebSchedule();
            KillScheduleUpdateThread();
            KillPopup();
        }
        #endregion

        #region Windows Event Handlers


        protected override void WndProc(ref Message m)
        {
            bool bMessageHandled = false;

            //  Workstations respond to requests to enter sleep according
            //  to power management preferences, including the legacy
            //  suspend request message.
            //
            if (m.Msg == c_nWmPower)
            {
                // For the legacy WM_POWER message, returning -1 refuses the suspend request.
                if (m.WParam.ToInt32() == c_nPwrSuspendRequest)
                {
                    if (PowerManagement.IsSleepBlocked() == true)
                    {
                        PowerManagement.ShowDebugPopup("WndProc: Prevent sleep Win2000");

                        //  Windows 2000 will see return value as a boolean.
                        //
                       m.Result = new IntPtr(-1);
                       m_bShowSleepPreventedReason = true;
                       bMessageHandled = true;
                    }
                }
            }

            if (!bMessageHandled)
            {
                if (m.Msg == WindowManagement.WM_POWERBROADCAST)
                {
                    if (m.WParam.ToInt32() == WindowManagement.PBT_APMQUERYSUSPEND ||
                        m.WParam.ToInt32() == WindowManagement.PBT_APMQUERYSTANDBY)
                    {
                        //  Windows XP see PBT_APMQUERYSUSPEND or PBT_APMQUERYSTANDBY
                        //  and stop sleep.  Return of BROADCAST_QUERY_DENY is 
                        //  required.
                        //
                        if (PowerManagement.IsSleepBlocked() == true)
                        {
                            PowerManagement.ShowDebugPopup("WndProc: Prevent sleep WinXP");

                            // WM_POWERBROADCAST query messages refuse sleep only when
                            // BROADCAST_QUERY_DENY is returned.
                            m.Result = new IntPtr(c_nBroadcastQueryDeny);
                            m_bShowSleepPreventedReason = true;
                            bMessageHandled = true;
                        }
                    }
                }
            }

            //  After surviving the queries, if Windows Vista or above
            //  evaluates that a sleep may or will occur, we need to
            //  be sure we're protected from the off position and cause
            //  a wakeup.  We are asynchronous with the power down events
            //  so we use a timer for resuming and restarting polling.  
            //
            if (!bMessageHandled)
            {
                if (m.Msg == WindowManagement.WM_POWERBROADCAST)
                {
                    if (m.WParam.ToInt32() == WindowManagement.PBT_APMSUSPEND ||
                        m.WParam.ToInt32() == WindowManagement.PBT_APMSTANDBY)
                    {
                        if (PowerManagement.IsSleepBlocked() == true)
                        {
                            PowerManagement.ShowDebugPopup("WndProc: Prevent sleep Vista+");

                            //  To disable sleep on Vista and above it is necessary to
                            //  create a wakeup timer.  This restores to latest
                            //  state and maintains a reason.
                            m_wakeup = new WakeUpTimer();
                            m_wakeup.Tick += new EventHandler(WakeUpTimer_Tick);
                            m_wakeup.SetWakeUpTime(DateTime.Now.AddSeconds(m_appData.SleepWakeupTimeSecs));
                            bMessageHandled = true;
                        }
                    }
                }
            }

            //	Only forward unhandled messages.
            //
            if (!bMessageHandled)
            {
                base.WndProc (ref m);
            }
        }

        void WakeUpTimer_Tick(object sender, EventArgs e)
        {
            // The handler detaches itself so that this timer fires it only once.
            m_wakeup.Tick -= new EventHandler(WakeUpTimer_Tick);

            //  Causes a check and popup about sleeps following wake-up
            m_bShowWakeupReason = true;

            //  Restores the polling and spawns one at least 
            //  immediate check, which may not yield a check
            //  if the state hasn't updated yet.
            RestartStatusChecks();
        }


        protected override void SetVisibleCore(bool bVisible)
        {
            m_bVisibleRequested = bVisible;
            base.SetVisibleCore(bVisible);

            //  Mono shows the form again when Load returns; a hide asked for during Load stands.
            if (bVisible && !m_bVisibleRequested)
            {
                base.SetVisibleCore(false);
            }
        }

        private void FormMain_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible != true)
            {
                if (m_bInitComplete)
                    ResumeStatusChecks();
            }
            else
            {
                PauseStatusChecks();
                if (m_bFirstStart)
                {
                   tabControl.SelectedTab = tabPluginSetup;
                   m_bFirstStart = false;
                }
            }
        }

        private void notifyIcon1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                PauseStatusChecks();
            }
            else
            {
                //  Double mouse clicks are not sent by Windows.  They must be detected by
                //  the application.  Since we don't know which click is coming next, a
                //  timer has to kick off the single click code.  Clicks arriving within
                //  the timer interval are counted as a double click.
                //  
                s_mutexMouseClick.WaitOne();
                // The count is read under the mutex so the tick handler cannot reset it between
                // the increment and the switch.
                int nLeftMouseClicks = ++m_nLeftMouseClicks;
                s_mutexMouseClick.ReleaseMutex();

                switch (nLeftMouseClicks)
                {
                case 1:

                    //  On the first click, reset the double-click detection timer here.
                    //  Changing the interval on a running timer does not do what you'd expect
                    //  and no events fire until the previously initialized interval expires.
                    //
                    timerMouseClick.Stop();
                    // 250 ms is the window in which a second click counts as a double click.
                    timerMouseClick.Interval = 250;
                    timerMouseClick.Start();
                    break;

                default:

                    //  Further clicks are counted; the timer event resets the counter.
                    break;
                }

                return;
            }
        }

        private void timerMouseClick_Tick(object sender, EventArgs e)
        {
            //  The Double-Click detection timer has expired.
            //
            timerMouseClick.Stop();

            //  All states are handled by checking and resetting the counter.  No 
            //  timer reset is needed on check completion.
            //
            s_mutexMouseClick.WaitOne();
            switch (m_nLeftMouseClicks)
            {
            case 1:
                this.refreshStatusToolStripMenuItem_Click(null, null);
                break;

            case 2:
                ProcessMouseDoubleClick();
                break;

            default:
                //  Unexpected number of mouse clicks; the counter is reset below.
                break;
            }
            // Resetting under the mutex covers every count, including three or more clicks in the
            // window, which are dropped.
            m_nLeftMouseClicks = 0;

            s_mutexMouseClick.ReleaseMutex();
        }

        private void ProcessMouseDoubleClick()
        {
            // The configure path leaves checks paused; they resume when the form is hidden again
            // in FormMain_VisibleChanged.
            PauseStatusChecks();
            KillPopup();
            if (m_appData.DoubleClickPreference == enumDoubleClickPreference.SageTV)
            {
                this.launchSageTvToolStripMenuItem_Click(null, null);
                ResumeStatusChecks();
            }
            else
            {
                this.configureSageTrayToolStripMenuItem_Click(null, null);
            }
        }


        private void notifyIcon1_MouseMove(object sender, MouseEventArgs e)
        {
            timerHover.Stop();
            if (m_formPopup != null)
            {
                if (m_formPopup.Visible)
                {
                    m_formPopup.RequestFadePause();
                    // While the pointer is over the icon, the fade stays paused; two seconds after
                    // the last move the hover tick resumes it.
                    timerHover.Interval = 2000;
                }
            }
            timerHover.Start();
        }

        private void ShowStatusIcon(enumSageStates eState, bool bConflictsExist)
        {
            string sFilename = "SageTray.Resources.";
            switch (eState)
            {
            case enumSageStates.Idle:
                if (bConflictsExist)
                {
                    sFilename += "notifyIconBlueConflict.ico";
                }
                else
                {
                    sFilename += "notifyIconBlue.ico";
                }
                break;

            case enumSageStates.Pending:
                if (bConflictsExist)
                {
                    sFilename += "notifyIconYellowConflict.ico";
                }
                else
                {
                    sFilename += "notifyIconYellow.ico";
                }

                break;

            case enumSageStates.Recording:
                if (bConflictsExist)
                {
                    sFilename += "notifyIconRedConflict.ico";
                }
                else
                {
                    sFilename += "notifyIconRed.ico";
                }

                break;

            case enumSageStates.Playing:
                if (bConflictsExist)
                {
                    sFilename += "notifyIconGreenConflict.ico";
                }
                else
                {
                    sFilename += "notifyIconGreen.ico";
                }

                break;

            case enumSageStates.Error:
            default:
                sFilename += "notifyIconDkGrey.ico";
                break;
            }

            // Resource names must match the embedded file names and namespace exactly; a missing
            // resource returns null and leaves the old icon in place.
            Stream strm = this.GetType().Assembly.GetManifestResourceStream
                        (
                            sFilename
                        );

            if (strm != null)
            {
                Icon ico = new Icon
                (
                    strm,
                    32, 32
                );

                // The old icon is disposed before it is replaced so that GDI handles do not leak
                // on every blink.
                notifyIcon1.Icon.Dispose();
                notifyIcon1.Icon = ico;

                strm.Close();
            }
        }


        private void timerStatus_Tick(object sender, EventArgs e)
        {
            //  Avoid double-triggering before recording current state since
            //  this is the power management main state machine.  Pausing
            //  the tick timer also causes complete shutdown of functions
            //  on the timer.
            timerStatus.Stop();

            //  SageData is static, and keeps the single schedule object.
            //  Setting and using values here and on this thread only.
            s_mutexStatus.WaitOne();

            // The tick runs at the blink rate, and s_nStatusTimerCount counts ticks, so the poll
            // intervals are measured in ticks and not in milliseconds.
            bool bTimerExpired = false;

            //  First, check the power event flags.
            ++s_nStatusTimerCount;
            CheckPowerEventFlags();

            // Any interval shorter than the blink rate means the timer was set for an early check,
            // so the check runs on this tick no matter what the counters say.
            if (timerStatus.Interval < c_nConflictIconBlinkRate)
            {
                //  Blink trigger
                bTimerExpired = true;
            }
            else if (m_eState == enumSageStates.Error)
            {
                //	never too many desperate calls.
                bTimerExpired = (s_nStatusTimerCount >= m_appData.ErrorPollInterval);
            }
            else
            {
                //  Standard polling case
                bTimerExpired = (s_nStatusTimerCount >= m_appData.RegularPollInterval);
            }

            //	disable updates if a full screen app is running, unless no status
            //	has been obtained yet, or while checks are paused
            //
            if (bTimerExpired)
            {
                bTimerExpired = false;
                s_nStatusTimerCount = 0;
                // While no status has been obtained yet, a full screen app does not hold back the
                // first check; a pause always does.
                if ((!m_bInitialStatusObtained || !WindowManagement.IsFullscreenAppRunning()) && !m_bPauseStatusChecks)
                {
                    CheckStatus(m_bForceUpdate, m_bForceOnTop);
                }
                else
                {
                    KillPopup();
                    WindowManagement.OptimizeMemory();
                }
                // Force flags are cleared whether or not the check ran, so a forced refresh is
                // dropped when it falls in a pause or behind a full screen app.
                m_bForceUpdate = false;
                m_bForceOnTop = false;
            }

            // The mutex is held until the timer restarts, so a PauseStatusChecks or
            // ResumeStatusChecks call cannot interleave with a tick.
            ResetStatusTimer();
            s_mutexStatus.ReleaseMutex();
            timerStatus.Start();
        }

        private void ResetStatusTimer()
        {
            timerStatus.Interval = FormMain.c_nConflictIconBlinkRate;
        }

        private void PauseStatusChecks()
        {
            s_mutexStatus.WaitOne();

            //  Guarantees no status checks happen while paused.  OK to keep
            //  flags set from before during the pause.  Popups are
            //  also shutdown if they are being shown.
            //
            m_bPauseStatusChecks = true;
            KillPopup();

            s_mutexStatus.ReleaseMutex();
        }

        private void ResumeStatusChecks()
        {
            //  Guarantee semantics for the check timer, namely that
            //  only one is running at a time.
            s_mutexStatus.WaitOne();

            // Stopping first keeps a tick from starting before the interval is reset, since
            // changing the interval on a running timer does not restart it.
            timerStatus.Stop();

            m_bPauseStatusChecks = false;

            //  Restart the status timer.  The polling counters tested in
            //  timerStatus_Tick() decide when the next check occurs.
            //
            ResetStatusTimer();
            timerStatus.Start();

            s_mutexStatus.ReleaseMutex();
        }



        private void timerConflict_Tick(object sender, EventArgs e)
        {
            bool bRecursive = false;

            //  This is the blink timer that shows conflicts.
            //  Reset on interval.
            //
            timerConflict.Stop();

            //  Prevent a state change while changing the icon.
            //
            s_mutexStatus.WaitOne();

            // Blinking stops by itself once conflicts clear, because the timer is restarted only
            // while conflicts exist.
            if (!s_schedule.ConflictsExist)
            {
                //  Leave the icon in the plain state and stop blinking.
                //
                ShowStatusIcon(m_eState, false);
                m_bConflictShown = false;
                bRecursive = false;
            }
            else
            {
                ShowStatusIcon(m_eState, m_bConflictShown);
                // Toggling after drawing makes the icon alternate between the conflict and plain
                // images on each tick.
                m_bConflictShown = !m_bConflictShown;
                bRecursive = true;
            }

            // The timer is restarted after the mutex is released so the next tick never waits on a
            // lock held by this one.
            s_mutexStatus.ReleaseMutex();

            if (bRecursive)
            {
                this.timerConflict.Start();
            }
        }


        private void timerHover_Tick(object sender, EventArgs e)
        {
            timerHover.Stop();
            if (m_formPopup != null)
            {
                m_formPopup.RequestFadeResume();
                return;
            }
            KillPopup();
        }


        private void CheckStatus(bool bForceUpdate, bool bForceOnTop)
        {
            bool bStatusStateChanged = false;
            bool bConflictsExist = false;
            bool bTimeout = false;
            enumCheckStatusProgress eProgress = enumCheckStatusProgress.Starting_CheckStatus;

            try
            {
                //  Data gathering.  Retrieval of the schedule follows:
                //  1. Launch the schedule update thread if needed
                //  2. Request a schedule update by signalling the update event
                //  3. Wait for the schedule updated event, with a timeout
                //  4. Check for timeout or update error
                //  5. Continue status checks and update or show error
                //
                //  If a timeout occurs, then the schedule update thread is
                //  shutdown and restarted on the next check.
                //
                eProgress = enumCheckStatusProgress.Updating_Schedule;

                if (s_threadUpdateSchedule == null)
                {
                    s_threadUpdateSchedule = new Thread
                                           (
                                               new ThreadStart(TaskUpdateSchedule)
                                           );
                    s_threadUpdateSchedule.Start();
                }

                // The update thread resets this event after waking, so each Set requests exactly
                // one schedule update.
                s_eventUpdateSchedule.Set();

                //  Time-out must be the collective timeout for fetching the schedule,
                //  plus a moderate safety factor.
                //
                int iDataAquisitionTimeout = (
                                            m_appData.WebServerTimeoutSecs * FormMain.c_nConflictIconBlinkRate +
                                            FormMain.c_nInitialStatusInterval
                                         );

                // The event is reset after the wait so that a late signal from an aborted or slow
                // update cannot satisfy the next wait early.
                bTimeout = (s_eventScheduleUpdated.WaitOne(iDataAquisitionTimeout) != true);

                s_eventScheduleUpdated.Reset();

                if (bTimeout)
                {
                    throw new Exception
                    (
                        "Timeout [" + WebSchedule.s_sProgress + " - " +
                        WebSchedule.s_eProgress.ToString() + "]"
                    );
                }

                if (s_bUpdateError)
                {
                    throw new Exception
                    (
                        "[" + WebSchedule.s_sProgress + " - " +
                        WebSchedule.s_eProgress.ToString() + "]"
                    );
                }

                m_nErrorCount = 0;
                m_bInitialStatusObtained = true;
                // The changed flag is copied now, because the update thread may overwrite it while
                // the popup decision is made.
                bool bScheduleChanged = s_bScheduleChanged;

                //  Status checks
                //
                eProgress = enumCheckStatusProgress.Determining_Sage_State;

                bStatusStateChanged = UpdateSageState(true);

                eProgress = enumCheckStatusProgress.Updating_Tooltip;
                UpdateTooltipStatus();

                eProgress = enumCheckStatusProgress.Updating_Icon;

                //
                //  The only trigger on display pulsing is whether conflicts exist.
                //
                bConflictsExist = s_schedule.ConflictsExist;

                // Comparing with m_bConflictShown also redraws when conflicts appear or clear
                // between blinks, even if the state did not change.
                if (bStatusStateChanged || bForceUpdate || bConflictsExist != m_bConflictShown)
                {
                    ShowStatusIcon(m_eState, bConflictsExist);

                    //   Start or Restart the flash cycle here 
                    if (bConflictsExist)
                    {
                        //  Set the timer interval long enough to allow displaying the conflict on,
                        //  then calls back to turning it off.  By handling m_bConflictShown and
                        //  the display in the tick timer, the on-cycle is guaranteed to match the
                        //  current state of conflicts.
                        //
                        timerConflict.Interval = FormMain.c_nConflictIconBlinkRate;
                        timerConflict.Start();
                    }

                    // Power options follow the schedule state only; in the error state the
                    // previous sleep and shutdown settings are kept.
                    if (m_eState != enumSageStates.Error)
                    {
                        ApplyPowerOptions();
                    }
                }

                eProgress = enumCheckStatusProgress.Updating_Popup;
                if ((bScheduleChanged && m_appData.ShowPopupOnScheduleChange) ||
                    (bStatusStateChanged && m_appData.ShowPopupOnStateChange) ||
                    bForceUpdate
                   )
                {
                    m_sPopupTitle  = "Recording Schedule:";

                    if (s_schedule.ConflictsExist)
                    {
                        m_sPopupTitle += "   !! " + s_schedule.NumConflicts.ToString() + " Conflicts Exist !!";
                    }

                    if (!m_bPauseStatusChecks)
                    {
                        ShowPopup(m_sPopupTitle, bForceOnTop);
                    }
                }
            }
            catch (Exception exc)
            {
                // After a timeout the thread is aborted and the events are reset; the next check
                // starts a new thread.
                if (bTimeout)
                {
                    //  Recover from the timeout condition by stopping the
                    //  thread, then allow the error handler to complete.
                    //
                    this.KillScheduleUpdateThread();
                    this.KillPopup();
                }
                UpdateSageState(false);

                string sError = "Error " + eProgress.ToString() + ": " + exc.Message;
                ShowError(sError);

                // Errors before the first successful status are not counted, so alerts start only
                // after the server has worked once.
                if (m_bInitialStatusObtained)
                {
                    m_nErrorCount++;
                }

                // An alert needs two counted errors in a row, since a success sets the count back
                // to zero; the count is then cleared so a repeat alert needs two more.
                if (m_nErrorCount >= 2)
                {
                    m_nErrorCount = 0;

                    string sErrorFull = "SageTray has experienced a system error." + "\r\n" +
                                        "This may indicate a problem with SageTV." + "\r\n" +
                                        "Error description:" + "\r\n" +
                                        sError;

                    // The balloon and the error e-mail are each sent once per error period; both
                    // flags are cleared in the finally block when a later check leaves the error
                    // state.
                    if (!m_bBalloonTipShown)
                    {
                        m_bBalloonTipShown = true;
                        this.ShowBalloonTipError
                        (
                            "Update Error",
                            sErrorFull
                        );
                    }
                    //  email to send or not ...
                    if (m_appData.EmailSystemError && !m_bErrorEmailSent)
                    {
                        m_bErrorEmailSent = true;
                        SendMail(m_appData.EmailSubject + " (ERROR)", sErrorFull);
                    }
                }
            }
            finally
            {
                //  Cleanup UI elements
                if (m_eState != enumSageStates.Error)
                {
                    if (m_bBalloonTipShown)
                    {
                        m_bBalloonTipShown = false;
                        CloseBalloonTip();
                    }

                    // A recovery e-mail goes out only when an error e-mail was sent before, so
                    // each error e-mail is matched by one recovery e-mail.
                    if (m_bErrorEmailSent)
                    {
                        m_bErrorEmailSent = false;
                        SendMail(m_appData.EmailSubject + " (ERROR OK)",
                        "SageTray has recovered from the last reported system error and is now operating normally.");
                    }
                }

                // The conflict e-mail is sent once while conflicts last; the flag is cleared only
                // after a check finds no conflicts, which re-arms it.
                if (bConflictsExist && m_appData.EmailScheduleConflict && !m_bConflictEmailSent)
                {
                    //  This message delivers a complete list of conflicts found in the
                    //  schedule.
                    //
                    string sConflicts = "";
                    foreach (string s in s_schedule.ScheduleConflicts)
                        sConflicts += s + "\r\n";
                    m_bConflictEmailSent = true;
                    this.SendMail
                    (
                        m_appData.EmailSubject + " (CONFLICTS)",
                        "Conflicts have been detected in your SageTV schedule:\r\n" + sConflicts
                    );
                }
                else if (m_bConflictEmailSent && bConflictsExist != true && m_eState != enumSageStates.Error)
                {
                    m_bConflictEmailSent = false;
                }
            }
        }

        private void CheckPowerEventFlags()
        {
            //  WakeUpTimer fires this event.  This time should be after
            //  coming up enough to run the status checks.
            if (m_bShowWakeupReason)
            {
                m_bShowWakeupReason = false;
                ShowWakeupReason();
            }

            if (m_bRestoreStartupProcesses)
            {
                // Each flag is cleared before its action runs, so an action that fails is not
                // tried again on every tick.
                m_bRestoreStartupProcesses = false;
                if (m_appData.ReloadStartupApps)
                {
                    Runtime.SpawnThreadToRestoreStartupProcesses();
                }
                else
                {
                    Runtime.SpawnThreadToRestoreSageTv();
                }
            }

            if (m_bShowShutdownPreventedReason)
            {
                m_bShowShutdownPreventedReason = false;
                ShowShutdownPreventedReason();
            }

            if (m_bShowSleepPreventedReason)
            {
                m_bShowSleepPreventedReason = false;
                ShowSleepPreventedReason();
            }
        }

        private void ShowError(string sError)
        {
            m_eState = enumSageStates.Error;

            if (s_schedule != null)
            {
                ShowStatusIcon(m_eState, s_schedule.ConflictsExist);
            }

            //  Hard truncate this string.  If it is an exception, it may be quite long.  This
            //  is the tool tip shown when you hover the icon.
            //
            if (sError.Length > 63)
            {
                sError = sError.Substring(0, 63);
            }

            this.m_sTooltipStatus = sError;
            this.notifyIcon1.Text = m_sTooltipStatus;
        }

        private void ShowBalloonTipError(string sTitle, string sError)
        {
            //  This call closes any old one, so don't worry about preventing
            //  two errors from stacking.  You won't get two.
            //
            notifyIcon1.ShowBalloonTip
            (
                FormMain.c_nConflictIconBlinkRate,
                sTitle,
                sError,
                ToolTipIcon.Error
            );
        }

        private void CloseBalloonTip()
        {
            //  The balloon tip goes away when you toggle
            //  visiblity.
            //
            notifyIcon1.Visible = false; 
            notifyIcon1.Visible = true;
        }

        private bool UpdateSageState(bool bStatusUpdateOk)
        {
            bool bStatusStateChanged = false;

            if (!bStatusUpdateOk)
            {
                //  Error state supercedes all others.  Initial value of m_eLastState is Error.
                //
                if (m_eState != enumSageStates.Error)
                {
                    bStatusStateChanged = true;
                }

                m_eState = enumSageStates.Error;
            }
            else
            {
                //  The recording or playing states take precedence, since
                //  they are "current actions" and of interest to the user as
                //  relevant action taking place "at this moment".
                //
                //  Set playing or recording state
                //
                if (m_eState == enumSageStates.Error)
                {
                    bStatusStateChanged = true;
                }

                // Precedence is playing or recording, then pending, then idle; when both play and
                // record, the icon preference decides, and Playing is the default.
                if (s_schedule.IsCurrentlyPlaying && s_schedule.IsCurrentlyRecording)
                {
                    // Some users might prefer to see the
                    // playing status over recording, despite
                    // the potential for failing a current recording
                    //
                    switch (m_appData.IconPreference)
                    {
                    case enumIconPreference.Recording:
                        m_eState = enumSageStates.Recording;
                        break;

                    case enumIconPreference.Playing:
                    default:
                        m_eState = enumSageStates.Playing;
                        break;
                    }
                }
                else if (s_schedule.IsCurrentlyPlaying)
                {
                    m_eState = enumSageStates.Playing;
                }
                else if (s_schedule.IsCurrentlyRecording)
                {
                    m_eState = enumSageStates.Recording;
                }
                else if (s_schedule.RecordingsPending)
                {
                    m_eState = enumSageStates.Pending;
                }
                else
                {
                    m_eState = enumSageStates.Idle;
                }
            }

            //  Detect a change in state to trigger popup
            if (m_eState != m_eLastState)
            {
                bStatusStateChanged = true;
            }

            //
            //  State change triggers a popup ...
            //
            m_eLastState = m_eState;

            return bStatusStateChanged;
        }

        private void UpdateTooltipStatus()
        {
            switch (m_eState)
            {
            // The error state empties the tooltip status here; ShowError writes its own text after
            // the exception.
            case enumSageStates.Error:
                m_sTooltipStatus = "";
                break;

            case enumSageStates.Idle:
                m_sTooltipStatus = s_schedule.NumScheduled.ToString() +
                                 " recordings are scheduled." + "\r\n" +
                                 "Click to view schedule.";
                break;

            case enumSageStates.Playing:
                m_sTooltipStatus = s_schedule.NumPlaying.ToString() +
                                 " shows are playing." + "\r\n" +
                                 "Click to view schedule.";
                break;

            case enumSageStates.Pending:
                m_sTooltipStatus = s_schedule.NumPending.ToString() +
                                 " recordings within " + m_appData.WarningMinutes.ToString() +
                                 " minutes." + "\r\n" +
                                 "Click to view schedule.";
                break;

            case enumSageStates.Recording:
                m_sTooltipStatus = s_schedule.NumRecording.ToString() +
                                 " recordings are in process." + "\r\n" +
                                 "Click to view schedule.";
               break;
            }

            if (m_sTooltipStatus.Length > c_nMaxTooltipLength)
            {
                m_sTooltipStatus = m_sTooltipStatus.Substring(0, c_nMaxTooltipLength);
            }

            if (notifyIcon1.Text != m_sTooltipStatus)
            {
                notifyIcon1.Text = m_sTooltipStatus;
            }
        }

        private void KillScheduleUpdateThread()
        {
            if (s_threadUpdateSchedule != null)
            {
                s_threadUpdateSchedule.Abort();
                s_threadUpdateSchedule = null;
            }

            // Both events are reset so a new thread does not start with a stale request or reply.
            s_eventUpdateSchedule.Reset();
            s_eventScheduleUpdated.Reset();
        }


        //
        //  This is the execution function for the schedule update thread.  It runs
        //  on its own thread so that if any of the network functions called in
        //  loading the schedule time out, the program continues to be responsive.
        //
        //  If an update takes longer than the web server timeout, the loop ends
        //  and the thread finishes.
        //
        public static void TaskUpdateSchedule()
        {
            // These settings are copied once when the thread starts, so they take effect only
            // after the thread is restarted.
            bool bLoginRequired = m_appData.LoginRequired;
            bool bSsl = m_appData.UseSsl;
            string sUser = m_appData.WebServerUsername;
            string sPassword = m_appData.WebServerPassword;
            int nWarningMinutes = m_appData.WarningMinutes;
            DateTime startTime = new DateTime();
            DateTime endTime = new DateTime();
            // Despite its name, this flag keeps the loop running while it is true; it turns false
            // only when an update exceeds the timeout.
            bool exitTaskId = true;
            bool bUpdateFailure = false;

            while (exitTaskId)
            {
                try
                {
                    //  Wait for an update request.
                    s_eventUpdateSchedule.WaitOne();
                    s_eventUpdateSchedule.Reset();

                    startTime = DateTime.Now;
                    // The shared schedule is written on this thread while the UI thread reads it
                    // after the updated event, so the UI may read it only after that wait
                    // succeeds.
                    s_bScheduleChanged = s_schedule.Update
                                    (
                                        bLoginRequired, bSsl,
                                        sUser, sPassword,
                                        nWarningMinutes
                                    );

                    bUpdateFailure = false;
               }
                catch (Exception exc)
                {
                    // Only the last error message is kept; CheckStatus reports progress from
                    // WebSchedule rather than this text.
                    s_sUpdateError = exc.Message;
                    bUpdateFailure = true;
                }

                finally
                {
                    endTime = DateTime.Now;
                    // Only the time of day is compared, so an update that spans midnight gives a
                    // negative span and is treated as finishing in time.
                    TimeSpan timeUpdating = (endTime.TimeOfDay - startTime.TimeOfDay);
                    int nSI = (int)timeUpdating.TotalSeconds;

                    // An update that runs as long as the web server timeout ends this loop and the
                    // thread without signalling; CheckStatus then times out, aborts the thread and
                    // starts a new one on the next check.
                    if (nSI < m_appData.WebServerTimeoutSecs)
                    {
                        // The error flag is published before the event is set, so the waiting
                        // thread always sees the flag for this update.
                        s_bUpdateError = bUpdateFailure;
                        s_eventScheduleUpdated.Set();
                    }
                    else
                    {
                        exitTaskId = false;
                    }
                }
            }
        }

        private void ShowPopup(string sTitle, bool bForceOnTop)
        {
            //  Preps the list of entries in the schedule object into 
            //  grid entries for the popup class, which does the display.
            //
            UpdatePopupData();

            //  Hide popups if necessary, while remembering their state - they may
            //  reset the Stay on Top function, which we should preserve.
            if (m_formPopup != null)
            {
                // A focused popup is kept on top when it is rebuilt, so a popup the user is using
                // does not fall behind other windows.
                if (m_formPopup.Focused)
                {
                    //  Add in focused condition to status popup stay on top semantics
                    bForceOnTop = true;
                }

                if (!m_formPopup.IsDisposed)
                {
                    m_formPopup.RequestHide();
                }
            }

            // A popup the user closed is disposed, so a new one takes its place.
            if (m_formPopup == null || m_formPopup.IsDisposed)
            {
                m_formPopup = new FormGridPopup(this);
            }

            m_formPopup.FontSize = m_appData.PopupFontSize;
            m_formPopup.PopulateData(new ReadOnlyCollection<GridEntry>(s_listGridEntries));

            //  Show or hide channel column
            m_formPopup.HideChannelColumn(!m_appData.IncludeChannel);

            m_formPopup.ShowPopup(
                sTitle,
                m_appData.MaxRowsDisplayed,
                m_appData.PopupDuration,
                m_appData.PopupOpacity,
                m_appData.PopupXmargin,
                m_appData.PopupYmargin,
                bForceOnTop || m_appData.PopupShowOnTop
            );

            // The shared list is cleared after each display, because UpdatePopupData appends to it
            // every cycle.
            s_listGridEntries.Clear();
            return;
        }

        private bool UpdatePopupData()
        {
            bool bDataChanged = false;
            string sKeyCheckForChanges = "";

            //
            //  Popup is created after the schedule is updated.
            //  s_listGridEntries is shared and reset every cycle
            //
            foreach (ScheduleEntry entry in s_schedule.PlayingEntries)
            {
                for (int nAiring = 0; nAiring < entry.Count; nAiring++)
                {
                    GridEntry gridEntry = ConvertEntryAiringToGridEntry(entry, nAiring);
                    s_listGridEntries.Add(gridEntry);
                    sKeyCheckForChanges += gridEntry.SageId;
                }
            }

            int i = 1;
            foreach (ScheduleEntry entry in s_schedule.RecordingEntries)
            {
                for (int nAiring = 0; nAiring < entry.Count; nAiring++)
                {
                    GridEntry gridEntry = ConvertEntryAiringToGridEntry(entry, nAiring);
                    // Recording rows get a running number, 1, 2, 3 and so on, across all recording
                    // airings, in schedule order before sorting.
                    gridEntry.StateText += (i++).ToString();

                    s_listGridEntries.Add(gridEntry);
                    sKeyCheckForChanges += gridEntry.SageId;
                }
            }

            foreach (ScheduleEntry entry in s_schedule.ScheduledEntries)
            {
                for (int nAiring = 0; nAiring < entry.Count; nAiring++)
                {
                    GridEntry gridEntry = ConvertEntryAiringToGridEntry(entry, nAiring);
                    s_listGridEntries.Add(gridEntry);
                    sKeyCheckForChanges += gridEntry.SageId;
                }
            }
            
            // The change key does not include recorded rows; they are added to the key after the
            // comparison.
            bDataChanged = (sKeyCheckForChanges != m_sPopupDataShown);
            m_sPopupDataShown = sKeyCheckForChanges;
 
            //  Show by start time.
            s_listGridEntries.Sort
            (
                delegate(GridEntry e1, GridEntry e2)
                {
                    //  Chronological order, earliest to latest
                    return e1.StartTime.CompareTo(e2.StartTime);
                }
            );

            if (m_appData.ShowRecorded)
            {
                List<GridEntry> listGridEntriesRecorded = new List<GridEntry>();

                //  Recorded preference - count limit determines how many of the items made
                //  from this state are added.
                //
                int nMaxRecordedRows = m_appData.MaxRecordedRows;
                // A limit of zero means no limit; the count of recorded entries is used, and with
                // none the loop below never runs.
                if (nMaxRecordedRows == 0) nMaxRecordedRows = s_schedule.RecordedEntries.Count;
                foreach (ScheduleEntry entry in s_schedule.RecordedEntries)
                {
                    for (int nAiring = 0; nAiring < entry.Count; nAiring++)
                    {
                        GridEntry gridEntry = ConvertEntryAiringToGridEntry(entry, nAiring);
                        listGridEntriesRecorded.Add(gridEntry);
                    }
                }
 
                //  Show by start time.
                listGridEntriesRecorded.Sort
                (
                    delegate(GridEntry e1, GridEntry e2)
                    {
                        //  Reverse chronological order
                        return e2.StartTime.CompareTo(e1.StartTime);
                    }
                );

                foreach (GridEntry gridEntry in listGridEntriesRecorded)
                {
                    s_listGridEntries.Add(gridEntry);
                    sKeyCheckForChanges += gridEntry.SageId;

                    //  Only the first values will be taken from the front of the list
                    if (--nMaxRecordedRows <= 0) break;
                }
            }

            // Entries are cleared after they are turned into rows, so each schedule update adds
            // rows only once.
            s_schedule.ClearEntries();
            return bDataChanged;
        }

        private GridEntry ConvertEntryAiringToGridEntry(ScheduleEntry entry, int nAiringIndex)
        {
            //  Builds the grid row for one airing of a schedule entry.
            //
            string sMetaState;
            string sMetaTime;
            string sAction = "";
            string sMetaRef;

            EntryAiring airing = (EntryAiring)entry.Airings[nAiringIndex];

            switch (airing.State)
            {
            case enumSageStates.Error:
                sMetaState = "!";
                break;

            case enumSageStates.Idle:
            default:
                sMetaState = "";
                break;

            case enumSageStates.Pending:
                sMetaState = "+";
                break;

            case enumSageStates.Playing:
                sMetaState = ">";
                break;

            case enumSageStates.Recording:
                sMetaState = "#";
                // A tuner number of -1 means none is known, so no number follows the marker.
                if (entry.TunerNumber != -1)
                {
                    sMetaState += entry.TunerNumber.ToString();
                }
                break;

            case enumSageStates.Recorded:
                sMetaState = "-";

                //  The times might be wrong except in this instance - so fix the entry here.
                if (airing.State == enumSageStates.Recorded)
                {
                    // For recorded airings the media times replace the scheduled times. Worked
                    // example: a media duration of 1800 seconds gives a stop time 30 minutes after
                    // the media start.
                    airing.StartTime = airing.MediaStartTime;
                    airing.Duration = airing.MediaDuration;
                    airing.StopTime = airing.StartTime.AddSeconds(airing.Duration);
                }
                break;
            }

            if (airing.State == enumSageStates.Playing)
            {
                // The duration is in seconds and integer division drops the remainder, so 5399
                // seconds shows as 89 mins.
                sMetaTime = "[Now Playing, " + (airing.Duration/60).ToString() + " mins]";

                sMetaRef = entry.Title;  // Avoid padding for 0-length items
                if (m_appData.IncludeEpisode)
                {
                    if (!String.IsNullOrEmpty(entry.Episode))
                    {
                        string sPadded = " - \"" + entry.Episode + "\"  ";
                        sMetaRef += sPadded;
                    }
                }
                else
                {
                    sMetaRef += "  ";
                }
            }
            else
            {
                //  All other times, the reference text following the state/metadata
                //  must be composed from the schedule.
                //
                DateTime now = DateTime.Now;
                TimeSpan span = (airing.StartTime - now);

                string sMetaTimeDate = ScheduleEntry.c_sMonths[airing.StartTime.Month - 1] +
                                       " " + airing.StartTime.Day.ToString();
                if (airing.State != enumSageStates.Recorded)
                {

                    // A start time in the past gives a negative span, so such airings are labelled
                    // as recording.
                    if (span.TotalDays < 0)
                    {
                        //  Airings that have already started are labelled as recording.
                        //
                        sMetaTimeDate = "Recording";
                    }
                    else
                    {
                        //  Airings later today show "Today", airings within a week
                        //  show the day of the week.
                        //
                        if ((span.TotalDays < 1.0) && (now.Day == airing.StartTime.Day))
                        {
                            sMetaTimeDate = "Today";
                        }
                        else if ((span.TotalDays <= 7.0))
                        {
                            sMetaTimeDate = airing.StartTime.DayOfWeek.ToString();
                        }
                    }
                }

                sMetaTime = "[" +
                    sMetaTimeDate + ", " +
                    airing.StartTime.ToShortTimeString();
                if (m_appData.IncludeEndTime)
                {
                    sMetaTime += " - " + airing.StopTime.ToShortTimeString();
                }
                sMetaTime += "]";

                if (m_appData.IncludeChannel)
                {
                    sAction += "Ch " + airing.ChannelNum;
                }

                sMetaRef = entry.Title;  // Avoid padding for 0-length items
                if (m_appData.IncludeEpisode)
                {
                    if (!String.IsNullOrEmpty(entry.Episode))
                    {
                        string sPadded = " - \"" + entry.Episode + "\"  ";
                        sMetaRef += sPadded;
                    }
                }
                else
                {
                    sMetaRef += "  ";
                }
            }

            return new GridEntry
            (
                airing.SageId,
                airing.StartTime,
                sMetaState,
                sMetaTime,
                sAction,
                sMetaRef,
                GridEntry.enumActions.ShowDetail
            );
        }

        private void KillPopup()
        {
            //  Stop the popup if it is showing.  Calling .Close() and then .Dispose()
            //  releases the popup form completely.
            if (m_formPopup != null)
            {
                // The form may already be disposed, for example when the user closed it, so Close
                // and Dispose run only on a live form; the reference is cleared in both cases.
                if (!m_formPopup.IsDisposed)
                {
                    m_formPopup.RequestHide(); 
                    m_formPopup.Close();       
                    m_formPopup.Dispose();
                }
                m_formPopup = null;
            }
        }

        #endregion
    }



}
