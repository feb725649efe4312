namespace FXAutoCutPro.Core
{
    /// <summary>
    /// Step types, each handled by its own branch in Execute.
    /// </summary>
    public enum StepKind
    {
        Command = 0,
        Wait = 1,
        Progress = 2
    }
}
