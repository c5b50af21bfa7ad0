/*
 * Arms a Windows waitable timer for an absolute local time with resume set, so a sleeping machine
 * wakes. A background thread waits for the timer, closes the handle and hands Tick back through
 * the SynchronizationContext captured when the time was set. Each call arms its own timer and
 * thread; none cancels an earlier one.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SageTray
{
    /// <summary>
    /// A Windows waitable timer that resumes the computer at the time given; Tick is raised on the
    /// thread that armed it (the UI thread) once the timer fires.
    /// </summary>
    class WakeUpTimer
    {
        public event EventHandler Tick;

        const uint INFINITE = 0xFFFFFFFF;
        const uint WAIT_OBJECT_0 = 0;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr CreateWaitableTimer(IntPtr lpTimerAttributes, bool bManualReset, string lpTimerName);

        [DllImport("kernel32.dll")]
        static extern bool SetWaitableTimer(IntPtr hTimer, [In] ref long pDueTime, int lPeriod, IntPtr pfnCompletionRoutine,
            IntPtr lpArgToCompletionRoutine, bool fResume);

        [DllImport("kernel32.dll")]
        static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr hObject);

        public void SetWakeUpTime(DateTime time)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            // ToFileTime converts local time to a UTC FILETIME; a positive due time is absolute,
            // not relative.
            long lDueTime = time.ToFileTime();
            IntPtr hTimer = CreateWaitableTimer(IntPtr.Zero, true, null);
            SetWaitableTimer(hTimer, ref lDueTime, 0, IntPtr.Zero, IntPtr.Zero, true);

            Thread thread = new Thread(delegate()
            {
                bool bFired = (WaitForSingleObject(hTimer, INFINITE) == WAIT_OBJECT_0);
                CloseHandle(hTimer);
                if (bFired)
                {
                    // Without a captured context, such as when called off the UI thread, Tick is
                    // raised on the waiting thread.
                    if (context != null)
                        context.Post(delegate(object state) { OnTick(); }, null);
                    else
                        OnTick();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void OnTick()
        {
            // Copied first so that a handler removed meanwhile cannot leave a null delegate
            // between the check and the call.
            EventHandler handler = Tick;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
