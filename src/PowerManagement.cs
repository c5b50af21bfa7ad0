/*
 * Keeps the machine awake or lets it sleep, blocks or allows shutdown with a reason tied to a
 * window, and can turn the display back on when Windows reports a power event. Two static flags
 * record the last block or allow call so callers can query them. Enabling the wake monitor starts
 * a thread that creates a WMI watcher on Win32_PowerManagementEvent. Its handler checks the wake
 * flag on each event. Disabling stops the thread before it detaches and disposes the watcher. All
 * state is static and shared by every caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Management;
using System.Threading;
using System.Security.Principal;

namespace SageTray
{
    static class PowerManagement
    {
        /// <summary>
        /// Flags for SetThreadExecutionState; ES_CONTINUOUS makes the other flags persist until the
        /// next call that passes ES_CONTINUOUS, instead of resetting the idle timer only once.
        /// </summary>
        const uint ES_SYSTEM_REQUIRED = 0x00000001;
        const uint ES_DISPLAY_REQUIRED = 0x00000002;
        const uint ES_AWAYMODE_REQUIRED = 0x00000040;
        const uint ES_CONTINUOUS = 0x80000000;
        /// <summary>
        /// These mirror the most recent Block and Allow calls; they are set before the native call
        /// and do not reflect whether it succeeded.
        /// </summary>
        private static bool m_bShutdownBlocked = false;
        private static bool m_bSleepBlocked = false;
        /// <summary>
        /// The event handler reads this on each event, so any event handled after it is cleared
        /// does nothing.
        /// </summary>
        private static bool m_bWakeMonitorOnResume = false;

        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(uint esFlags);

        [DllImport("kernel32.dll")]
         static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        static extern bool SetProcessWorkingSetSize(IntPtr hProcess, int min, int max);

        [DllImport("user32.dll")]
        static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, [System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPWStr)] String pwszReason);

        [DllImport("user32.dll")]
        static extern bool ShutdownBlockReasonDestroy(IntPtr hWnd);

        public static bool IsShutdownBlocked()
        {
            return m_bShutdownBlocked;
        }

        public static bool IsSleepBlocked()
        {
            return m_bSleepBlocked;
        }

        #region ShutdownBlockReasonCreate/Destory
        public static void BlockShutdown(IntPtr hWnd, string sReason)
        {
            m_bShutdownBlocked = true;
            // Shutdown block reasons exist only from Windows major version 6 on; on older systems
            // only the flag changes.
            if (Environment.OSVersion.Version.Major > 5)
            {
                ShutdownBlockReasonCreate(hWnd, sReason);
            }
        }

        public static void AllowShutdown(IntPtr hWnd)
        {
            m_bShutdownBlocked = false;
            if (Environment.OSVersion.Version.Major > 5)
            {
                ShutdownBlockReasonDestroy(hWnd);
            }
        }
        #endregion

        #region SetThreadExecutionState
        public static void BlockSleep()
        {
            //Allow the system stay turned on
            m_bSleepBlocked = true;
            // Away mode plus system-required keeps the machine running, while the display may
            // still turn off, until AllowSleep replaces these flags.
            SetThreadExecutionState(ES_CONTINUOUS | ES_AWAYMODE_REQUIRED | ES_SYSTEM_REQUIRED);
        }
        //Enable going to sleep
        public static void AllowSleep()
        {
            m_bSleepBlocked = false;
            SetThreadExecutionState(ES_CONTINUOUS);//disables away mode
        }

        public static void EnableWakeMonitorOnResume()
        {
            m_bWakeMonitorOnResume = true;

            //Employ a thread to listen for OS wakeup events; the thread is set at once, the
            //watcher only once the thread runs
            if (s_threadSystemManagement==null)
            {
	            // The null check means repeated calls start at most one thread; the watcher it
	            // creates stays alive after the thread's method returns.
	            s_threadSystemManagement = new Thread(new ThreadStart(ThreadStartManagementEventWatcher));
                s_threadSystemManagement.Start();
            }
        }
        public static void DisableWakeMonitorOnResume()
        {
            m_bWakeMonitorOnResume = false;

            // The thread is stopped first, so it can no longer set a watcher; the watcher is then
            // unhooked and disposed, so no event reaches the handler after this point.
            if (s_threadSystemManagement != null)
            {
                // Abort has no effect on a thread that has already finished; Join waits until it
                // has ended before the reference is dropped.
                s_threadSystemManagement.Abort();
                s_threadSystemManagement.Join();
                s_threadSystemManagement = null;
            }
            if (s_watcher!=null)
            {            
                s_watcher.EventArrived -= new EventArrivedEventHandler(ProcessManagementEvent);
                s_watcher.Dispose();
                s_watcher = null;
            }
        }
        static private void WakeMonitor()
        {
            // ES_DISPLAY_REQUIRED with the system-required bit forces the display on. The call
            // returns the previous state, which is restored after one second, so a sleep block set
            // by BlockSleep stays in effect.
            uint res = (uint)(SetThreadExecutionState(ES_DISPLAY_REQUIRED | 0x1 | ES_CONTINUOUS));
            Thread.Sleep(1000);
            SetThreadExecutionState(res);
        }

        static private void ThreadStartManagementEventWatcher()
        {
            try
            {
                // The query runs against the local root\cimv2 namespace. Any failure while
                // creating or starting the watcher is swallowed, which leaves s_watcher null or
                // unstarted and the monitor inactive without notice.
                WqlEventQuery q = new WqlEventQuery("Select * from Win32_PowerManagementEvent"); 
                s_watcher = new ManagementEventWatcher(new ManagementScope("\\\\.\\root\\cimv2"), q);
                s_watcher.EventArrived += new EventArrivedEventHandler(ProcessManagementEvent);
                s_watcher.Start();
            }
            catch
            {
            }
        }
        static private void ProcessManagementEvent(object sender, EventArrivedEventArgs e)
        {
            if (m_bWakeMonitorOnResume)
            {
                // EventType comes from the WMI event object; only value 18 wakes the monitor, and
                // every other type is ignored.
                int iType = Convert.ToInt32(e.NewEvent.Properties["EventType"].Value);
                switch (iType)
                {
                    //  18 (0x12) power status change (checks SystemPowerState for power source changes)
                    case 18:
                        try
                        {
                            // Errors are swallowed so the handler never throws back into the WMI
                            // event callback.
                            WakeMonitor();
                        }
                        catch
                        {}
                        break;
                }
            }
        }

        #endregion
        private static System.Management.ManagementEventWatcher s_watcher;
        private static Thread s_threadSystemManagement = null;

        public static void ShowDebugPopup(string sMessage)
        {
        }
    }
}
