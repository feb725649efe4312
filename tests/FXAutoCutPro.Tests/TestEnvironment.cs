using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

// The tests share static state (the settings in use, the user32 stand-in), so none run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FXAutoCutPro.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// Points the per-user data folder (AppPaths) at a fresh temporary folder before any test
        /// runs, so no test reads or writes this user's real settings, licence or logs.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryDataFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "fxautocut-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(dir, true); } catch (IOException) { } };
        }

        public static string RepoFile(string relative)
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, relative);
                if (File.Exists(candidate)) return candidate;
            }
            throw new FileNotFoundException(relative);
        }
    }

    /// <summary>
    /// Runs stubs/EDIUS, the editor's stand-in process, until disposed.
    /// </summary>
    public sealed class EditorProcess : IDisposable
    {
        public Process Process { get; }

        public EditorProcess()
        {
            Process = Process.Start(new ProcessStartInfo(TestEnvironment.RepoFile("stubs/EDIUS")) { UseShellExecute = false });
            // The name shows once the script has started under it.
            for (var i = 0; i < 100 && !Process.GetProcessesByName("EDIUS").Any(p => p.Id == Process.Id); i++) Thread.Sleep(20);
        }

        public void Dispose()
        {
            Process.Kill(true);
            Process.WaitForExit();
            Process.Dispose();
        }
    }
}
