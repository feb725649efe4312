using System;
using System.IO;
using System.Text.Json;
using FXAutoCutPro.Infrastructure;
using Xunit;

namespace FXAutoCutPro.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void EverySetting_ComesBackFromSaveThenLoad()
        {
            var saved = new AppSettings { FramesPerSecond = 29.97, WindowLeft = 120, SkippedVersion = "0.3.0" };
            saved.Shortcuts["edit.trimIn"] = "Ctrl+K";
            SettingsManager.Save(saved);

            var loaded = SettingsManager.Load();

            // Comparing the JSON checks every public property without listing them.
            Assert.Equal(JsonSerializer.Serialize(saved), JsonSerializer.Serialize(loaded));
            Assert.Same(loaded, SettingsManager.Current);
            // No .tmp file may remain beside the settings after Save.
            Assert.False(File.Exists(AppPaths.SettingsFile + ".tmp"));
        }

        [Fact]
        public void CorruptFile_LoadsAsDefaults()
        {
            Directory.CreateDirectory(AppPaths.DataDir);
            // Truncated JSON.
            File.WriteAllText(AppPaths.SettingsFile, "{ \"FramesPerSecond\": 50, ");

            var loaded = SettingsManager.Load();

            Assert.Equal(JsonSerializer.Serialize(new AppSettings()), JsonSerializer.Serialize(loaded));
            // The default keeps the licence required, so a corrupt file never switches it off.
            Assert.True(loaded.LicenseRequired);
            File.Delete(AppPaths.SettingsFile);
        }

        [Fact]
        public void Prune_RemovesOldLogsAndKeepsToday()
        {
            Logger.Info("today");
            var old = Path.Combine(Logger.LogDirectory, "log-2020-01-01.txt");
            File.WriteAllText(old, "old");
            // Both the date in the name and the write time are older than the 14 days kept.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-20));

            Logger.Prune(14);

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(Logger.CurrentLogFile));
        }
    }
}
