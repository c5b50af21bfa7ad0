/*
 * Handles the tray icon's context menu, the settings form and the update check for the SageTray
 * form. Menu handlers launch SageTV programs or open web pages built from m_appData, taking
 * s_mutexStatus around shared state that RestartStatusChecks and the refresh handler also change.
 * The settings form is filled by LoadFormData and its per-tab loaders, then read back by
 * SaveFormData into m_appData and written through PersistentAppData. After a save,
 * RestartStatusChecks resets state and the status timer. The update check runs on a background
 * thread: TaskCheckNewVersion calls GetDownloadVersion, which starts a second thread running
 * TaskGetDownloadVersion and waits on s_eventGotDownloadVersion for the version parsed from the
 * download page.
 */
using System;
using System.Text;
using System.Net;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using IWshRuntimeLibrary;



namespace SageTray
{
    public partial class FormMain : Form
    {
    //******************************************/
    //**** 3. INTERACTION WITH SAGETV
    //******************************************/
    //***********************/
    //*** 3.1   RIGHT CLICK MENU ITEMS
    //***********************/
    #region Menu Items
    private void CreateContextMenu()
    {
        // Checks the submenu item that matches the saved launch page, and any value outside the
        // four named cases falls to Home. It only sets one item to checked and clears none of the
        // others.
        switch (m_appData.WebServerLaunchPage)
        {
            case enumWebLaunchOptions.Schedule:
                scheduleToolStripMenuItem.Checked = true;
                break;
            case enumWebLaunchOptions.Favorites:
                favoritesToolStripMenuItem.Checked = true;
                break;
            case enumWebLaunchOptions.Guide:
                guideToolStripMenuItem.Checked = true;
                break;
            case enumWebLaunchOptions.Conflicts:
                conflictsToolStripMenuItem.Checked = true;
                break;
            default:
                homeToolStripMenuItem.Checked = true;
                break;
        }
    }


    /// <summary>
    /// The menu's VisibleChanged event serves as the open and close signal. Checks pause while the
    /// menu shows. When the menu hides, they resume only if the settings form is hidden, because
    /// configureSageTrayToolStripMenuItem_Click pauses checks for as long as that form is open.
    /// </summary>
    private void contextMenuStrip1_VisibleChanged(object sender, EventArgs e)
    {
        // workaround to determine when context menu is opening
        #region ContextMenuStrip open pause timer
        if (contextMenuStrip1.Visible)
            this.PauseStatusChecks();
        else if (!this.Visible)
            this.ResumeStatusChecks();
        #endregion
    }
    private void refreshStatusToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Takes the same mutex as OpenSageWebPage and RestartStatusChecks, so these flags and the
        // timer are not changed while those methods run.
        s_mutexStatus.WaitOne();

        m_bForceOnTop = true; // handle case where window was previously closed and lost its TopMost property
        m_bForceUpdate = true;
        // Clearing the pause flag lets a manual refresh go ahead even after the menu or settings
        // form paused checks.
        m_bPauseStatusChecks = false;
        timerStatus.Interval = c_nInitialStatusInterval; // reset interval in state != Error mode
        timerStatus.Start();

        s_mutexStatus.ReleaseMutex();
    }
    private void closeSageTrayToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // control only flow, no fail case
        m_bExitIntended = true;
        // m_bExitIntended is set before Close, so it already reads true when the form's closing
        // sequence runs.
        this.Close();

    }

    private void configureSageTrayToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Checks stay paused while the form is up. Apply calls RestartStatusChecks, which clears
        // the pause, and hiding the context menu does not resume checks while the form is visible.
        PauseStatusChecks();

        // setup data
        LoadFormData(m_appData);

        // bring to top if visible, show if already hidden
        WindowManagement.ShowWindowWithFocus(Handle); // even if minimized already
        // A hidden form is made visible and WindowState is then forced to Normal, so a minimized
        // form is restored as well.
        if (!this.Visible)
        {
            this.Visible = true;
        }
        this.WindowState = FormWindowState.Normal;
    }
    private void launchSageTvToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Any failure, such as a missing SageTv.exe, is swallowed before Close is reached, so
        // SageTray keeps running.
        try
        {
            // close popup before smoothest transition to SageTV
            this.Visible = false;
            // m_sSagePath is joined directly with the relative executable path, so it needs a
            // trailing path separator.
            WindowManagement.ShowWindowWithFocus(Handle); // even if minimized already

            // launch new SageTV instance
            Process oSageOther = Process.Start(m_sSagePath + "SageTV\\SageTv.exe");
            WindowManagement.GiveProcessFocus(oSageOther); // Sage doesn't pop to front on launch

            // exit SageTray
            Close();

        }
        catch
        {
            // control only flow, no failure case
        }
    }

    private void checkForUpdateToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Manual checks pass false, so TaskCheckNewVersion also reports when the installed version
        // is current.
        CheckForUpdate(false);
    }
    private void CheckForUpdate(bool bStartupCheck)
    {
        // Stored in a static field because TaskCheckNewVersion reads it on its own thread. A
        // startup check (true) suppresses the "latest version" message but still shows the error
        // and upgrade prompts.
        s_bCheckNewVersionOnStartup = bStartupCheck;

        // feedback to user we are doing last request
        notifyIcon1.Text = "Checking for update...";

        // check for new version
        try
        {
            // kill download thread while loop if it is still going from previous check version
            #region Abort any previous check version (s_threadGetDownloadVersion) thread still running
            if (s_threadGetDownloadVersion != null)
            {
                // Abort raises ThreadAbortException in the fetch thread, and nulling the field
                // lets GetDownloadVersion start a fresh one.
                s_threadGetDownloadVersion.Abort();
                s_threadGetDownloadVersion = null;
            }
            #endregion // Abort any previous check version (s_threadGetDownloadVersion) thread still running

            // kill version check while loop if it is still going from previous check version
            #region Abort any previous check new version thread (s_threadCheckNewVersion) still running
            if (s_threadCheckNewVersion != null)
            {
                // An earlier check that is still waiting on its download or dialog is stopped, so
                // two checks do not run side by side.
                s_threadCheckNewVersion.Abort();
                s_threadCheckNewVersion = null;
            }
            #endregion // Abort any previous check new version thread (s_threadCheckNewVersion) still running

            #region Start download version thread and wait for a response
            if (s_threadCheckNewVersion == null)
            {
                s_threadCheckNewVersion = null;
                // The check runs off the UI thread because GetDownloadVersion blocks for up to the
                // update timeout.
                s_threadCheckNewVersion = new Thread(new ThreadStart(TaskCheckNewVersion));
                s_threadCheckNewVersion.Start();
            }
            #endregion // Start download version thread and wait for a response

        }
        catch (Exception exc)
        {
            // failure case:  just leave running old version
            string sError = exc.Message;
        }
    }

    private void launchSageServiceToolStripMenuItem_Click(object sender, EventArgs e)
    {
        try
        {
            // RelativePathToServiceControl is appended to m_sSagePath as is, and a failed start is
            // swallowed.
            Process oSage = Process.Start(m_sSagePath + m_appData.RelativePathToServiceControl);
            WindowManagement.GiveProcessFocus(oSage); // Sage doesn't pop to front on launch
        }
        catch
        {
            // control only flow, no failure case
        }

    }
    private void launchSageWebToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // The first checked item in this order wins. When none is checked, Home is checked and
        // used, so the menu and the saved setting agree.
        if (homeToolStripMenuItem.Checked)
            m_appData.WebServerLaunchPage = enumWebLaunchOptions.Home;
        else if (scheduleToolStripMenuItem.Checked)
            m_appData.WebServerLaunchPage = enumWebLaunchOptions.Schedule;
        else if (favoritesToolStripMenuItem.Checked)
            m_appData.WebServerLaunchPage = enumWebLaunchOptions.Favorites;
        else if (guideToolStripMenuItem.Checked)
            m_appData.WebServerLaunchPage = enumWebLaunchOptions.Guide;
        else if (conflictsToolStripMenuItem.Checked)
            m_appData.WebServerLaunchPage = enumWebLaunchOptions.Conflicts;
        else
        {
            homeToolStripMenuItem.Checked = true;
            m_appData.WebServerLaunchPage = enumWebLaunchOptions.Home;
        }
        // Passing true saves the choice through PersistentAppData before the page opens.
        OpenSageWebPage(m_appData.WebServerLaunchPage, true);
    }
    private void homeToolStripMenuItem_Click(object sender, EventArgs e)
    {
        // Each submenu handler clears every check, checks its own item and opens its page, saving
        // it as the new default launch page.
        ClearAllWebLaunchChecks();
        homeToolStripMenuItem.Checked = true;
        OpenSageWebPage(enumWebLaunchOptions.Home, true);
    }
    private void scheduleToolStripMenuItem_Click(object sender, EventArgs e)
    {
        ClearAllWebLaunchChecks();
        scheduleToolStripMenuItem.Checked = true;
        OpenSageWebPage(enumWebLaunchOptions.Schedule, true);
    }
    private void favoritesToolStripMenuItem_Click(object sender, EventArgs e)
    {
        ClearAllWebLaunchChecks();
        favoritesToolStripMenuItem.Checked = true;
        OpenSageWebPage(enumWebLaunchOptions.Favorites, true);
    }
    private void guideToolStripMenuItem_Click(object sender, EventArgs e)
    {
        ClearAllWebLaunchChecks();
        guideToolStripMenuItem.Checked = true;
        OpenSageWebPage(enumWebLaunchOptions.Guide, true);
    }
    private void conflictsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        ClearAllWebLaunchChecks();
        conflictsToolStripMenuItem.Checked = true;
        OpenSageWebPage(enumWebLaunchOptions.Conflicts, true);
    }
    private void ClearAllWebLaunchChecks()
    {
        // foreach casts every entry, so the dropdown must hold only ToolStripMenuItem items.
        foreach (ToolStripMenuItem item in launchSageWebToolStripMenuItem.DropDown.Items)
            item.Checked = false;
    }
    public void OpenSageWebPage(enumWebLaunchOptions eOption, bool bPersistent)
    {
        // The mutex is held across the save and the browser launch. The finally block releases it
        // even when OpenWebPage throws, and the empty catch drops that exception.
        s_mutexStatus.WaitOne();

        if (bPersistent)
        {
            // Only persistent opens change the saved launch page, and m_appData is updated before
            // it is handed to PersistentAppData.
            m_appData.WebServerLaunchPage = eOption;
            PersistentAppData = m_appData;
        }

        string sPath = "";
        // Maps the option to its configured relative path, and unknown values open the home path.
        switch (eOption)
        {
            case enumWebLaunchOptions.Schedule:
                sPath = m_appData.WebServerSchedulePath;
                break;
            case enumWebLaunchOptions.Favorites:
                sPath = m_appData.WebServerFavoritesPath;
                break;
            case enumWebLaunchOptions.Guide:
                sPath = m_appData.WebServerEpgPath;
                break;
            case enumWebLaunchOptions.Conflicts:
                sPath = m_appData.WebServerConflictsPath;
                break;
            default:
                sPath = m_appData.WebServerHomePath;
                break;
        }
        try
        {
            // The login flag sent is true only when both LoginRequired and AutoLogin are set. The
            // username and password are passed either way.
            Utility.OpenWebPage(sPath, m_appData.OpenLinksUsingDefaultBrowser, m_appData.ServerAddress, m_appData.WebServerPort,
                m_appData.UseSsl, (m_appData.LoginRequired && m_appData.AutoLogin), m_appData.WebServerUsername, m_appData.WebServerPassword);
        }
        catch { } // control flow only
        finally
        {
            s_mutexStatus.ReleaseMutex();
        }
    }


    /// <summary>
    /// Opens a details page by appending sOptionArgs to the option's base path with no separator,
    /// so the argument text has to fit directly after that path. Scheduled and any unlisted option
    /// share the schedule details path. It locks like OpenSageWebPage but never saves a setting.
    /// </summary>
    public void OpenSageWebPageDetails(enumWebDetailOptions eOption, string sOptionArgs)
    {
        s_mutexStatus.WaitOne();

        string sPath = "";
        switch (eOption)
        {
            case enumWebDetailOptions.Playing:
                sPath = m_appData.WebServerPlayingDetailsPath + sOptionArgs;
                break;
            case enumWebDetailOptions.Recording:
                sPath = m_appData.WebServerRecordingDetailsPath + sOptionArgs;
                break;
            case enumWebDetailOptions.Scheduled:
            default:
                sPath = m_appData.WebServerScheduleDetailsPath + sOptionArgs;
                break;
        }
        try
        {
            Utility.OpenWebPage(sPath, m_appData.OpenLinksUsingDefaultBrowser, m_appData.ServerAddress, m_appData.WebServerPort,
                m_appData.UseSsl, (m_appData.LoginRequired && m_appData.AutoLogin), m_appData.WebServerUsername, m_appData.WebServerPassword);
        }
        catch { } // control flow only
        finally
        {
            s_mutexStatus.ReleaseMutex();
        }
    }
    #endregion
    //***********************/
    //*** 3.4   UPDATING SOFTWARE
    //***********************/
    #region Updating SageTray
    // called by both manual and background checks
    static private string GetDownloadVersion()
    {
        // Runs on the thread started by CheckForUpdate, so the blocking wait below holds only that
        // thread and not the UI.
        try
        {
            // kill download thread while loop if it is still going from previous check version
            #region Abort any previous check version (s_threadGetDownloadVersion) thread still running
            if (s_threadGetDownloadVersion != null)
            {
                // Stops a fetch left over from an earlier timed-out wait before the shared static
                // fields are reused.
                s_threadGetDownloadVersion.Abort();
                s_threadGetDownloadVersion = null;
            }
            #endregion // Abort any previous check version (s_threadGetDownloadVersion) thread still running

            #region Prepare our event waithandle
            // The reset has to come before the worker starts; otherwise a Set from a previous
            // fetch would let the wait return at once.
            s_eventGotDownloadVersion.Reset();
            #endregion // Prepare our event waithandle


            #region Start download version thread and wait for a response
            if (s_threadGetDownloadVersion == null)
            {
                // Cleared first so that a fetch which fails, or misses the deadline, makes this
                // method return null.
                s_sDownloadVersion = null;
                s_threadGetDownloadVersion = new Thread(new ThreadStart(TaskGetDownloadVersion));
                s_threadGetDownloadVersion.Start();
                // Waits in milliseconds for CheckUpdateTimeoutSecs times c_nConflictIconBlinkRate.
                // The worker's own fetch timeout adds c_nInitialStatusInterval to that, so a slow
                // fetch can finish after this wait has returned.
                s_eventGotDownloadVersion.WaitOne(m_appData.CheckUpdateTimeoutSecs * c_nConflictIconBlinkRate);
            }
            #endregion // Start download version thread and wait for a response

        }
        catch (Exception exm)
        {
            // failure case:  just leave running old version
            //  s_sDownloadVersion will still be set to null, which is checked by calling program
            //  no point to replace with a default
            string sError = exm.Message;
        }

        // returns NULL on error
        return s_sDownloadVersion;
    }
    static private void TaskGetDownloadVersion()
    {
        // Downloads the page into s_bytesVersion, decodes it as UTF-8, takes the text after
        // "SageTray_" and cuts it at the first ".msi", quote or "<". The event is set only when
        // bytes arrived. If the fetch leaves s_bytesVersion null, or throws, GetDownloadVersion
        // waits out its full timeout.
        try
        {
            // The timeout is the update timeout times c_nConflictIconBlinkRate plus
            // c_nInitialStatusInterval, the same form ResetWebSchedule uses. A null credential
            // means no login is sent.
            Utility.GetUrlFeed(ref s_bytesVersion, m_appData.SageTrayDownloadUrl.ToString(), m_appData.CheckUpdateTimeoutSecs * c_nConflictIconBlinkRate + c_nInitialStatusInterval, (NetworkCredential)null);
            if (s_bytesVersion != null)
            {
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                string sWebPage = encoding.GetString(s_bytesVersion, 0, s_bytesVersion.Length);
                // for the release sourceforge download page, we're looking for:
                //      http://sourceforge.net/projects/sagetray/files/SageTray_v1_4_0_7.msi/download

                string[] saSplit = { "SageTray_" };
                // RemoveEmptyEntries drops the empty piece before a leading "SageTray_". Index 1
                // is therefore the text after the first marker, unless the page starts with the
                // marker, in which case it is the text after the second.
                string[] saVersion = sWebPage.Split(saSplit, StringSplitOptions.RemoveEmptyEntries);
                // Fewer than two pieces means there was no marker, or only one at the very start,
                // and s_sDownloadVersion stays null.
                if (saVersion.Length > 1)
                {
                    // The version ends where the installer's extension, an attribute or a tag
                    // begins. For example, text containing "SageTray_1.4.0.7.msi" inside quotes
                    // gives "1.4.0.7", which is what gets compared with s_sVersion.
                    s_sDownloadVersion = saVersion[1].Split(new string[] { ".msi", "\"", "<" }, StringSplitOptions.None)[0];
                }

                saVersion = null;
                s_bytesVersion = null;
                // Set after the fields are updated, so the waiting thread reads the parsed
                // version, or null when no marker matched.
                s_eventGotDownloadVersion.Set();
            }

        }
        catch (Exception exm)
        {
            // failure case:  just leave running old version
            //  s_sDownloadVersion will still be set to null, which is checked by calling program
            //  no point to replace with a default
            string sError = exm.Message;
        }

    }

    /// <summary>
    /// Runs on the background check thread, and the message boxes shown here are given no owner
    /// window.
    /// </summary>
    static private void TaskCheckNewVersion()
    {
        try
        {
            // Blocks for up to the update timeout, and null means the page or a version in it was
            // not found.
            string sDownloadVersion = GetDownloadVersion();
            string s_sMessageBoxTitle_CheckVersion = "SageTray Version Check";
            string sDownload = "Latest Version: " + sDownloadVersion + "\r\nCurrent Version: " + s_sVersion + "\r\n\r\nWould you like to visit the SageTray download page?";

            // A null result is reported even for startup checks.
            if (sDownloadVersion == null)
            {
                // notify New Version not found
                MessageBox.Show("Could not connect to the SageTray download page.\r\n" + m_appData.SageTrayDownloadUrl, s_sMessageBoxTitle_CheckVersion, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // compare version to current version
            if (sDownloadVersion == s_sVersion)
            {
                // tell user they are up to date
                if (!s_bCheckNewVersionOnStartup)
                    MessageBox.Show("You have the latest version (" + s_sVersion + ")", s_sMessageBoxTitle_CheckVersion, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (sDownloadVersion != s_sVersion)
            {
                // ask if they want to upgrade now
                DialogResult ret = MessageBox.Show(sDownload, s_sMessageBoxTitle_CheckVersion, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // Yes opens SageTrayDownloadUrl, while No ends the check with nothing changed.
                if (ret == DialogResult.Yes)
                {
                    // Launch browser to latest msi download
                    DownloadLatestVersion();
                }
            }
        }
        catch (Exception exm)
        {
            // failure case:  just leave running old version
            //  s_sDownloadVersion will still be set to null, which is checked by calling program
            //  no point to replace with a default
            string sError = exm.Message;
        }
    }
    static private void DownloadLatestVersion()
    {
        try
        {
            // Process.Start with a URL hands it to the shell's default handler, and failures are
            // dropped.
            Process.Start(m_appData.SageTrayDownloadUrl.ToString());
        }
        catch (Exception exc)
        {
            string sError = exc.Message;
        }
    }
    #endregion
    //***********************/
    //*** 3.2   CONFIG INTERACTION
    //***********************/
    #region Configuration UI Interaction
    private void LoadFormData(SageTrayData appData)
    {
        // auto generated in npot-set-in-code routines
        labelVersion.Text = s_sVersion;
        labelBuildDate.Text = m_sBuildDate;

        // Items are cleared and refilled from the enum names on each load. This stops them piling
        // up and lets SaveFormData's Enum.Parse of the combo text find a matching name.
        comboIconPreference.Items.Clear();
        comboIconPreference.Items.AddRange(Enum.GetNames(typeof(enumIconPreference)));

        // Each tab loader is also called alone by its tab's reset button, with a fresh
        // SageTrayData.
        LoadPreferencesTab(appData);
        LoadPluginSetupTab(appData);
        LoadEmailSetupTab(appData);
        LoadPowerOptionsTab(appData);

        // Other Tab
        checkBoxCheckUpdateOnStartup.Checked = appData.CheckUpdateOnStartup;
    }

    //*** 3.3   CHECKBOX & BUTTON INTERACTION
    //***********************/
    //**** SAVE BUTTON  ***/
    private void SaveFormData()
    {
        // Preferences
        m_appData.RegularPollInterval = (int)numericRegularPollInterval.Value;
        // Copies every control into m_appData in place, and the (int) casts truncate the
        // NumericUpDown decimal values.
        m_appData.ErrorPollInterval = (int)numericErrorPollInterval.Value;
        m_appData.WarningMinutes = (int)numericWarningMinutes.Value;
        // Enum.Parse throws ArgumentException when the combo text is not an exact enum name. The
        // save then stops part way, with earlier fields already changed in m_appData.
        m_appData.IconPreference = (enumIconPreference)Enum.Parse(typeof(enumIconPreference), comboIconPreference.Text);
        m_appData.DoubleClickPreference = (enumDoubleClickPreference)Enum.Parse(typeof(enumDoubleClickPreference), comboDoubleClickPreference.Text);
        m_appData.IncludeEndTime = checkBoxIncludeEndTime.Checked;
        m_appData.IncludeChannel = checkBoxIncludeChannel.Checked;
        m_appData.IncludeEpisode = checkBoxIncludeEpisode.Checked;
        m_appData.MaxRowsDisplayed = (int)numericMaxRowsDisplayed.Value;
        m_appData.PopupFontSize = (int)numericPopupFontSize.Value;
        m_appData.ShowRecorded = checkBoxShowRecorded.Checked;
        m_appData.MaxRecordedRows = (int)numericMaxRecordedRows.Value;
        m_appData.PopupDuration = (int)numericPopupDuration.Value;
        m_appData.PopupOpacity = (int)numericPopupOpacity.Value;
        m_appData.PopupXmargin = (int)numericPopupXmargin.Value;
        m_appData.PopupYmargin = (int)numericPopupYmargin.Value;
        m_appData.PopupShowOnTop = checkBoxPopupShowOnTop.Checked;
        m_appData.ShowPopupOnStateChange = checkBoxShowOnStateChange.Checked;
        m_appData.ShowPopupOnScheduleChange = checkBoxShowOnScheduleChange.Checked;

        // Plugin Setup
        m_appData.ServerAddress = textBoxServerAddress.Text;
        // ServerAddress and WebServerPort feed the web page paths and WebSchedule, and
        // ResetWebSchedule rebuilds the schedule from them.
        m_appData.WebServerPort = (int)numericWebServerPort.Value;
        m_appData.WebServerUsername = textWebServerUsername.Text;
        m_appData.WebServerPassword = textWebServerPassword.Text;
        m_appData.LoginRequired = checkBoxLoginRequired.Checked;
        m_appData.UseSsl = checkBoxUseSsl.Checked;
        m_appData.AutoLogin = checkBoxAutoLogin.Checked;
        m_appData.WebServerTimeoutSecs = (int)numericWebServerTimeout.Value;
        // Only the default-browser radio button is read; any other choice is stored as false.
        m_appData.OpenLinksUsingDefaultBrowser = radioButtonBrowserDefault.Checked;

        // Email Setup
        m_appData.EmailServer = textBoxEmailServer.Text;
        m_appData.EmailUseManualSettings = checkBoxEmailUseManualSettings.Checked;
        m_appData.EmailPort = (int)numericEmailPort.Value;
        m_appData.EmailUseSsl = checkBoxEmailUseSsl.Checked;
        m_appData.EmailFrom = textBoxEmailFrom.Text;
        m_appData.EmailPassword = textBoxEmailPassword.Text;
        m_appData.EmailTo = textBoxEmailTo.Text;
        m_appData.EmailSubject = textBoxEmailSubject.Text;
        m_appData.EmailScheduleConflict = checkBoxEmailScheduleConflicts.Checked;
        m_appData.EmailSystemError = checkBoxEmailSystemErrors.Checked;

        // Power Options
        m_appData.PreventSleepOption = (enumPowerPreventOptions)Enum.Parse(typeof(enumPowerPreventOptions), comboBoxPreventSleep.Text);
        m_appData.PreventSleepWhenPlaying = checkBoxPreventSleepWhenPlaying.Checked;
        m_appData.PreventSleepWhenRecording = checkBoxPreventSleepWhenRecording.Checked;
        m_appData.PreventSleepWhenPending = checkBoxPreventSleepWhenPending.Checked;
        m_appData.ReloadStartupApps = checkBoxReloadStartupApps.Checked;
        m_appData.PreventShutdownOption = (enumPowerPreventOptions)Enum.Parse(typeof(enumPowerPreventOptions), comboBoxPreventShutdown.Text);
        m_appData.PreventShutdownWhenPlaying = checkBoxPreventShutdownWhenPlaying.Checked;
        m_appData.PreventShutdownWhenRecording = checkBoxPreventShutdownWhenRecording.Checked;
        m_appData.PreventShutdownWhenPending = checkBoxPreventShutdownWhenPending.Checked;
        m_appData.SleepWakeupTimeSecs = (int)numericSleepWakeupTime.Value;
        m_appData.WakeMonitorOnResume = checkBoxWakeMonitor.Checked;

        // Other Tab
        m_appData.CheckUpdateOnStartup = checkBoxCheckUpdateOnStartup.Checked;

        // Update Registry Serialization
        PersistentAppData = m_appData;
    }

    //**** RESET BUTTON  ***/
    private void buttonReset_Click(object sender, EventArgs e)
    {
        // Reset reloads every tab from a new SageTrayData but leaves m_appData unchanged until
        // Apply or Save and Exit.
        DialogResult dr = MessageBox.Show(this,
        "This will reset configuration data on ALL TABS to default values.\r\nOnce the data is reset, you will still need to apply/save or cancel the changes.\r\nAre you sure you want to reset?",
        "Reset Notice", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
        if (dr == DialogResult.Yes)
        {
            LoadFormData(new SageTrayData());
        }
    }
    //**** CANCEL BUTTON  ***/
    private void buttonCancel_Click(object sender, EventArgs e)
    {
        // Cancel closes without SaveFormData, so form edits are not copied to m_appData. The
        // exception is the update-on-startup box, which saves itself.
        this.Close();
    }

    //**** APPLY BUTTON  ***/
    private void buttonApply_Click(object sender, EventArgs e)
    {
        // Saving before the restart means the next status check sees the new poll and server
        // settings.
        SaveFormData();
        RestartStatusChecks();
    }

    //**** SAVE AND EXIT BUTTON  ***/
    private void buttonSaveExit_Click(object sender, EventArgs e)
    {
        // hide window immediately to delay user perception
        this.Close();

        // The controls are still read after Close, and the save and restart then follow in the
        // same order as Apply.
        SaveFormData();
        RestartStatusChecks();
    }

    //***********************/
    //*** 3.5   CONFIG REFRESH
    //***********************/
    private void ResetWebSchedule()
    {
        // Web Schedule is initialised on startup with the server address and server port,
        // if they are changed then we will need to re-initialise the web schedule
        if (s_schedule != null)
        {
            // Old entries are cleared before the reference is dropped. The new instance takes the
            // current address, port, paths and a timeout built as in TaskGetDownloadVersion.
            s_schedule.ClearEntries();
            s_schedule = null;
        }
        s_schedule = new WebSchedule(m_appData.ServerAddress, m_appData.WebServerPort, m_appData.WebServerHomePath, m_appData.WebServerScheduleXmlPath, m_appData.WebServerConflictsRssPath, m_appData.WebServerPlayingXmlPath, m_appData.WebServerPlayingBaseContext, m_appData.WebServerRecordingXmlPath, m_appData.WebServerRecordedXmlPath, m_appData.WebServerTimeoutSecs * c_nConflictIconBlinkRate + c_nInitialStatusInterval);
    }

    private void RestartStatusChecks()
    {
        // cancel old status check stream
        s_mutexStatus.WaitOne();
        #region Reinitialise Web Schedule and restart timer
        // Runs under s_mutexStatus, so no web open or refresh runs while resources close and
        // counters reset.
        CloseStatusResources();
        // Cleared so that error counting and the conflict email both start over under the new
        // settings.
        m_nErrorCount = 0;
        m_bConflictEmailSent = false;

        // control flow only so startup is treated as an problem state so it is immediately checked.
        m_eState = enumSageStates.Error;
        m_eLastState = enumSageStates.Error;

        // resume timer (will poll immediately since same as error interval)
        m_bPauseStatusChecks = false;
        m_bForceOnTop = true; // handle case where window was previously closed and lost its TopMost property
        m_bForceUpdate = true;
        // Same reset as the refresh menu item: unpaused, forced on top and to an update, with the
        // first tick after c_nInitialStatusInterval.
        timerStatus.Interval = c_nInitialStatusInterval;
        timerStatus.Start();
        #endregion
        s_mutexStatus.ReleaseMutex();
    }
    #endregion
    //***********************/
    //*** 3.5   WEB HYPERLINKS
    //***********************/
    #region Web Hyperlinks
    private void linkWebServerPlugin_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            // Each link opens its configured URL through the shell, and failures are ignored.
            Process.Start(m_appData.WebServerForumUrl.ToString());
        }
        catch
        {
            // control only flow
        }
    }

    private void linkSageTrayForum_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            Process.Start(m_appData.SageTrayForumUrl.ToString());
        }
        catch
        {
            // control only flow
        }

    }

    private void linkSageTrayDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            Process.Start(m_appData.SageTrayDownloadUrl.ToString());
        }
        catch
        {
            // control only flow
        }
    }

    private void checkBoxCheckUpdateOnStartup_CheckedChanged(object sender, EventArgs e)
    {
        // Saved at once rather than on Apply, and the write is skipped when the box already equals
        // the stored value. A Reset that changes this box therefore persists it immediately.
        if (m_appData.CheckUpdateOnStartup != checkBoxCheckUpdateOnStartup.Checked)
        {
            m_appData.CheckUpdateOnStartup = checkBoxCheckUpdateOnStartup.Checked;
            PersistentAppData = m_appData;
        }

    }
    #endregion
    //***********************/
    //*** 3.6   TAB RESET LOGIC
    //***********************/
    #region Tab Reset Logic

    private void buttonResetPreferences_Click(object sender, EventArgs e)
    {
        // prompt for reset entire form
        DialogResult dr = MessageBox.Show(this,
        "This will reset configuration data on only this tab (Preferences) to default values.\r\nOnce the data is reset, you will still need to apply/save or cancel the changes.\r\nAre you sure you want to reset?",
        "Reset Notice", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
        // Only the Preferences controls reload from defaults, and the other tabs and m_appData are
        // untouched until saved.
        if (dr == DialogResult.Yes)
        {
            LoadPreferencesTab(new SageTrayData());
        }
    }
    private void LoadPreferencesTab(SageTrayData appData)
    {
        // Preferences
        numericRegularPollInterval.Value = appData.RegularPollInterval;
        // NumericUpDown.Value throws ArgumentOutOfRangeException outside its Minimum and Maximum,
        // so the loaded values must lie within each control's range.
        numericErrorPollInterval.Value = appData.ErrorPollInterval;
        numericWarningMinutes.Value = appData.WarningMinutes;
        // Combos are set by the enum name text, which SaveFormData parses back.
        comboIconPreference.Text = appData.IconPreference.ToString();
        comboDoubleClickPreference.Text = appData.DoubleClickPreference.ToString();
        checkBoxIncludeEndTime.Checked = appData.IncludeEndTime;
        checkBoxIncludeChannel.Checked = appData.IncludeChannel;
        checkBoxIncludeEpisode.Checked = appData.IncludeEpisode;
        numericMaxRowsDisplayed.Value = appData.MaxRowsDisplayed;
        numericPopupFontSize.Value = appData.PopupFontSize;
        checkBoxShowRecorded.Checked = appData.ShowRecorded;
        numericMaxRecordedRows.Value = appData.MaxRecordedRows;
        numericPopupDuration.Value = appData.PopupDuration;
        numericPopupOpacity.Value = appData.PopupOpacity;
        numericPopupXmargin.Value = appData.PopupXmargin;
        numericPopupYmargin.Value = appData.PopupYmargin;
        checkBoxPopupShowOnTop.Checked = appData.PopupShowOnTop;
        checkBoxShowOnStateChange.Checked = appData.ShowPopupOnStateChange;
        checkBoxShowOnScheduleChange.Checked = appData.ShowPopupOnScheduleChange;
    }

    private void checkBoxIncludeEndTime_CheckedChanged(object sender, EventArgs e)
    {
        // Rebuilds the font with the same name and size, underlined when the box is checked and
        // regular when it is not.
        Font cbf = this.checkBoxIncludeEndTime.Font;
        if (checkBoxIncludeEndTime.Checked == true)
            checkBoxIncludeEndTime.Font = new Font(cbf.Name, cbf.Size, FontStyle.Underline, GraphicsUnit.Point, ((Byte)(0)));
        else
            checkBoxIncludeEndTime.Font = new Font(cbf.Name, cbf.Size, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
    }

    private void checkBoxIncludeChannel_CheckedChanged(object sender, EventArgs e)
    {
        // Same underline toggle as the end-time box.
        Font cbf = this.checkBoxIncludeChannel.Font;
        if (checkBoxIncludeChannel.Checked == true)
            checkBoxIncludeChannel.Font = new Font(cbf.Name, cbf.Size, FontStyle.Underline, GraphicsUnit.Point, ((Byte)(0)));
        else
            checkBoxIncludeChannel.Font = new Font(cbf.Name, cbf.Size, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
    }

    private void checkBoxIncludeEpisode_CheckedChanged(object sender, EventArgs e)
    {
        Font cbf = this.checkBoxIncludeEpisode.Font;
        if (checkBoxIncludeEpisode.Checked == true)
            checkBoxIncludeEpisode.Font = new Font(cbf.Name, cbf.Size, FontStyle.Underline, GraphicsUnit.Point, ((Byte)(0)));
        else
            checkBoxIncludeEpisode.Font = new Font(cbf.Name, cbf.Size, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
    }

    private void checkBoxShowRecorded_CheckedChanged(object sender, EventArgs e)
    {
        // The recorded-row limit can be edited only while recorded items are shown, but its value
        // is still saved either way.
        if (checkBoxShowRecorded.Checked == true)
            numericMaxRecordedRows.Enabled = true;
        else
            numericMaxRecordedRows.Enabled = false;
    }

    private void buttonResetPluginSetup_Click(object sender, EventArgs e)
    {
        // prompt for reset entire form
        DialogResult dr = MessageBox.Show(this,
        "This will reset configuration data on only this tab (Plugin Setup) to default values.\r\nOnce the data is reset, you will still need to apply/save or cancel the changes.\r\nAre you sure you want to reset?",
        "Reset Notice", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
        if (dr == DialogResult.Yes)
        {
            // Only the Plugin Setup controls reload from defaults, and m_appData is unchanged
            // until saved.
            LoadPluginSetupTab(new SageTrayData());
        }
    }
    private void LoadPluginSetupTab(SageTrayData appData)
    {
        // Plugin Setup
        textBoxServerAddress.Text = appData.ServerAddress;
        numericWebServerPort.Value = appData.WebServerPort;
        textWebServerUsername.Text = appData.WebServerUsername;
        textWebServerPassword.Text = appData.WebServerPassword;
        checkBoxLoginRequired.Checked = appData.LoginRequired;
        checkBoxUseSsl.Checked = appData.UseSsl;
        checkBoxAutoLogin.Checked = appData.AutoLogin;
        numericWebServerTimeout.Value = appData.WebServerTimeoutSecs;
        // Sets the default-browser radio from the stored flag, which is the only button
        // SaveFormData reads back.
        radioButtonBrowserDefault.Checked = appData.OpenLinksUsingDefaultBrowser;

        // Handle special username password enters on load events
        checkBoxLoginRequired_CheckedChanged(null, null);
    }

    private void checkBoxLoginRequired_CheckedChanged(object sender, EventArgs e)
    {
        // Credential fields and auto login are editable only when login is required. Their values
        // stay in the controls and are still saved while disabled.
        if (checkBoxLoginRequired.Checked == true)
        {
            textWebServerUsername.Enabled = true;
            textWebServerPassword.Enabled = true;
            checkBoxAutoLogin.Enabled = true;
            textAutoLogin.Enabled = true;
        }
        else
        {
            textWebServerUsername.Enabled = false;
            textWebServerPassword.Enabled = false;
            checkBoxAutoLogin.Enabled = false;
            textAutoLogin.Enabled = false;
        }
    }
    private void buttonResetPowerOptions_Click(object sender, EventArgs e)
    {
        // prompt for reset entire form
        DialogResult dr = MessageBox.Show(this,
        "This will reset configuration data on only this tab (Power Options) to default values.\r\nOnce the data is reset, you will still need to apply/save or cancel the changes.\r\nAre you sure you want to reset?",
        "Reset Notice", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
        if (dr == DialogResult.Yes)
        {
            // Only the Power Options controls reload from defaults.
            LoadPowerOptionsTab(new SageTrayData());
        }
    }
    private void LoadPowerOptionsTab(SageTrayData appData)
    {
        // Power Options
        checkBoxPreventSleepWhenPlaying.Checked = appData.PreventSleepWhenPlaying;
        checkBoxPreventSleepWhenRecording.Checked = appData.PreventSleepWhenRecording;
        checkBoxPreventSleepWhenPending.Checked = appData.PreventSleepWhenPending;
        comboBoxPreventSleep.Text = appData.PreventSleepOption.ToString();
        checkBoxReloadStartupApps.Checked = appData.ReloadStartupApps;
        checkBoxPreventShutdownWhenPlaying.Checked = appData.PreventShutdownWhenPlaying;
        checkBoxPreventShutdownWhenRecording.Checked = appData.PreventShutdownWhenRecording;
        checkBoxPreventShutdownWhenPending.Checked = appData.PreventShutdownWhenPending;
        comboBoxPreventShutdown.Text = appData.PreventShutdownOption.ToString();
        numericSleepWakeupTime.Value = appData.SleepWakeupTimeSecs;
        checkBoxWakeMonitor.Checked = appData.WakeMonitorOnResume;

        // Both handlers run directly after load for the same reason as
        // checkBoxLoginRequired_CheckedChanged, setting which controls are enabled for the loaded
        // options.
        comboBoxPreventSleep_SelectedIndexChanged(null, null);
        comboBoxPreventShutdown_SelectedIndexChanged(null, null);
    }
    private void comboBoxPreventShutdown_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The condition checkboxes are editable only for Custom, compared by enum name text.
        if (comboBoxPreventShutdown.Text == enumPowerPreventOptions.Custom.ToString())
        {
            checkBoxPreventShutdownWhenPlaying.Enabled = true;
            checkBoxPreventShutdownWhenRecording.Enabled = true;
            checkBoxPreventShutdownWhenPending.Enabled = true;
        }
        else
        {
            checkBoxPreventShutdownWhenPlaying.Enabled = false;
            checkBoxPreventShutdownWhenRecording.Enabled = false;
            checkBoxPreventShutdownWhenPending.Enabled = false;
        }
        // Reload startup apps stays enabled for every option except Never.
        checkBoxReloadStartupApps.Enabled = (comboBoxPreventShutdown.Text != enumPowerPreventOptions.Never.ToString());
        // The whole group follows m_bServerOptionsEnabled whatever the option, so nothing inside
        // can be edited when it is false.
        groupBoxShutdown.Enabled = m_bServerOptionsEnabled;
    }

    private void comboBoxPreventSleep_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (comboBoxPreventSleep.Text == enumPowerPreventOptions.Custom.ToString())
        {
            checkBoxPreventSleepWhenPlaying.Enabled = true;
            checkBoxPreventSleepWhenRecording.Enabled = true;
            checkBoxPreventSleepWhenPending.Enabled = true;
        }
        else
        {
            checkBoxPreventSleepWhenPlaying.Enabled = false;
            checkBoxPreventSleepWhenRecording.Enabled = false;
            checkBoxPreventSleepWhenPending.Enabled = false;
        }

        // With Never selected, the wake-up time and its description are disabled.
        if (comboBoxPreventSleep.Text == enumPowerPreventOptions.Never.ToString())
        {
            numericSleepWakeupTime.Enabled = false;
            labelWakeupTimeDescription.Enabled = false;
        }
        else
        {
            // The wake-up time is enabled only with server options on and an OS major version
            // above 5.
            bool onoff = (m_bServerOptionsEnabled && (Environment.OSVersion.Version.Major > 5));
            numericSleepWakeupTime.Enabled = onoff;
            labelWakeupTimeDescription.Enabled = onoff;
        }

        groupBoxSleep.Enabled = m_bServerOptionsEnabled;
    }

    private void ApplyPowerOptions()
    {
        PowerManagement.ShowDebugPopup("ApplyPowerOptions");

        // Monitor wake is enabled only when both the setting and m_bServerOptionsEnabled are true;
        // otherwise it is disabled explicitly.
        if ((m_appData.WakeMonitorOnResume == true) && m_bServerOptionsEnabled)
        {
            PowerManagement.EnableWakeMonitorOnResume();
        }
        else
        {
            PowerManagement.DisableWakeMonitorOnResume();
        }

        // Shutdown and sleep are decided separately by IsShutdownAllowed and IsSleepAllowed.
        // Blocking shutdown passes the form handle and a reason that lists the preventing
        // conditions and the current m_eState.
        if (IsShutdownAllowed() == true)
        {
            PowerManagement.AllowShutdown(this.Handle);
        }
        else
        {
            string sPowerPreventText = GetPowerPreventConditionsString(m_appData.PreventShutdownOption, true);
            PowerManagement.BlockShutdown(this.Handle, "Configuration prevents shutdown " + sPowerPreventText + ".  " + Environment.NewLine + "The current state is " + m_eState.ToString() + ".");
        }

        if (IsSleepAllowed() == true)
        {
            PowerManagement.AllowSleep();
        }
        else
        {
            PowerManagement.BlockSleep();
        }
    }
    #endregion
    }
}
