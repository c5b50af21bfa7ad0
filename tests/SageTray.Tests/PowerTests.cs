using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using Xunit;

namespace SageTray.Tests
{
    public class PowerTests : FormMainTestBase
    {
        FormMain PowerForm(enumPowerPreventOptions eSleep, enumPowerPreventOptions eShutdown, enumSageStates eState)
        {
            SageTrayData data = new SageTrayData();
            data.PreventSleepOption = eSleep;
            data.PreventShutdownOption = eShutdown;
            data.WakeMonitorOnResume = false;
            FormMain form = CreateForm(data);
            Members.Set(form, "m_eState", eState);
            return form;
        }

        [Fact]
        public void A_state_change_blocks_and_then_allows_sleep_and_shutdown()
        {
            FormMain form = PowerForm(enumPowerPreventOptions.Custom, enumPowerPreventOptions.Custom, enumSageStates.Recording);
            Members.Call(form, "ApplyPowerOptions");
            Assert.True(PowerManagement.IsSleepBlocked());
            Assert.True(PowerManagement.IsShutdownBlocked());

            Members.Set(form, "m_eState", enumSageStates.Idle);
            Members.Call(form, "ApplyPowerOptions");
            Assert.False(PowerManagement.IsSleepBlocked());
            Assert.False(PowerManagement.IsShutdownBlocked());
        }

        [Fact]
        public void Never_custom_and_always_decide_sleep_shutdown_and_their_reason()
        {
            FormMain form = PowerForm(enumPowerPreventOptions.Never, enumPowerPreventOptions.Always, enumSageStates.Recording);
            Assert.True((bool)Members.Call(form, "IsSleepAllowed"));
            Assert.False((bool)Members.Call(form, "IsShutdownAllowed"));
            Assert.Equal("never", Members.Call(form, "GetPowerPreventConditionsString", enumPowerPreventOptions.Never, false));
            Assert.Equal("always", Members.Call(form, "GetPowerPreventConditionsString", enumPowerPreventOptions.Always, true));

            SageTrayData data = (SageTrayData)Members.Get(typeof(FormMain), "m_appData");
            data.PreventSleepOption = enumPowerPreventOptions.Custom;
            data.PreventShutdownOption = enumPowerPreventOptions.Custom;
            data.PreventSleepWhenRecording = false;
            data.PreventShutdownWhenPlaying = false;
            Assert.True((bool)Members.Call(form, "IsSleepAllowed"));
            Assert.False((bool)Members.Call(form, "IsShutdownAllowed"));
            Assert.Equal("when state is playing, pending", Members.Call(form, "GetPowerPreventConditionsString", enumPowerPreventOptions.Custom, false));
            Assert.Equal("when state is recording, pending", Members.Call(form, "GetPowerPreventConditionsString", enumPowerPreventOptions.Custom, true));

            Members.Set(form, "m_eState", enumSageStates.Playing);
            Assert.False((bool)Members.Call(form, "IsSleepAllowed"));
            Assert.True((bool)Members.Call(form, "IsShutdownAllowed"));
            Members.Set(form, "m_eState", enumSageStates.Idle);
            Assert.True((bool)Members.Call(form, "IsSleepAllowed"));

            // without server options nothing is blocked
            data.PreventSleepOption = enumPowerPreventOptions.Always;
            Members.Set(form, "m_bServerOptionsEnabled", false);
            Assert.True((bool)Members.Call(form, "IsSleepAllowed"));
        }

        static Message Send(FormMain form, int nMsg, int nWParam)
        {
            object[] args = { Message.Create(form.Handle, nMsg, new IntPtr(nWParam), IntPtr.Zero) };
            Members.Call(form, "WndProc", args);
            return (Message)args[0];
        }

        [Fact]
        public void Power_messages_are_refused_while_sleep_is_blocked()
        {
            FormMain form = PowerForm(enumPowerPreventOptions.Always, enumPowerPreventOptions.Never, enumSageStates.Idle);
            Members.Call(form, "ApplyPowerOptions");

            Assert.Equal(new IntPtr(0x424D5144), Send(form, WindowManagement.WM_POWERBROADCAST, WindowManagement.PBT_APMQUERYSUSPEND).Result);
            Assert.True((bool)Members.Get(form, "m_bShowSleepPreventedReason"));
            Assert.Equal(new IntPtr(-1), Send(form, 0x0048, 1).Result);

            object wakeup = Members.Get(form, "m_wakeup");
            Send(form, WindowManagement.WM_POWERBROADCAST, WindowManagement.PBT_APMSUSPEND);
            Assert.NotSame(wakeup, Members.Get(form, "m_wakeup"));

            // once sleep is allowed, the query goes through
            Members.Set(form, "m_bShowSleepPreventedReason", false);
            ((SageTrayData)Members.Get(typeof(FormMain), "m_appData")).PreventSleepOption = enumPowerPreventOptions.Never;
            Members.Call(form, "ApplyPowerOptions");
            Assert.NotEqual(new IntPtr(0x424D5144), Send(form, WindowManagement.WM_POWERBROADCAST, WindowManagement.PBT_APMQUERYSUSPEND).Result);
            Assert.False((bool)Members.Get(form, "m_bShowSleepPreventedReason"));
        }

        [Fact]
        public void The_wake_up_timer_fires_on_the_UI_thread_and_asks_for_the_notice()
        {
            FormMain form = PowerForm(enumPowerPreventOptions.Always, enumPowerPreventOptions.Never, enumSageStates.Idle);
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            WakeUpTimer wakeup = new WakeUpTimer();
            Members.Set(form, "m_wakeup", wakeup);
            int nTickThread = 0;
            wakeup.Tick += delegate { nTickThread = Thread.CurrentThread.ManagedThreadId; };
            wakeup.Tick += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, "WakeUpTimer_Tick");

            DateTime armed = DateTime.Now;
            wakeup.SetWakeUpTime(armed.AddSeconds(1));
            while (nTickThread == 0 && DateTime.Now < armed.AddSeconds(10))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(DateTime.Now >= armed.AddSeconds(1));
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, nTickThread);
            Assert.True((bool)Members.Get(form, "m_bShowWakeupReason"));
        }

        [Fact]
        public void Closing_is_cancelled_unless_an_exit_or_an_allowed_shutdown()
        {
            FormMain form = PowerForm(enumPowerPreventOptions.Never, enumPowerPreventOptions.Always, enumSageStates.Idle);
            Members.Call(form, "ApplyPowerOptions");

            FormClosingEventArgs shutdown = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
            Members.Call(form, "FormMain_FormClosing", form, shutdown);
            Assert.True(shutdown.Cancel);
            Assert.True((bool)Members.Get(form, "m_bRestoreStartupProcesses"));

            // the next tick starts the programs of the Run key again
            string sProgram = Path.Combine(Directory.GetCurrentDirectory(), "startup-probe");
            string sLog = sProgram + ".log";
            File.WriteAllText(sProgram, "#!/bin/sh\necho \"ran $1\" >> '" + sLog + "'\n");
            Process.Start("chmod", "+x " + sProgram).WaitForExit();
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                run.SetValue("SageTrayTestProbe", "\"" + sProgram + "\" again");
                try
                {
                    Members.Call(form, "CheckPowerEventFlags");
                    for (int i = 0; i < 50 && !File.Exists(sLog); i++)
                        Thread.Sleep(100);
                    Assert.Equal("ran again", File.ReadAllText(sLog).Trim());
                    Assert.False((bool)Members.Get(form, "m_bRestoreStartupProcesses"));
                }
                finally
                {
                    run.DeleteValue("SageTrayTestProbe");
                }
            }

            FormClosingEventArgs user = new FormClosingEventArgs(CloseReason.UserClosing, false);
            Members.Call(form, "FormMain_FormClosing", form, user);
            Assert.True(user.Cancel);
            Assert.False(form.Visible);

            ((SageTrayData)Members.Get(typeof(FormMain), "m_appData")).PreventShutdownOption = enumPowerPreventOptions.Never;
            Members.Call(form, "ApplyPowerOptions");
            FormClosingEventArgs allowed = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
            Members.Call(form, "FormMain_FormClosing", form, allowed);
            Assert.False(allowed.Cancel);
        }
    }
}
