using System;
using System.IO;

namespace FXAutoCutPro.Infrastructure
{
    /// <summary>
    /// The per-user data folder and the files kept in it. Read on each access, so the folder
    /// follows the environment the process sees at that moment.
    /// </summary>
    public static class AppPaths
    {
        public static string DataDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FXAutoCutPro"); }
        }

        public static string SettingsFile { get { return Path.Combine(DataDir, "settings.json"); } }
        public static string LogDir { get { return Path.Combine(DataDir, "logs"); } }
        /// <summary>
        /// The signed licence as the server sent it; outside the program folder, so it outlives
        /// updates and reinstalls.
        /// </summary>
        public static string LicenseFile { get { return Path.Combine(DataDir, "licence.json"); } }
        public static string UpdatesDir { get { return Path.Combine(DataDir, "updates"); } }
    }
}
