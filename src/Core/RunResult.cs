using System;

namespace FXAutoCutPro.Core
{
    /// <summary>
    /// How a run ended, with the counts it reached and a message for the user.
    /// </summary>
    public sealed class RunResult
    {
        public RunOutcome Outcome { get; set; }
        public string Message { get; set; }
        public int KeystrokesSent { get; set; }
        public int KeystrokesPlanned { get; set; }
        public int UnitsDone { get; set; }
        public int UnitsPlanned { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
