namespace FXAutoCutPro.Core
{
    /// <summary>
    /// A snapshot of a running plan; the engine reports a fresh copy each time.
    /// </summary>
    public sealed class RunProgress
    {
        public int KeystrokesSent { get; set; }
        public int KeystrokesPlanned { get; set; }
        public int UnitsDone { get; set; }
        public int UnitsPlanned { get; set; }
        /// <summary>
        /// The last label step passed, e.g. "Cut 3 of 10"; null before the first.
        /// </summary>
        public string Label { get; set; }
    }
}
