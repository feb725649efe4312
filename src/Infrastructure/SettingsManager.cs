using System;
using System.IO;
using System.Text.Json;

namespace FXAutoCutPro.Infrastructure
{
    /// <summary>
    /// Reads and writes AppSettings as JSON in AppPaths.SettingsFile.
    /// </summary>
    public static class SettingsManager
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };
        private static AppSettings _current;

        /// <summary>
        /// The instance the last Load returned, so code outside the UI reads the settings in use;
        /// loaded on first read when nothing has loaded them yet.
        /// </summary>
        public static AppSettings Current { get { return _current ?? Load(); } }

        /// <summary>
        /// A missing file gives defaults; an unreadable one gives defaults and a log line.
        /// </summary>
        public static AppSettings Load()
        {
            var settings = new AppSettings();
            try
            {
                if (File.Exists(AppPaths.SettingsFile))
                    settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(AppPaths.SettingsFile), Options) ?? new AppSettings();
                if (settings.Shortcuts == null) settings.Shortcuts = new System.Collections.Generic.Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                Logger.Error("Settings file could not be read; defaults are used", ex);
                settings = new AppSettings();
            }
            _current = settings;
            return settings;
        }

        /// <summary>
        /// Writes a temporary file beside the real one and moves it into place, so a crash never
        /// leaves half a file.
        /// </summary>
        public static void Save(AppSettings settings)
        {
            Directory.CreateDirectory(AppPaths.DataDir);
            var tmp = AppPaths.SettingsFile + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(settings, Options));
            File.Move(tmp, AppPaths.SettingsFile, true);
        }
    }
}
