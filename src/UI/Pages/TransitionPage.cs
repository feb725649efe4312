/*
 * Builds the Auto Transition page, where the count and the length choice are written directly into
 * settings. Start_Click builds a plan with EdiusTaskBuilder.AutoTransition and runs it, reporting
 * an ArgumentException as a settings error. No control here depends on another, so there is no
 * Refresh step.
 */
using System;
using System.Windows;
using FXAutoCutPro.Integrations.Edius;
using FXAutoCutPro.UI.Controls;

namespace FXAutoCutPro.UI.Pages;

/// <summary>Auto Transition: edit point count, default transition with default, 1–5 s or random length.</summary>
public sealed class TransitionPage : System.Windows.Controls.UserControl
{
    /// <summary>
    /// Stored setting values, in the same order as the segment labels below. The segment index maps
    /// straight into this array, so the two lists have to stay aligned. The stored form is "1s"
    /// while the labels read "1 s".
    /// </summary>
    private static readonly string[] Durations = ["Default", "1s", "2s", "3s", "4s", "5s", "Random"];
    private readonly AppController _app = AppController.Current;

    public TransitionPage()
    {
        var s = _app.Settings;
        // A stored value that is not in the list makes IndexOf return -1, which Math.Max turns
        // into 0, selecting Default.
        int idx = Math.Max(0, Array.IndexOf(Durations, s.TransitionDuration));

        var panel = Ui.Stack(
            Ui.Card("EDIT POINTS",
                Ui.Row("FX count", Ui.Number(s.TransitionCount, 1, 500, 1, 0, v => { s.TransitionCount = (int)v; }),
                    "How many edit points after the cursor get a transition.", 112)),
            Ui.Card("TRANSITION LENGTH",
                Ui.Segmented(
                    [
                        ("Default", "Set Default Transition (Ctrl+P): uses the default length set in EDIUS."),
                        ("1 s", "Set Transition (1 sec) — Alt+1"),
                        ("2 s", "Set Transition (2 sec) — Alt+2"),
                        ("3 s", "Set Transition (3 sec) — Alt+3"),
                        ("4 s", "Set Transition (4 sec) — Alt+4"),
                        ("5 s", "Set Transition (5 sec) — Alt+5"),
                        ("Random", "Each edit point gets a random 1–5 second transition."),
                    ],
                    idx,
                    i => { s.TransitionDuration = Durations[i]; },
                    minWidth: 40),
                Ui.Muted("The transition type is the one marked as Default in the EDIUS Effect palette (right-click a transition › Set as Default).", top: 4)),
            Ui.Primary("", "Start Auto Transition",
                "Applies transitions in EDIUS from the current timeline cursor. A confirmation is shown first.",
                Start_Click),
            Ui.Muted("Random transition TYPE from an Effect-palette folder (original Random FX) is not available yet: EDIUS has no keyboard command to pick a palette effect. See the pending feature list.")
        );
        Content = Ui.Scroll(panel);
    }

    private async void Start_Click(object sender, RoutedEventArgs e)
    {
        var s = _app.Settings;
        _app.SaveSettings();
        try
        {
            // The current tick count is passed to the plan builder along with the count and the
            // duration.
            var plan = EdiusTaskBuilder.AutoTransition(s.TransitionCount, s.TransitionDuration, Environment.TickCount);
            await _app.RunAsync(plan, Ui.OwnerOf(this));
        }
        catch (ArgumentException ex)
        {
            DialogWindow.Error(Ui.OwnerOf(this), "Check the settings", ex.Message);
        }
    }
}
