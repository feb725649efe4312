using System.Collections.Generic;

namespace FXAutoCutPro.Infrastructure
{
    /// <summary>
    /// Everything kept between starts. SettingsWindow's reset copies every writable property from
    /// a new instance, so the initial values here are the defaults.
    /// </summary>
    public sealed class AppSettings
    {
        public double FramesPerSecond { get; set; } = 25;
        public int StartDelayMs { get; set; } = 500;
        public int CommandDelayMs { get; set; } = 100;
        public int RepeatDelayMs { get; set; } = 10;
        public bool UseTenFrameJumps { get; set; }
        public bool ConfirmBulkOperations { get; set; } = true;
        public bool AlwaysOnTop { get; set; }
        /// <summary>
        /// Null until the main window stores its position on close.
        /// </summary>
        public double? WindowLeft { get; set; }
        public double? WindowTop { get; set; }

        // Auto Cut: interval values are seconds when CutUnitSeconds, frames otherwise.
        public bool CutUnitSeconds { get; set; } = true;
        public double CutInterval { get; set; } = 2;
        public bool CutRandom { get; set; }
        public double CutRandomMin { get; set; } = 1;
        public double CutRandomMax { get; set; } = 3;
        public int CutCount { get; set; } = 10;
        public bool CutAllTracks { get; set; }

        // Clip In/Out Cut and Clip Out Cut.
        public int TrimFrames { get; set; } = 20;
        public int TrimClipCount { get; set; } = 10;
        public bool TrimRipple { get; set; }

        // Auto Transition: "Default", "1s" to "5s" or "Random".
        public int TransitionCount { get; set; } = 10;
        public string TransitionDuration { get; set; } = "Default";

        /// <summary>
        /// Command id to shortcut text, overrides only: a command with no entry uses its default.
        /// </summary>
        public Dictionary<string, string> Shortcuts { get; set; } = new Dictionary<string, string>();

        public string ServerUrl { get; set; } = "https://product.example";
        /// <summary>
        /// True until the server says otherwise, so the licence check stays in force offline.
        /// </summary>
        public bool LicenseRequired { get; set; } = true;
        public bool AutoUpdate { get; set; } = true;
        public string UpdateChannel { get; set; } = "stable";
        public string SkippedVersion { get; set; }
    }
}
