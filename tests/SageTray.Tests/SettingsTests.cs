using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SageTray.Tests
{
    public class SettingsTests : FormMainTestBase
    {
        static T Control<T>(FormMain form, string sName)
        {
            return (T)Members.Get(form, sName);
        }

        FormMain Start()
        {
            // As Application.Run does: showing the form loads it.
            FormMain form = CreateForm(null);
            form.Show();
            return form;
        }

        [Fact]
        public void Settings_stored_by_Apply_are_what_the_next_start_loads()
        {
            FormMain first = Start();
            Assert.True(File.Exists("SageTrayData.xml"));
            Assert.True(first.Visible);
            Assert.Same(Control<TabPage>(first, "tabPluginSetup"), Control<TabControl>(first, "tabControl").SelectedTab);

            Control<NumericUpDown>(first, "numericRegularPollInterval").Value = 12;
            Control<TextBox>(first, "textBoxServerAddress").Text = "recorder.local";
            Control<CheckBox>(first, "checkBoxLoginRequired").Checked = true;
            Control<ComboBox>(first, "comboIconPreference").SelectedItem = "Recording";
            Control<ComboBox>(first, "comboBoxPreventShutdown").SelectedItem = "Always";
            Control<RadioButton>(first, "radioButtonBrowserIE").Checked = true;
            Members.Call(first, "buttonApply_Click", null, EventArgs.Empty);

            // Cancel hides the window and stores nothing
            Control<TextBox>(first, "textBoxServerAddress").Text = "elsewhere.local";
            Members.Call(first, "buttonCancel_Click", null, EventArgs.Empty);
            Assert.False(first.Visible);

            FormMain second = Start();
            Assert.False(second.Visible);
            SageTrayData data = (SageTrayData)Members.Get(typeof(FormMain), "m_appData");
            Assert.Equal(12, data.RegularPollInterval);
            Assert.Equal("recorder.local", data.ServerAddress);
            Assert.True(data.LoginRequired);
            Assert.Equal(enumIconPreference.Recording, data.IconPreference);
            Assert.Equal(enumPowerPreventOptions.Always, data.PreventShutdownOption);
            Assert.False(data.OpenLinksUsingDefaultBrowser);
            Assert.Equal(12, Control<NumericUpDown>(second, "numericRegularPollInterval").Value);
            Assert.Equal("recorder.local", Control<TextBox>(second, "textBoxServerAddress").Text);
        }

        [Fact]
        public void A_damaged_settings_file_gives_defaults_and_is_replaced()
        {
            File.WriteAllText("SageTrayData.xml", "<SageTrayData><RegularPollInterval>9</Regular");
            FormMain form = CreateForm(null);
            SageTrayData data = (SageTrayData)Members.Get(form, "PersistentAppData");
            Assert.Equal(5, data.RegularPollInterval);
            Assert.False((bool)Members.Get(form, "m_bFirstStart"));
            Assert.Contains("</SageTrayData>", File.ReadAllText("SageTrayData.xml"));
        }

        [Fact]
        public void Dependent_controls_follow_their_choices()
        {
            FormMain form = Start();
            Members.Set(form, "m_bServerOptionsEnabled", true);

            Control<CheckBox>(form, "checkBoxLoginRequired").Checked = false;
            Assert.False(Control<TextBox>(form, "textWebServerPassword").Enabled);
            Control<CheckBox>(form, "checkBoxLoginRequired").Checked = true;
            Assert.True(Control<TextBox>(form, "textWebServerPassword").Enabled);
            Assert.True(Control<CheckBox>(form, "checkBoxAutoLogin").Enabled);

            Control<CheckBox>(form, "checkBoxEmailUseManualSettings").Checked = true;
            Assert.True(Control<NumericUpDown>(form, "numericEmailPort").Enabled);
            Control<CheckBox>(form, "checkBoxEmailUseManualSettings").Checked = false;
            Assert.False(Control<NumericUpDown>(form, "numericEmailPort").Enabled);
            Assert.False(Control<CheckBox>(form, "checkBoxEmailUseSsl").Enabled);

            Control<CheckBox>(form, "checkBoxShowRecorded").Checked = false;
            Assert.False(Control<NumericUpDown>(form, "numericMaxRecordedRows").Enabled);

            Control<ComboBox>(form, "comboBoxPreventSleep").SelectedItem = "Custom";
            Assert.True(Control<CheckBox>(form, "checkBoxPreventSleepWhenPending").Enabled);
            Control<ComboBox>(form, "comboBoxPreventSleep").SelectedItem = "Never";
            Assert.False(Control<CheckBox>(form, "checkBoxPreventSleepWhenPending").Enabled);
            Assert.False(Control<NumericUpDown>(form, "numericSleepWakeupTime").Enabled);

            Control<ComboBox>(form, "comboBoxPreventShutdown").SelectedItem = "Never";
            Assert.False(Control<CheckBox>(form, "checkBoxReloadStartupApps").Enabled);
            Control<ComboBox>(form, "comboBoxPreventShutdown").SelectedItem = "Always";
            Assert.True(Control<CheckBox>(form, "checkBoxReloadStartupApps").Enabled);
            Assert.False(Control<CheckBox>(form, "checkBoxPreventShutdownWhenRecording").Enabled);
        }

        [Fact]
        public void The_test_mail_reaches_the_server_with_the_typed_settings()
        {
            using (TestTcpServer smtp = new TestTcpServer(null))
            {
                FormMain form = Start();
                Control<TextBox>(form, "textBoxEmailServer").Text = "127.0.0.1";
                Control<CheckBox>(form, "checkBoxEmailUseManualSettings").Checked = true;
                Control<NumericUpDown>(form, "numericEmailPort").Value = smtp.Port;
                Control<CheckBox>(form, "checkBoxEmailUseSsl").Checked = false;
                Control<TextBox>(form, "textBoxEmailFrom").Text = "tray@example.test";
                Control<TextBox>(form, "textBoxEmailTo").Text = "owner@example.test";
                Control<TextBox>(form, "textBoxEmailSubject").Text = "Recorder";
                Control<CheckBox>(form, "checkBoxEmailSystemErrors").Checked = true;

                Members.Call(form, "buttonTestEmail_Click", null, EventArgs.Empty);
                Members.Call(form, "timerEmail_Tick", null, EventArgs.Empty);

                Assert.EndsWith("Email has been sent", Control<TextBox>(form, "textBoxTestResults").Text);
                Assert.Contains("Subject: Recorder (TEST)", smtp.Received);
                Assert.Contains("Notifications will be sent when system errors occur.", smtp.Received);
                Assert.Contains("owner@example.test", smtp.Received);
            }
        }

        [Fact]
        public void Gmail_and_yahoo_take_their_own_port_and_ssl_unless_manual()
        {
            FormMain form = Start();
            Control<CheckBox>(form, "checkBoxEmailUseManualSettings").Checked = false;
            foreach (object[] expected in new[] { new object[] { "smtp.gmail.com", 587 }, new object[] { "smtp.mail.yahoo.com", 25 } })
            {
                Control<TextBox>(form, "textBoxEmailServer").Text = (string)expected[0];
                Members.Call(form, "buttonTestEmail_Click", null, EventArgs.Empty);
                SmtpClient client = (SmtpClient)Members.Get(typeof(FormMain), "s_mailClient");
                Assert.Equal((int)expected[1], client.Port);
                Assert.True(client.EnableSsl);
            }

            Control<CheckBox>(form, "checkBoxEmailUseManualSettings").Checked = true;
            Control<NumericUpDown>(form, "numericEmailPort").Value = 2525;
            Control<CheckBox>(form, "checkBoxEmailUseSsl").Checked = false;
            Members.Call(form, "buttonTestEmail_Click", null, EventArgs.Empty);
            Assert.Equal(2525, ((SmtpClient)Members.Get(typeof(FormMain), "s_mailClient")).Port);
            Assert.False(((SmtpClient)Members.Get(typeof(FormMain), "s_mailClient")).EnableSsl);
            Control<System.Windows.Forms.Timer>(form, "timerEmail").Stop();
        }

        [Fact]
        public void The_update_check_reads_the_version_from_the_download_page()
        {
            IWebProxy previous = WebRequest.DefaultWebProxy;
            SageTrayData data = new SageTrayData();
            data.CheckUpdateTimeoutSecs = 2;
            CreateForm(data);
            try
            {
                using (TestTcpServer page = new TestTcpServer("<a href=\"/files/SageTray_1.4.0.8.msi\">SageTray_1.4.0.8.msi</a>"))
                {
                    WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", page.Port);
                    Assert.Equal("1.4.0.8", Members.Call(typeof(FormMain), "GetDownloadVersion"));
                }
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", TestWebServer.FreePort());
                Assert.Null(Members.Call(typeof(FormMain), "GetDownloadVersion"));
            }
            finally
            {
                WebRequest.DefaultWebProxy = previous;
            }
        }

        [Fact]
        public void Web_pages_open_at_the_server_with_or_without_a_leading_slash()
        {
            // The other browser choice starts iexplore.exe, here a script that logs its argument.
            string sFolder = Directory.GetCurrentDirectory();
            string sLog = Path.Combine(sFolder, "browser.log");
            File.WriteAllText(Path.Combine(sFolder, "iexplore.exe"), "#!/bin/sh\necho \"$1\" >> '" + sLog + "'\n");
            Process.Start("chmod", "+x " + Path.Combine(sFolder, "iexplore.exe")).WaitForExit();
            string sPath = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", sFolder + ":" + sPath);
            try
            {
                Utility.OpenWebPage("/sage/Home", false, "recorder.local", 8080, false, false, "sage", "frey");
                Utility.OpenWebPage("sage/DetailedInfo?MediaFileId=12", false, "recorder.local", 8443, true, true, "sage", "frey");
                for (int i = 0; i < 50 && (!File.Exists(sLog) || File.ReadAllLines(sLog).Length < 2); i++)
                    Thread.Sleep(100);
                // the two launches run side by side, so their lines come in either order
                string[] lines = File.ReadAllLines(sLog);
                Array.Sort(lines, StringComparer.Ordinal);
                Assert.Equal(new[] { "http://recorder.local:8080/sage/Home", "https://sage:frey@recorder.local:8443/sage/DetailedInfo?MediaFileId=12" },
                    lines);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", sPath);
            }
        }
    }
}
