using System;

namespace FXAutoCutPro.Core
{
    /// <summary>
    /// What Detect found of the editor at one moment. MainWindow is IntPtr.Zero while the editor
    /// has no visible window yet.
    /// </summary>
    public sealed class EditorStatus
    {
        /// <summary>
        /// A new instance on each read, so no caller can change another's copy.
        /// </summary>
        public static EditorStatus NotRunning
        {
            get { return new EditorStatus { Summary = "EDIUS not running" }; }
        }

        public bool IsRunning { get; set; }
        public int ProcessId { get; set; }
        public string ProcessName { get; set; }
        public string WindowTitle { get; set; }
        public IntPtr MainWindow { get; set; }
        public string ExecutablePath { get; set; }
        public string FileVersion { get; set; }
        public string ProductLabel { get; set; }
        /// <summary>
        /// Product label and version, e.g. "EDIUS X 10.34.12345".
        /// </summary>
        public string Summary { get; set; }
        /// <summary>
        /// Set only where something is off; null otherwise.
        /// </summary>
        public string Note { get; set; }
    }
}
