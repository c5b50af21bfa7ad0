/*
 * Wraps user32 and kernel32 calls for power-broadcast message constants, a check for a full-screen
 * foreground window, foreground-focus permissions and a working-set trim. InitFullscreenAppDetect
 * must run before IsFullscreenAppRunning, because the check compares the foreground window with
 * the desktop and shell handles it caches. Until then both cached handles are zero, so the desktop
 * and shell windows would be measured like any other window.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SageTray
{
    static class WindowManagement
    {
        public const int WM_POWERBROADCAST = 0x0218;
        public const int PBT_APMQUERYSUSPEND = 0x0000;
        public const int PBT_APMQUERYSTANDBY = 0x0001;
        public const int PBT_APMSUSPEND = 0x0004;
        public const int PBT_APMSTANDBY = 0x0005;

        /// <summary>
        /// With ASFW_ANY, any process may set the foreground window.
        /// </summary>
        const int ASFW_ANY = -1;

        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool AllowSetForegroundWindow(int dwProcessId);

        [DllImport("user32.dll")]
        static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        static extern IntPtr GetShellWindow();

        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        static extern bool SetProcessWorkingSetSize(IntPtr hProcess, int min, int max);

        private static IntPtr s_hDesktop = IntPtr.Zero;
        private static IntPtr s_hShell = IntPtr.Zero;

        public static void InitFullscreenAppDetect()
        {
            s_hDesktop = GetDesktopWindow();
            s_hShell = GetShellWindow();
        }

        /// <summary>
        /// True when the foreground window, other than the desktop or the shell, covers its whole
        /// screen.
        /// </summary>
        public static bool IsFullscreenAppRunning()
        {
            IntPtr hWnd = GetForegroundWindow();
            if (hWnd == IntPtr.Zero || hWnd == s_hDesktop || hWnd == s_hShell)
            {
                return false;
            }

            RECT rect;
            if (!GetWindowRect(hWnd, out rect))
            {
                return false;
            }
            // Screen.FromHandle picks the monitor holding the largest part of the window, so the
            // test works per monitor.
            System.Drawing.Rectangle bounds = Screen.FromHandle(hWnd).Bounds;
            // Each edge must reach or pass the screen's edge, so a window the size of the monitor
            // or larger counts, while a maximized window that leaves the taskbar visible does not.
            return rect.Left <= bounds.Left && rect.Top <= bounds.Top &&
                   rect.Right >= bounds.Right && rect.Bottom >= bounds.Bottom;
        }

        public static void AllowForegroundWindows()
        {
            AllowSetForegroundWindow(ASFW_ANY);
        }

        public static void ShowWindowWithFocus(IntPtr hWnd)
        {
            SetForegroundWindow(hWnd);
        }

        public static void GiveProcessFocus(Process process)
        {
            if (process != null)
            {
                // A null process is ignored; this only grants that process the right to take the
                // foreground and brings no window forward.
                AllowSetForegroundWindow(process.Id);
            }
        }

        /// <summary>
        /// Collects garbage, then trims the working set.
        /// </summary>
        public static void OptimizeMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Passing -1 for both sizes asks Windows to remove as many pages as it can from the
            // working set; the collection and finalizers run first so freed objects are gone
            // before the trim.
            SetProcessWorkingSetSize(GetCurrentProcess(), -1, -1);
        }
    }
}
