using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace FXAutoCutPro.Infrastructure
{
    /// <summary>
    /// Per-user install without administrator rights: the exe in the user's local programs
    /// folder, Start menu and desktop shortcuts, and an entry in Installed apps.
    /// </summary>
    public static class Installer
    {
        private const string ExeName = "FXAutoCutPro.exe";
        private const string DisplayName = "FX AutoCut Pro";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\FXAutoCutPro";

        public static string CurrentExe { get { return Environment.ProcessPath; } }

        public static string InstallDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", DisplayName); }
        }

        private static string InstalledExe { get { return Path.Combine(InstallDir, ExeName); } }
        private static string StartMenuShortcut { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), DisplayName + ".lnk"); } }
        private static string DesktopShortcut { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), DisplayName + ".lnk"); } }

        public static bool RunningInstalled
        {
            get { return string.Equals(Path.GetFullPath(CurrentExe), Path.GetFullPath(InstalledExe), StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// The installed copy's version, e.g. "0.2.3"; null when there is none.
        /// </summary>
        public static string InstalledVersion
        {
            get
            {
                if (!File.Exists(InstalledExe)) return null;
                var v = FileVersionInfo.GetVersionInfo(InstalledExe);
                return v.FileMajorPart + "." + v.FileMinorPart + "." + v.FileBuildPart;
            }
        }

        /// <summary>
        /// Copying over an installed copy that is open throws IOException or
        /// UnauthorizedAccessException.
        /// </summary>
        public static void Install(bool desktopShortcut)
        {
            Directory.CreateDirectory(InstallDir);
            File.Copy(CurrentExe, InstalledExe, true);
            CreateShortcut(StartMenuShortcut);
            if (desktopShortcut) CreateShortcut(DesktopShortcut);
            Register();
            Logger.Info("Installed V" + App.Version + " to " + InstallDir);
        }

        /// <summary>
        /// Writes the per-user Installed-apps entry for the installed copy.
        /// </summary>
        public static void Register()
        {
            using var key = Registry.CurrentUser.CreateSubKey(UninstallKey);
            key.SetValue("DisplayName", DisplayName);
            key.SetValue("DisplayVersion", App.Version);
            key.SetValue("Publisher", "Bluepeak Media");
            key.SetValue("InstallLocation", InstallDir);
            key.SetValue("DisplayIcon", InstalledExe);
            key.SetValue("UninstallString", "\"" + InstalledExe + "\" --uninstall");
            key.SetValue("NoModify", 1, RegistryValueKind.DWord);
            key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
        }

        public static void LaunchInstalled(string args)
        {
            Process.Start(new ProcessStartInfo(InstalledExe, args) { UseShellExecute = false, WorkingDirectory = InstallDir });
        }

        /// <summary>
        /// Removes the shortcuts and the entry now, and the program folder (with clearData also
        /// the settings, sign-in and logs) once this process has exited, since it may run from
        /// there and still logs while it closes.
        /// </summary>
        public static void Uninstall(bool clearData)
        {
            Logger.Info("Uninstalling" + (clearData ? " with user data" : ""));
            foreach (var link in new[] { StartMenuShortcut, DesktopShortcut })
                if (File.Exists(link)) File.Delete(link);
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);

            var remove = "'" + InstallDir.Replace("'", "''") + "'";
            if (clearData) remove += ",'" + AppPaths.DataDir.Replace("'", "''") + "'";
            var script = "Wait-Process -Id " + Environment.ProcessId + " -ErrorAction SilentlyContinue; " +
                         "Remove-Item -LiteralPath " + remove + " -Recurse -Force -ErrorAction SilentlyContinue";
            Process.Start(new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -WindowStyle Hidden -Command \"" + script + "\"")
            { UseShellExecute = false, CreateNoWindow = true });
        }

        /// <summary>
        /// A shell link to the installed exe, made through the Windows Script Host's COM object.
        /// </summary>
        private static void CreateShortcut(string path)
        {
            var type = Type.GetTypeFromProgID("WScript.Shell") ?? throw new InvalidOperationException("Windows Script Host is not available to create shortcuts.");
            dynamic shell = Activator.CreateInstance(type);
            try
            {
                dynamic link = shell.CreateShortcut(path);
                link.TargetPath = InstalledExe;
                link.WorkingDirectory = InstallDir;
                link.IconLocation = InstalledExe + ",0";
                link.Save();
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
            }
        }
    }
}
