using System.Collections.Generic;

namespace FXAutoCutPro.Core
{
    /// <summary>
    /// AutomationEngine calls IsTargetForeground before every keystroke; an exception thrown there
    /// ends the run as Failed rather than Stopped.
    /// </summary>
    public interface IEditorIntegration
    {
        string EditorName { get; }
        EditorStatus Detect();

        /// <summary>
        /// Bring the target window to the foreground. Returns false (with a
        /// human-readable reason) if it could not be focused.
        /// </summary>
        bool Activate(EditorStatus status, out string error);

        /// <summary>Verify, immediately before a burst of keystrokes, that the
        /// target window still owns the foreground.</summary>
        bool IsTargetForeground(EditorStatus status, out string reason);

        /// <summary>Every command the automation engine relies on.</summary>
        IReadOnlyList<CommandDefinition> Commands { get; }
    }
}
