namespace FXAutoCutPro.Core
{
    /// <summary>
    /// Delays the engine waits after each keystroke; AppController clamps them before a run.
    /// </summary>
    public sealed class TimingOptions
    {
        public int CommandDelayMs { get; set; }
        public int RepeatDelayMs { get; set; }
    }
}
