/*
 * Installs a downloaded driver package by extracting it with 7za into a cache folder and then
 * running msiexec for three groups of components, one package at a time. Each step runs on a
 * thread-pool thread and signals a shared ManualResetEvent when done. InstallDownloadedDriver
 * waits on that event, rearms it, and checks a volatile failure flag before starting the next
 * step, so no two steps overlap. Progress is reported through events raised on the worker threads.
 * The final result is posted to the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MideRel.Core;
using Common.WinInterop.Helpers;

namespace MideRel
{
    internal sealed class Installer : DriversManagerBase
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        [Flags]
        enum MoveFileFlags
        {
            MOVEFILE_REPLACE_EXISTING = 0x00000001,
            MOVEFILE_COPY_ALLOWED = 0x00000002,
            MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004,
            MOVEFILE_WRITE_THROUGH = 0x00000008,
            MOVEFILE_CREATE_HARDLINK = 0x00000010,
            MOVEFILE_FAIL_IF_NOT_TRACKABLE = 0x00000020
        }

        private const int MAX_PATH = 260;

        private const int CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019;

        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

        public static string GetAllUsersDesktopFolderPath()
        {
            // The buffer holds MAX_PATH characters, which SHGetFolderPath fills with the all-users
            // desktop path; the result code is not checked, so the returned text is whatever the
            // buffer holds afterwards.
            StringBuilder szPath = new StringBuilder(MAX_PATH);
            SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_DESKTOPDIRECTORY, IntPtr.Zero, 0, szPath);
            return szPath.ToString();
        }

        /// <summary>
        /// Shared by the worker threads, which set it, and the installing thread, which waits on it
        /// and resets it; starts unsignalled.
        /// </summary>
        readonly ManualResetEvent _installationResetEvent = new ManualResetEvent(false);

        /// <summary>
        /// Volatile because pool threads write it and the waiting installer thread reads it after
        /// each wake-up.
        /// </summary>
        volatile bool _installationFailed;

        #region Constructor
        internal Installer(CommonData data)
            : base(data)
        {

        }
        #endregion

        public event Action<string> MsiInstallingStarted;

        void RaiseMsiInstallingStarted(string appName)
        {
            // Copying the delegate to a local first means an unsubscription between the null check
            // and the call cannot cause a null invocation; the same pattern is used by every Raise
            // method here.
            Action<string> handler = MsiInstallingStarted;
            if (handler != null)
            {
                // Runs on the thread-pool thread that performs the install, not on the UI thread.
                handler(appName);
            }
        }

        public event Action<string> MsiInstallingFinished;

        void RaiseMsiInstallingFinished(string appName)
        {
            Action<string> handler = MsiInstallingFinished;
            if (handler != null)
            {
                handler(appName);
            }
        }

        private void UnzipExistedFilesAsync()
        {
            // The work item's state argument is ignored; completion is reported only through the
            // wait handle and events.
            ThreadPool.QueueUserWorkItem(s => UnzipExistedFiles());
        }

        private void UnzipExistedFiles()
        {
            var successful = true;
            Process unzipExistedFilesProcess = null;
            try
            {
                RaiseDriversExtractingStarted(this, EventArgs.Empty);
                // The 7-Zip "e" command extracts every entry into the output folder without its
                // directory structure, so all packages end up flat in the cache folder where
                // FindComponentByName scans.
                unzipExistedFilesProcess = new Process
                                               {
                                                   StartInfo =
                                                       {
                                                           FileName = "7za.exe",
                                                           CreateNoWindow = true,
                                                           UseShellExecute = false,
                                                           Arguments =
                                                               string.Format(" e \"{0}\" -o\"{1}\"", this.CommonData.LoadedDriverName, this.CommonData.DriversInstallCacheDir)
                                                       }
                                               };

                // The hidden window style is applied only when the shared data reports Vista or
                // later; CreateNoWindow is set in all cases.
                if (this.CommonData.VistaOrLater)
                {
                    unzipExistedFilesProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                unzipExistedFilesProcess.Start();
                unzipExistedFilesProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                successful = false;
                _installationFailed = true;
                // Any failure to start or wait on the process is reported with the
                // installation-process error code.
                RaiseExceptionOccurs(new List<Error> { this.CommonData.ErrorsHolder[ErrorCode.CompatibilityManagerDriversInstallationProcessError] }, ex, true, false);
            }
            finally
            {
                // Set before DriversExtractingFinished is raised, so the waiting installer
                // thread may continue while handlers are still running. A failure sets it too,
                // and the installer then stops.
                _installationResetEvent.Set();
                if (successful)
                {
                    RaiseDriversExtractingFinished(true);
                }
                if (unzipExistedFilesProcess != null)
                {
                    unzipExistedFilesProcess.Close();
                }
            }
        }

        private void RunInstallMsiAsync(string sMsiPath, bool quiet = true, bool writeEntryToRegistry = false)
        {
            ThreadPool.QueueUserWorkItem(s => RunInstallMsiInternal(sMsiPath, quiet, writeEntryToRegistry));
        }

        private bool RunInstallMsiInternal(string sMsiPath, bool quiet = true, bool writeEntryToRegistry = false)
        {
            var successful = true;

            // A null or empty path returns false at once, without starting a process, raising
            // events or signalling the wait handle.
            if (!string.IsNullOrEmpty(sMsiPath))
            {
                Process installationProcess = null;
                try
                {
                    RaiseMsiInstallingStarted(Path.GetFileName(sMsiPath));
                    // With quiet true and writeEntryToRegistry true the arguments are ` /qn
                    // /norestart /i "path" ALLUSERS=1 `; quiet false gives /qr instead, and
                    // writeEntryToRegistry false appends ARPSYSTEMCOMPONENT=1 DESKTOP_SHORTCUTS=0.
                    installationProcess = new Process
                    {
                        StartInfo =
                            new ProcessStartInfo
                            {
                                FileName = "msiexec.exe",
                                Arguments = string.Format(" /q{1} /norestart /i \"{0}\" ALLUSERS=1 {2}", sMsiPath, quiet ? "n" : "r", writeEntryToRegistry? string.Empty : "ARPSYSTEMCOMPONENT=1 DESKTOP_SHORTCUTS=0"),
                            }
                    };

                    // The runas verb asks Windows to elevate msiexec when the current user is not
                    // in the Administrators role.
                    if (!WindowsUsersHelper.IsCurrentUserInRole(WindowsBuiltInRole.Administrator))
                    {
                        installationProcess.StartInfo.Verb = "runas";
                    }

                    installationProcess.Start();
                    installationProcess.WaitForExit();
                    // Only process start and exit are checked; the msiexec exit code is not read,
                    // so a failed package still counts as success here.
                    return true;
                }
                catch (Exception ex)
                {
                    successful = false;
                    _installationFailed = true;
                    RaiseExceptionOccurs(new List<Error> { this.CommonData.ErrorsHolder[ErrorCode.CompatibilityManagerDriversInstallationProcessError] }, ex, true, false);
                    return false;
                }
                finally
                {
                    // On failure the wait handle is signalled too, and the waiting
                    // InstallDownloadedDriver loop stops.
                    if (successful)
                    {
                        RaiseMsiInstallingFinished(Path.GetFileName(sMsiPath));
                    }
                    _installationResetEvent.Set();
                    if (installationProcess != null)
                    {
                        installationProcess.Close();
                    }
                }
            }
            return false;
        }

        private bool RunUninstallMsi(string guid)
        {
            try
            {
                // Accepts only hex digits and hyphens with optional braces, so "{12AB-34CD}"
                // passes, while null or any text with spaces or other characters returns false
                // before cmd.exe is started.
                if (guid == null || !Regex.IsMatch(guid, @"^\{?[0-9A-Fa-f\-]+\}?$"))
                {
                    return false;
                }

                // "start /MIN /wait" makes cmd.exe itself wait for msiexec, so waiting on cmd.exe
                // covers the whole uninstall.
                var p = Process.Start(
                    new ProcessStartInfo("cmd.exe", "/c start /MIN /wait msiexec.exe /x " + guid + " /quiet")
                    {
                        WindowStyle = ProcessWindowStyle.Hidden
                    });

                p.WaitForExit();
                return true;
            }
            catch (Exception)
            {
                // Any exception, including a failure to start cmd.exe, is reported only as false.
                return false;
            }
        }

        internal void InstallDownloadedDriver()
        {
            UnzipExistedFilesAsync();
            // Blocks until extraction signals. A failed step signals too and ends this call; it has
            // reported a critical error. Reset rearms the event so the next install waits for its
            // own signal.
            _installationResetEvent.WaitOne();
            _installationResetEvent.Reset();
            if (_installationFailed) return;

            // The component groups install in a fixed order: application support, then mobile
            // device support, then Bonjour support. Each package must finish and signal before the
            // next starts.
            foreach (var name in this.FindComponentByName(this.CommonData.ApplicationSupportNames))
            {
                // The name is already a path as returned by Directory.GetFiles; the final
                // arguments install each package silently and leave it listed in Programs and
                // Features.
                RunInstallMsiAsync(Path.Combine(this.CommonData.DriversInstallCacheDir, name), true, true);
                _installationResetEvent.WaitOne();
                _installationResetEvent.Reset();
                if (_installationFailed) return;
            }

            foreach (var name in this.FindComponentByName(this.CommonData.MobileDeviceSupportNames))
            {
                RunInstallMsiAsync(Path.Combine(this.CommonData.DriversInstallCacheDir, name), true, true);
                _installationResetEvent.WaitOne();
                _installationResetEvent.Reset();
                if (_installationFailed) return;
            }

            foreach (var name in this.FindComponentByName(this.CommonData.BonjourSupportNames))
            {
                RunInstallMsiAsync(Path.Combine(this.CommonData.DriversInstallCacheDir, name), true, true);
                _installationResetEvent.WaitOne();
                _installationResetEvent.Reset();
                if (_installationFailed) return;
            }

            // Reached only when every step succeeded; a failure returns earlier and leaves the
            // extracted files in place.
            RemoveSetupFiles();

            // The completion event is posted rather than raised here, so its handlers run on the
            // UI thread after this method returns.
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() => RaiseDriversInstallationProcessFinished(true)));
        }

        IEnumerable<string> FindComponentByName(IEnumerable<string> possibleNames)
        {
            // Maps each mask to its first matching file and drops masks with no match; ToList
            // scans the folder once per mask now, and two masks matching one file yield it twice.
            return possibleNames.Select(FindComponentByName).Where(tmpResult => tmpResult != string.Empty).ToList();
        }

        string FindComponentByName(string generalNameMask)
        {
            // Directory.GetFiles returns paths, not bare names, so the mask is tested against the
            // directory part too.
            var files = Directory.GetFiles(this.CommonData.DriversInstallCacheDir);
            foreach (var file in files)
            {
                // The match is unanchored and case-insensitive, so a mask such as "bonjour.*\.msi"
                // matches "C:\cache\Bonjour64.msi"; when several files match, the first one in
                // GetFiles order wins.
                if (Regex.Match(file, generalNameMask, RegexOptions.IgnoreCase).Success)
                {
                    return file;
                }
            }
            // An empty string marks "not found", which the caller filters out.
            return string.Empty;
        }

        public event Action<bool> DriversInstallationProcessFinished;

        void RaiseDriversInstallationProcessFinished(bool result)
        {
            Action<bool> handler = DriversInstallationProcessFinished;
            if (handler != null)
            {
                handler(result);
            }
        }

        public event Action<bool> DriversExtractingFinished;

        void RaiseDriversExtractingFinished(bool result)
        {
            Action<bool> handler = DriversExtractingFinished;
            if (handler != null)
            {
                handler(result);
            }
        }

        public event EventHandler DriversExtractingStarted;

        void RaiseDriversExtractingStarted(object sender, EventArgs args)
        {
            EventHandler handler = DriversExtractingStarted;
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
