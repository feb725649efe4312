namespace FXAutoCutPro.Core
{
    /// <summary>
    /// Final state of a run, as set by AutomationEngine's Finish.
    /// </summary>
    public enum RunOutcome
    {
        Completed = 0,
        Stopped = 1,
        Failed = 2
    }
}
