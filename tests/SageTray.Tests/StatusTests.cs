using System;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace SageTray.Tests
{
    public class StatusTests : FormMainTestBase
    {
        static readonly object[] c_pending = { 11, "Evening News", "Weather", 1, 30, 60 };
        static readonly object[] c_recording = { 12, "Late Movie", "", 2, -5, 120 };
        static readonly object[] c_playing = { 13, "Old Film", "", 1, -60, 90 };

        static string Tooltip(FormMain form)
        {
            return ((NotifyIcon)Members.Get(form, "notifyIcon1")).Text;
        }

        [Fact]
        public void Polling_follows_the_server_into_state_and_tooltip()
        {
            using (TestWebServer server = new TestWebServer())
            {
                server.ServeSchedule(null, null, new[] { c_pending }, null);
                FormMain form = CreateForm(DataFor(server));

                Members.Call(form, "CheckStatus", false, false);
                Assert.Equal("1 recordings within 90 minutes.\r\nClick to view schedule.", Tooltip(form));

                server.ServeSchedule(null, new[] { c_recording }, null, null);
                Members.Call(form, "CheckStatus", false, false);
                Assert.Equal(enumSageStates.Recording, Members.Get(form, "m_eState"));
                Assert.Equal("1 recordings are in process.\r\nClick to view schedule.", Tooltip(form));

                server.ServeSchedule(new[] { c_playing }, null, null, null);
                Members.Call(form, "CheckStatus", false, false);
                Assert.Equal(enumSageStates.Playing, Members.Get(form, "m_eState"));
            }
        }

        [Fact]
        public void State_precedence_follows_the_icon_preference()
        {
            using (TestWebServer server = new TestWebServer())
            {
                SageTrayData data = DataFor(server);
                FormMain form = CreateForm(data);
                WebSchedule schedule = (WebSchedule)Members.Get(typeof(FormMain), "s_schedule");

                server.ServeSchedule(new[] { c_playing }, new[] { c_recording }, new[] { c_pending }, null);
                schedule.Update(false, false, "", "", 90);
                Assert.True((bool)Members.Call(form, "UpdateSageState", true));
                Assert.Equal(enumSageStates.Playing, Members.Get(form, "m_eState"));
                data.IconPreference = enumIconPreference.Recording;
                Members.Call(form, "UpdateSageState", true);
                Assert.Equal(enumSageStates.Recording, Members.Get(form, "m_eState"));
                Assert.False((bool)Members.Call(form, "UpdateSageState", true));

                server.ServeSchedule(null, null, new[] { c_pending }, null);
                schedule.Update(false, false, "", "", 90);
                Members.Call(form, "UpdateSageState", true);
                Assert.Equal(enumSageStates.Pending, Members.Get(form, "m_eState"));
                // the warning time decides whether an airing is pending
                schedule.Update(false, false, "", "", 10);
                Members.Call(form, "UpdateSageState", true);
                Assert.Equal(enumSageStates.Idle, Members.Get(form, "m_eState"));

                Assert.True((bool)Members.Call(form, "UpdateSageState", false));
                Assert.Equal(enumSageStates.Error, Members.Get(form, "m_eState"));
            }
        }

        [Fact]
        public void Errors_count_only_after_a_first_status_and_two_raise_the_balloon()
        {
            using (TestWebServer server = new TestWebServer())
            using (TestTcpServer smtp = new TestTcpServer(null))
            {
                SageTrayData data = DataFor(server);
                data.EmailServer = "127.0.0.1";
                data.EmailUseManualSettings = true;
                data.EmailPort = smtp.Port;
                data.EmailUseSsl = false;
                data.EmailSystemError = true;
                data.EmailScheduleConflict = true;
                FormMain form = CreateForm(data);

                // before the server has answered once, errors are not counted
                Members.Call(form, "CheckStatus", false, false);
                Members.Call(form, "CheckStatus", false, false);
                Assert.False((bool)Members.Get(form, "m_bBalloonTipShown"));
                Assert.Equal(enumSageStates.Error, Members.Get(form, "m_eState"));
                Assert.StartsWith("Error Updating_Schedule: [http://127.0.0.1:", Tooltip(form));
                Assert.Equal(63, Tooltip(form).Length);

                server.ServeSchedule(null, null, new[] { c_pending }, null);
                Members.Call(form, "CheckStatus", false, false);
                server.Pages.Clear();
                Members.Call(form, "CheckStatus", false, false);
                Assert.False((bool)Members.Get(form, "m_bBalloonTipShown"));
                Members.Call(form, "CheckStatus", false, false);
                Assert.True((bool)Members.Get(form, "m_bBalloonTipShown"));

                // recovery closes the balloon; its mail goes out beside the conflict mail
                server.ServeSchedule(null, null, new[] { c_pending }, null, "Quiz");
                Members.Call(form, "CheckStatus", false, false);
                Assert.False((bool)Members.Get(form, "m_bBalloonTipShown"));
                Assert.Equal(enumSageStates.Pending, Members.Get(form, "m_eState"));
                Members.Call(form, "timerEmail_Tick", null, EventArgs.Empty);
                Assert.Contains("Subject: SageTray Notification (ERROR)", smtp.Received);
                Assert.Contains("Subject: SageTray Notification (ERROR OK)", smtp.Received);
                Assert.Contains("Subject: SageTray Notification (CONFLICTS)", smtp.Received);
            }
        }

        [Fact]
        public void A_slow_server_or_a_wrong_login_fails_the_update()
        {
            using (TestWebServer server = new TestWebServer())
            {
                server.ServeSchedule(null, null, new[] { c_pending }, null);
                server.User = "sage";
                server.Password = "secret";
                SageTrayData data = DataFor(server);
                WebSchedule schedule = new WebSchedule("127.0.0.1", server.Port, data.WebServerHomePath, data.WebServerScheduleXmlPath,
                    data.WebServerConflictsRssPath, data.WebServerPlayingXmlPath, data.WebServerPlayingBaseContext,
                    data.WebServerRecordingXmlPath, data.WebServerRecordedXmlPath, 500);

                Assert.Throws<WebException>(() => schedule.Update(true, false, "sage", "wrong", 90));
                Assert.Equal(WebSchedule.enumUpdateProgress.Reading_Home, WebSchedule.s_eProgress);
                Assert.Throws<WebException>(() => schedule.Update(false, false, "", "", 90));
                schedule.Update(true, false, "sage", "secret", 90);
                Assert.Equal(1, schedule.NumPending);

                server.DelayMs = 1500;
                WebException timeout = Assert.Throws<WebException>(() => schedule.Update(true, false, "sage", "secret", 90));
                Assert.Equal(WebExceptionStatus.Timeout, timeout.Status);

                // the program itself ends in the error state with a wrong password
                server.DelayMs = 0;
                data.LoginRequired = true;
                data.WebServerUsername = "sage";
                data.WebServerPassword = "wrong";
                FormMain form = CreateForm(data);
                Members.Call(form, "CheckStatus", false, false);
                Assert.Equal(enumSageStates.Error, Members.Get(form, "m_eState"));
            }
        }

        [Fact]
        public void Update_reports_a_change_only_when_airings_or_states_change()
        {
            using (TestWebServer server = new TestWebServer())
            {
                server.ServeSchedule(null, null, new[] { c_pending }, null);
                FormMain form = CreateForm(DataFor(server));
                WebSchedule schedule = (WebSchedule)Members.Get(typeof(FormMain), "s_schedule");

                Assert.True(schedule.Update(false, false, "", "", 90));
                Assert.False(schedule.Update(false, false, "", "", 90));
                Assert.True(schedule.Update(false, false, "", "", 10));
                server.ServeSchedule(null, null, new[] { c_pending, new object[] { 14, "Quiz", "", 2, 600, 30 } }, null);
                Assert.True(schedule.Update(false, false, "", "", 10));
            }
        }

        [Fact]
        public void Conflicts_blink_the_icon_and_name_their_count_in_the_title()
        {
            using (TestWebServer server = new TestWebServer())
            {
                server.ServeSchedule(null, null, new[] { c_pending }, null, "Evening News", "Quiz");
                FormMain form = CreateForm(DataFor(server));

                Members.Call(form, "CheckStatus", false, false);
                Assert.Contains("!! 2 Conflicts Exist !!", (string)Members.Get(form, "m_sPopupTitle"));
                Assert.True(((Timer)Members.Get(form, "timerConflict")).Enabled);

                // entries are cleared once shown; the conflicts stay for the blink
                bool bShown = (bool)Members.Get(form, "m_bConflictShown");
                Members.Call(form, "timerConflict_Tick", null, EventArgs.Empty);
                Assert.NotEqual(bShown, (bool)Members.Get(form, "m_bConflictShown"));
                Assert.True(((Timer)Members.Get(form, "timerConflict")).Enabled);

                server.ServeSchedule(null, null, new[] { c_pending }, null);
                Members.Call(form, "CheckStatus", false, false);
                Members.Call(form, "timerConflict_Tick", null, EventArgs.Empty);
                Assert.False((bool)Members.Get(form, "m_bConflictShown"));
                Assert.False(((Timer)Members.Get(form, "timerConflict")).Enabled);
            }
        }

        [Fact]
        public void A_focused_full_screen_window_holds_the_status_checks_back()
        {
            using (TestWebServer server = new TestWebServer())
            using (Form full = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = Screen.PrimaryScreen.Bounds })
            using (Form small = new Form { StartPosition = FormStartPosition.Manual, Bounds = new System.Drawing.Rectangle(10, 10, 200, 100) })
            {
                server.ServeSchedule(null, null, new[] { c_pending }, null);
                FormMain form = CreateForm(DataFor(server));
                Timer timerStatus = (Timer)Members.Get(form, "timerStatus");
                WindowManagement.InitFullscreenAppDetect();
                Members.Call(form, "CheckStatus", false, false);

                full.Show();
                Application.DoEvents();
                WindowManagement.ShowWindowWithFocus(full.Handle);
                Assert.True(WindowManagement.IsFullscreenAppRunning());
                int nRequests = server.Requests.Count;
                // an interval under the tick's own asks for a check on this tick
                timerStatus.Interval = 1;
                Members.Call(form, "timerStatus_Tick", null, EventArgs.Empty);
                timerStatus.Stop();
                Assert.Equal(nRequests, server.Requests.Count);

                small.Show();
                Application.DoEvents();
                WindowManagement.ShowWindowWithFocus(small.Handle);
                Assert.False(WindowManagement.IsFullscreenAppRunning());
                timerStatus.Interval = 1;
                Members.Call(form, "timerStatus_Tick", null, EventArgs.Empty);
                timerStatus.Stop();
                Assert.True(server.Requests.Count > nRequests);
            }
        }
    }
}
