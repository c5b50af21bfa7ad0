/*
 * Decides whether the computer may shut down or sleep, using the saved power options and the
 * current Sage state. It also shows notices that explain a wakeup or a prevented shutdown or
 * sleep, and then closes the form. The rest runs the Email Setup tab: it loads defaults into the
 * controls, enables the manual port and SSL controls, and sends mail from either the typed values
 * or the saved settings. Sending has two steps: SendMail builds the message and client into static
 * fields and starts timerEmail, then the tick calls SendMailFinish for the blocking send, so the
 * results box can repaint first.
 */
using System;
using System.Management;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Management.Instrumentation;
using IWshRuntimeLibrary; //Interop.IWshRuntimeLibrary // Com library
using System.Security.Permissions;

namespace SageTray
{
    public partial class FormMain : Form
    {
        #region Member Variables

        private static string s_sVersion = "1.0.0.0";

        //settings, and the schedule they point at; static, as the update thread reads both
        private static SageTrayData m_appData = null;
        private static WebSchedule s_schedule = null;

        //the mail being sent, kept from SendMail to SendMailFinish
        private static SmtpClient s_mailClient = null;
        private static MailMessage s_mailMessage = null;

        //shared object that holds the list of schedule entries
        private static List<GridEntry> s_listGridEntries = new List<GridEntry>();

        //all the threads tend to want to call databind stuff
        //so after updating the list, they need to tell the 
        //main interface thread to update
        private static Mutex s_mutexStatus = new Mutex();

        //thread creation constants
        private static Thread s_threadUpdateSchedule = null;
        private static bool s_bScheduleChanged = false; //used only to prevent multiple requests
        /// <summary>
        /// A ManualResetEvent stays signaled after Set until Reset is called, so every wait returns
        /// at once until then; both events start unsignaled.
        /// </summary>
        private static ManualResetEvent s_eventUpdateSchedule = new ManualResetEvent(false); //tells thread to do work
        private static ManualResetEvent s_eventScheduleUpdated = new ManualResetEvent(false); //tells main when thread is done

        private static Thread s_threadCheckNewVersion = null;
        private static bool s_bCheckNewVersionOnStartup = false; //use to prevent user from causing multiple check threads to spin up

        private static Thread s_threadGetDownloadVersion = null;
        /// <summary>
        /// Stays null until a version has been fetched and stored here.
        /// </summary>
        private static string s_sDownloadVersion = null;
        private static byte[] s_bytesVersion = null; // This holds the full version file
        /// <summary>
        /// Starts unsignaled, and once set it remains signaled until explicitly reset, so later
        /// waiters do not block.
        /// </summary>
        private static ManualResetEvent s_eventGotDownloadVersion = new ManualResetEvent(false);

        /// <summary>
        /// A Mutex is owned by the thread that acquires it and may be re-entered by that thread;
        /// each WaitOne needs a matching ReleaseMutex.
        /// </summary>
        private static Mutex s_mutexMouseClick = new Mutex();

        private static int s_nStatusTimerCount = 0;
        /// <summary>
        /// Paired with s_sUpdateError; both start cleared.
        /// </summary>
        private static bool s_bUpdateError = false;
        private static string s_sUpdateError = null;

        /// <summary>
        /// Values are numbered 0 to 5 in the order declared.
        /// </summary>
        private enum enumCheckStatusProgress
        {
            Starting_CheckStatus,
            Updating_Schedule,
            Determining_Sage_State,
            Updating_Icon,
            Updating_Tooltip,
            Updating_Popup
        }

        #endregion

        /// <summary>
        /// Checks run in a fixed order: missing settings, then disabled server options, then the
        /// option. Example: Custom with PreventShutdownWhenRecording true and m_eState Recording
        /// returns false; with the same settings in the Playing state, the result is the negation
        /// of PreventShutdownWhenPlaying.
        /// </summary>
        private bool IsShutdownAllowed()
        {
            bool bResult = true;

            // Before settings are loaded, nothing blocks shutdown.
            if (m_appData == null)
            {
                return true;
            }
            // With server options off, the saved option is ignored and shutdown is allowed.
            if (m_bServerOptionsEnabled == false)
            {
                return bResult;
            }
            switch (m_appData.PreventShutdownOption)
            {
                case enumPowerPreventOptions.Never:
                    {
                        return true;
                    }
                case enumPowerPreventOptions.Always:
                    {
                        return false;
                    }
                case enumPowerPreventOptions.Custom:
                    {
                        switch (m_eState) //custom
                        {
                            case enumSageStates.Playing:
                                {
                                    return !m_appData.PreventShutdownWhenPlaying;
                                }
                            case enumSageStates.Recording:
                                {
                                    return !m_appData.PreventShutdownWhenRecording;
                                }
                            case enumSageStates.Pending:
                                {
                                    return !m_appData.PreventShutdownWhenPending;
                                }
                            // Under Custom, any state other than the three listed never blocks
                            // shutdown.
                            default:
                                {
                                    return true;
                                }
                        }
                    }
            }
            // Reached only for an option value outside the three cases, which allows shutdown.
            return bResult;
        }

        /// <summary>
        /// Mirrors IsShutdownAllowed step for step but reads the sleep option and its three
        /// per-state checks, so the two can differ, e.g. shutdown Always with sleep Never.
        /// </summary>
        private bool IsSleepAllowed()
        {
            bool bResult = true;

            if (m_appData == null)
            {
                return true;
            }
            if (m_bServerOptionsEnabled == false)
            {
                return bResult;
            }
            switch (m_appData.PreventSleepOption)
            {
                case enumPowerPreventOptions.Never:
                    {
                        return true;
                    }
                case enumPowerPreventOptions.Always:
                    {
                        return false;
                    }
                case enumPowerPreventOptions.Custom:
                    {
                        switch (m_eState) //custom
                        {
                            case enumSageStates.Playing:
                                {
                                    return !m_appData.PreventSleepWhenPlaying;
                                }
                            case enumSageStates.Recording:
                                {
                                    return !m_appData.PreventSleepWhenRecording;
                                }
                            case enumSageStates.Pending:
                                {
                                    return !m_appData.PreventSleepWhenPending;
                                }
                            default:
                                {
                                    return true;
                                }
                        }
                    }
            }
            return bResult;
        }

        private void ShowWakeupReason()
        {
            // Uses the sleep option because the notice says the sleep setting kept the computer
            // awake; m_appData is dereferenced directly, so it must be loaded before this runs.
            string sPreventConditionsString = GetPowerPreventConditionsString(m_appData.PreventSleepOption, false);
            string sNotice;

            sNotice = "SageTray woke up this computer." + Environment.NewLine + "SageTray's configuration prevents sleep " + sPreventConditionsString + ".";

            // Reading Handle forces the window handle to be created, so ShowWindowWithFocus gets a
            // real window even for a form that has never been shown.
            Visible = false;
            WindowManagement.ShowWindowWithFocus(Handle);
            MsgBoxExtOptions optionsDialog = new MsgBoxExtOptions(sNotice, "Wakeup Notice", MsgBoxResultReferences.EMPTY, MessageBoxButtons.OK, MessageBoxIcon.Information, 0, true);
            MsgBoxExt.Show(optionsDialog);

            // The form closes as soon as MsgBoxExt.Show returns, so each of these notices ends
            // this form.
            Close();
        }

        private void ShowShutdownPreventedReason()
        {
            // Passes true so the phrase lists the shutdown checks rather than the sleep checks.
            string sPreventConditionsString = GetPowerPreventConditionsString(m_appData.PreventShutdownOption, true);
            string sNotice;

            sNotice = "SageTray prevented this computer from shutting down.";
            sNotice += Environment.NewLine + Environment.NewLine + "SageTray's configuration prevents shutdown ";
            sNotice += Environment.NewLine + sPreventConditionsString + ".";
            // Concatenating the enum writes its member name, giving for example "The current state
            // is Recording."
            sNotice += Environment.NewLine + Environment.NewLine + "The current state is " + m_eState + ".";

            Visible = false;
            WindowManagement.ShowWindowWithFocus(Handle);
            MsgBoxExtOptions optionsDialog = new MsgBoxExtOptions(sNotice, "Shutdown Prevented", MsgBoxResultReferences.EMPTY, MessageBoxButtons.OK, MessageBoxIcon.Information, 0, true);
            MsgBoxExt.Show(optionsDialog);

            Close();

        }

        private void ShowSleepPreventedReason()
        {
            // Same layout as the shutdown notice, but passes false so the sleep checks are listed.
            string sPreventConditionsString = GetPowerPreventConditionsString(m_appData.PreventSleepOption, false);
            string sNotice;

            sNotice = "SageTray prevented this computer from going to sleep.";
            sNotice += Environment.NewLine + Environment.NewLine + "SageTray's configuration prevents sleep ";
            sNotice += Environment.NewLine + sPreventConditionsString + ".";
            sNotice += Environment.NewLine + Environment.NewLine + "The current state is " + m_eState + ".";

            Visible = false;
            WindowManagement.ShowWindowWithFocus(Handle);
            MsgBoxExtOptions optionsDialog = new MsgBoxExtOptions(sNotice, "Sleep Prevented", MsgBoxResultReferences.EMPTY, MessageBoxButtons.OK, MessageBoxIcon.Information, 0, true);
            MsgBoxExt.Show(optionsDialog);

            Close();

        }

        /// <summary>
        /// Builds the phrase that finishes the notice sentences. With Custom and both playing and
        /// pending checked, the result is "when state is playing, pending". bShutdown picks the
        /// shutdown checks instead of the sleep checks. nCount keeps the separator from appearing
        /// before the first item.
        /// </summary>
        private string GetPowerPreventConditionsString(enumPowerPreventOptions eOption, bool bShutdown)
        {
            string sResult = "";
            int nCount = 0;

            // Trace: Custom with playing false and recording and pending true skips playing, adds
            // "recording" with nCount 0 so no comma, then ", pending", giving "when state is
            // recording, pending". Custom with nothing checked returns just the prefix; an option
            // outside the three cases returns the empty string.
            switch (eOption)
            {
                case enumPowerPreventOptions.Never:
                    sResult = "never";
                    break;
                case enumPowerPreventOptions.Always:
                    sResult = "always";
                    break;
                case enumPowerPreventOptions.Custom:
                    sResult = "when state is ";
                    if ((bShutdown ? m_appData.PreventShutdownWhenPlaying : m_appData.PreventSleepWhenPlaying) == true)
                    {
                        if (nCount > 0)
                        {
                            sResult += ", ";
                        }
                        sResult += "playing";
                        nCount++;
                    }
                    if ((bShutdown ? m_appData.PreventShutdownWhenRecording : m_appData.PreventSleepWhenRecording) == true)
                    {
                        if (nCount > 0)
                        {
                            sResult += ", ";
                        }
                        sResult += "recording";
                        nCount++;
                    }
                    if ((bShutdown ? m_appData.PreventShutdownWhenPending : m_appData.PreventSleepWhenPending) == true)
                    {
                        if (nCount > 0)
                        {
                            sResult += ", ";
                        }
                        sResult += "pending";
                        nCount++;
                    }
                    break;
            }
            return sResult;
        }

        #region Event Handlers4

        /// <summary>
        /// Only the controls are reset: a fresh SageTrayData supplies the defaults, and m_appData
        /// is left as it is until the user applies.
        /// </summary>
        private void buttonResetEmailSetup_Click(object sender, EventArgs e)
        {
            DialogResult nResult;

            nResult = MessageBox.Show(this, "This will reset configuration data on only this tab (Email Setup) to default values." + "\r\n" + "Once the data is reset, you will still need to apply/save or cancel the changes." + "\r\n" + "Are you sure you want to reset?", "Reset Notice", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (nResult == DialogResult.Yes)
            {
                LoadEmailSetupTab(new SageTrayData());
            }
        }

        /// <summary>
        /// Setting numericEmailPort.Value throws ArgumentOutOfRangeException when the stored port
        /// lies outside the control's Minimum to Maximum range.
        /// </summary>
        private void LoadEmailSetupTab(SageTrayData appData)
        {
            textBoxEmailServer.Text = appData.EmailServer;
            // Setting Checked raises CheckedChanged only when the value actually changes, which is
            // why the handler is also called directly at the end of this method.
            checkBoxEmailUseManualSettings.Checked = appData.EmailUseManualSettings;
            numericEmailPort.Value = appData.EmailPort;
            checkBoxEmailUseSsl.Checked = appData.EmailUseSsl;
            textBoxEmailFrom.Text = appData.EmailFrom;
            textBoxEmailPassword.Text = appData.EmailPassword;
            textBoxEmailTo.Text = appData.EmailTo;
            textBoxEmailSubject.Text = appData.EmailSubject;
            checkBoxEmailScheduleConflicts.Checked = appData.EmailScheduleConflict;
            checkBoxEmailSystemErrors.Checked = appData.EmailSystemError;

            //disable manual controls if not use manual is checked
            checkBoxEmailUseManualSettings_CheckedChanged(null, null);
        }

        /// <summary>
        /// Only the port, its label and the SSL box depend on manual mode; server, addresses,
        /// password and subject stay editable either way.
        /// </summary>
        private void checkBoxEmailUseManualSettings_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxEmailUseManualSettings.Checked == true)
            {
                checkBoxEmailUseSsl.Enabled = true;
                numericEmailPort.Enabled = true;
                labelEmailPort.Enabled = true;
            }
            else
            {
                checkBoxEmailUseSsl.Enabled = false;
                numericEmailPort.Enabled = false;
                labelEmailPort.Enabled = false;
            }
        }

        /// <summary>
        /// Body lines mirror the two notification boxes; with both cleared, only the first line is
        /// sent.
        /// </summary>
        private void buttonTestEmail_Click(object sender, EventArgs e)
        {
            string sBody = "This is a test of SageTray email notification settings." + Environment.NewLine;

            if (checkBoxEmailSystemErrors.Checked == true)
            {
                sBody += "Notifications will be sent when system errors occur." + Environment.NewLine;
            }
            if (checkBoxEmailScheduleConflicts.Checked == true)
            {
                sBody += "Notifications will be sent when schedule conflicts are detected." + Environment.NewLine;
            }

            SendMailTest(textBoxEmailSubject.Text + " (TEST)", sBody);
        }

        //test what the user is typing in the windows
        private void SendMailTest(string sSubject, string sBody)
        {

            // Takes the typed, unsaved values, yet the Gmail and Yahoo ports and the send timeout
            // still come from m_appData.
            SendMail(sSubject, sBody, textBoxEmailServer.Text, textBoxEmailFrom.Text, 
                textBoxEmailPassword.Text, textBoxEmailTo.Text, 
                checkBoxEmailUseManualSettings.Checked, (int)numericEmailPort.Value, checkBoxEmailUseSsl.Checked);
        }

        //use the application settings
        private void SendMail(string sSubject, string sBody)
        {
            // Reads the saved settings, so edits on the tab take effect here only after they are
            // applied.
            SendMail(sSubject, sBody, m_appData.EmailServer, m_appData.EmailFrom, 
                m_appData.EmailPassword, m_appData.EmailTo, 
                m_appData.EmailUseManualSettings, m_appData.EmailPort, m_appData.EmailUseSsl);
        }

        /// <summary>
        /// Only prepares the mail; nothing goes over the network until SendMailFinish runs on the
        /// timer tick.
        /// </summary>
        private void SendMail(string sSubject, string sBody, 
            string sSmtpServer, string sFrom, string sPassword, string sTo, 
            bool bUseManualSettings, int nPort, bool bUseSsl)
        {
            // A mail still waiting for the timer goes out first, so that the next mail of the
            // same check does not replace it.
            if (timerEmail.Enabled)
            {
                // Stopping the timer first keeps the pending tick from sending the same message a
                // second time.
                timerEmail.Stop();
                SendMailFinish();
            }

            // Any exception from here on, such as MailMessage rejecting an empty or malformed
            // address, is written to the results box and the timer is not started.
            textBoxTestResults.Text = "";
            try
            {
                //release the last mail's message and connection
                if (s_mailMessage != null)
                {
                    s_mailMessage.Dispose();
                }
                if (s_mailClient != null)
                {
                    s_mailClient.Dispose();
                }

                //create the mail message
                s_mailMessage = new MailMessage(sFrom, sTo, sSubject, sBody);

                //set the content
                s_mailMessage.IsBodyHtml = false;

                //create the mail client
                s_mailClient = new SmtpClient();
                s_mailClient.Host = sSmtpServer;

                //getting port and ssl settings
                if (bUseManualSettings == true) //Not using standard explicit settings for Gmail and Yahoo
                {
                    //only set the port if one was given
                    if (nPort != 0)
                    {
                        // A port of 0 leaves SmtpClient's default port in place.
                        s_mailClient.Port = nPort;
                    }

                    s_mailClient.EnableSsl = bUseSsl;
                }
                else //Use standard explicit settings for Gmail and Yahoo
                {
                    // Both checks are case-sensitive substring matches; a host matching neither
                    // keeps the default port with SSL off, and because the Yahoo check runs
                    // second, a host containing both names gets the Yahoo values. A null server
                    // throws here and lands in the catch.
                    if (sSmtpServer.Contains("gmail") == true)
                    {
                        s_mailClient.Port = m_appData.GmailPort;
                        s_mailClient.EnableSsl = m_appData.GmailUseSsl;
                    }
                    if (sSmtpServer.Contains("yahoo") == true)
                    {
                        s_mailClient.Port = m_appData.YahooPort;
                        s_mailClient.EnableSsl = m_appData.YahooUseSsl;
                    }
                }


                // The From address doubles as the login user name.
                s_mailClient.Credentials = new NetworkCredential(sFrom, sPassword);
                s_mailClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                textBoxTestResults.Text += "Sending email from " + sFrom + " to " + sTo + Environment.NewLine + "Subject: " + sSubject + Environment.NewLine;


                //give the ui a chance to update
                timerEmail.Start();
            }
            catch (SmtpException SmtpException)
            {
                textBoxTestResults.Text += "\nSmtpException: " + SmtpException.Message;
            }
            catch (Exception ex)
            {
                textBoxTestResults.Text += "\n" + ex.Message;
            }
        }

        /// <summary>
        /// The timer acts as a one-shot: stopping it on the first tick makes each prepared mail
        /// trigger a single send.
        /// </summary>
        private void timerEmail_Tick(object sender, EventArgs e)
        {
            timerEmail.Stop();
            SendMailFinish();
        }

        //actually send the mail
        public void SendMailFinish()
        {
            //breaking this out into its own function allows the UI to update before sending
            //the message.  It appears that the app hangs sometimes while the
            //message sends.
            try
            {
                // SmtpClient.Timeout is in milliseconds; Send blocks the UI thread until the
                // server answers or that time passes.
                s_mailClient.Timeout = m_appData.EmailTimeout;
                s_mailClient.Send(s_mailMessage);
                // The appended text keeps the box non-empty, so Length - 1 in the Select call
                // below is a valid index.
                textBoxTestResults.Text += "Email has been sent";

                //scroll to the bottom
                textBoxTestResults.Select(textBoxTestResults.Text.Length - 1, 1);
                textBoxTestResults.ScrollToCaret();
            }
            catch (SmtpException SmtpException)
            {
                // On failure, earlier lines stay in the box and the message is added after a
                // newline.
                textBoxTestResults.Text += "\nSmtpException: " + SmtpException.Message;
            }
            catch (Exception ex)
            {
                textBoxTestResults.Text += "\n" + ex.Message;
            }
        }

        #endregion
    }
}
