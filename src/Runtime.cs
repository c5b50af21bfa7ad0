/*
 * Restarts programs on background threads. One path looks up the SageTV install folder in the
 * registry and starts SageTv.exe. The other first walks the per-user and machine Run keys and the
 * per-user and common Startup folders, starting each target, and then does the SageTV step. Every
 * start goes through StartIfNotRunning, which skips a program whose process name is already
 * running and ignores start failures.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IWshRuntimeLibrary;
using Microsoft.Win32;

namespace SageTray
{
    /// <summary>
    /// Starts again, after a prevented shutdown, what the shutdown had closed: the programs Windows
    /// starts at logon and the SageTV client.
    /// </summary>
    static class Runtime
    {
        private const string c_sRunKeyName = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string c_sRelativePathToSageTv = @"SageTV\SageTv.exe";

        public static void SpawnThreadToRestoreSageTv()
        {
            StartThread(RestoreSageTv);
        }

        public static void SpawnThreadToRestoreStartupProcesses()
        {
            // SageTV comes after the startup entries on the same thread, so a SageTv.exe already
            // started from a Run entry or shortcut is found by name and not started again.
            StartThread(delegate()
            {
                RestoreStartupProcesses();
                RestoreSageTv();
            });
        }

        private static void StartThread(ThreadStart start)
        {
            Thread thread = new Thread(start);
            // Background threads do not keep the application alive when it exits.
            thread.IsBackground = true;
            thread.Start();
        }

        private static void RestoreSageTv()
        {
            SageTrayData appData = new SageTrayData();
            string sSagePath = (string)Registry.GetValue(appData.SageInstallRegKeyName, appData.SageInstallRegValueName, null);
            if (sSagePath == null)
            {
                // When the first key gives no value, the 64-bit key name is tried; the value found
                // is joined to SageTV\SageTv.exe with no separator added.
                sSagePath = (string)Registry.GetValue(appData.SageInstallRegKeyName64, appData.SageInstallRegValueName, null);
            }
            if (sSagePath != null)
            {
                StartIfNotRunning(sSagePath + c_sRelativePathToSageTv, "");
            }
        }

        private static void RestoreStartupProcesses()
        {
            foreach (RegistryKey keyRoot in new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey keyRun = keyRoot.OpenSubKey(c_sRunKeyName))
                {
                    if (keyRun == null)
                        continue;
                    foreach (string sName in keyRun.GetValueNames())
                    {
                        string sCommand = Environment.ExpandEnvironmentVariables(keyRun.GetValue(sName).ToString()).Trim();
                        // Splits the program from its arguments. "C:\A B\x.exe" /m splits after
                        // the closing quote, giving C:\A B\x.exe and /m, while C:\x.exe /m splits
                        // at the space. With no space, or a quote never closed, nSplit comes out
                        // as -1 or 0 and the whole command is taken as the program.
                        int nSplit = sCommand.StartsWith("\"") ? sCommand.IndexOf('"', 1) + 1 : sCommand.IndexOf(' ');
                        if (nSplit <= 0)
                            nSplit = sCommand.Length;
                        StartIfNotRunning(sCommand.Substring(0, nSplit).Trim('"'), sCommand.Substring(nSplit).Trim());
                    }
                }
            }

            WshShell shell = new WshShell();
            foreach (Environment.SpecialFolder eFolder in new Environment.SpecialFolder[] { Environment.SpecialFolder.Startup, Environment.SpecialFolder.CommonStartup })
            {
                string sFolder = Environment.GetFolderPath(eFolder);
                if (sFolder == "" || !Directory.Exists(sFolder))
                    continue;
                foreach (string sLink in Directory.GetFiles(sFolder, "*.lnk"))
                {
                    IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(sLink);
                    StartIfNotRunning(shortcut.TargetPath, shortcut.Arguments);
                }
            }
        }

        private static void StartIfNotRunning(string sFile, string sArguments)
        {
            // The process name is the file name without its folder and without .exe, as
            // GetProcessesByName expects; for example, C:\Tools\Foo.exe gives Foo, and a path
            // ending in a slash gives "" so nothing is started.
            string sName = sFile.Substring(sFile.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            if (sName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                sName = sName.Substring(0, sName.Length - 4);
            try
            {
                if (sName != "" && Process.GetProcessesByName(sName).Length == 0)
                {
                    Process.Start(sFile, sArguments);
                }
            }
            catch
            {
                // a program that cannot be started is left for the user
            }
        }
    }
}
