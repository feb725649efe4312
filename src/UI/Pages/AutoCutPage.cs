/*
 * Builds the Auto Cut settings panel. Every edit is written straight into the shared settings
 * object and then calls Refresh, so the visible rows and the summary line follow the current
 * values. Refresh shows either the single interval row or the minimum/maximum pair, and it
 * converts the entered values to frames through EdiusTaskBuilder.ToFrames for display. Start_Click
 * saves the settings, asks EdiusTaskBuilder.AutoCut for a plan built from those same values and
 * hands it to the app controller to run. An ArgumentException from building or running the plan is
 * shown as a settings error.
 */
using System;
using System.Windows;
using FXAutoCutPro.Integrations.Edius;
using FXAutoCutPro.UI.Controls;

namespace FXAutoCutPro.UI.Pages;

/// <summary>
/// Auto Cut panel:
/// sec/frame unit, fixed or random interval, cut count, every track or selected tracks.
/// </summary>
public sealed class AutoCutPage : System.Windows.Controls.UserControl
{
    private readonly AppController _app = AppController.Current;
    /// <summary>
    /// Summary line at the bottom of the cuts card; Refresh rewrites its whole text each time.
    /// </summary>
    private readonly System.Windows.Controls.TextBlock _info = Ui.Muted("", 2);
    private readonly System.Windows.Controls.Grid _fixedRow;
    private readonly System.Windows.Controls.Grid _minRow, _maxRow;

    public AutoCutPage()
    {
        var s = _app.Settings;
        // The three interval rows are created before the panel is assembled because Refresh
        // toggles their visibility; either the fixed row or the min/max pair is shown, never both.
        _fixedRow = Ui.Row("Cut every", Ui.Number(s.CutInterval, 0.04, 3600, 0.5, 3, v => { s.CutInterval = v; Refresh(); }), "Length of each piece, measured from the cursor.", 112);
        _minRow = Ui.Row("Minimum", Ui.Number(s.CutRandomMin, 0.04, 3600, 0.5, 3, v => { s.CutRandomMin = v; Refresh(); }), "Shortest random piece.", 112);
        _maxRow = Ui.Row("Maximum", Ui.Number(s.CutRandomMax, 0.04, 3600, 0.5, 3, v => { s.CutRandomMax = v; Refresh(); }), "Longest random piece.", 112);

        var panel = Ui.Stack(
            Ui.Card("INTERVAL",
                Ui.Segmented(
                    [
                        ("Seconds", "Interval values are in seconds (converted with the frame rate in Settings)."),
                        ("Frames", "Interval values are in frames."),
                    ],
                    selected: s.CutUnitSeconds ? 0 : 1,
                    v => { s.CutUnitSeconds = v == 0; Refresh(); }, minWidth: 60),
                Ui.Segmented(
                    [
                        ("Fixed", "Every piece has the same length."),
                        ("Random", "Each piece gets a random length between Minimum and Maximum."),
                    ],
                    selected: s.CutRandom ? 1 : 0,
                    v => { s.CutRandom = v == 1; Refresh(); }, minWidth: 60),
                _fixedRow, _minRow, _maxRow),
            Ui.Card("CUTS",
                Ui.Row("Number of cuts", Ui.Number(s.CutCount, 1, 500, 1, 0, v => { s.CutCount = (int)v; Refresh(); }),
                    "How many cut points to add after the cursor.", 112),
                Ui.Switch("Cut all tracks (Shift+C)", s.CutAllTracks, v => { s.CutAllTracks = v; Refresh(); },
                    "Off: Add Cut Point (Selected Tracks) — C.  On: Add Cut Point (All Tracks) — Shift+C."),
                _info),
            Ui.Primary("\uE768", "Start Auto Cut",
                "Adds the cut points in EDIUS from the current timeline cursor. A confirmation is shown first.",
                Start_Click),
            Ui.Muted("Tip: set the frame rate of your EDIUS project in Settings. Interval accuracy = 1 frame.")
        );
        Content = Ui.Scroll(panel);
        // Runs once after the layout is built, so the initial row visibility and summary match the
        // loaded settings instead of waiting for the first edit.
        Refresh();
    }

    private void Refresh()
    {
        var s = _app.Settings;
        _fixedRow.Visibility = s.CutRandom ? Visibility.Collapsed : Visibility.Visible;
        // Minimum and maximum share one visibility value: both are visible in random mode and both
        // are collapsed in fixed mode.
        _minRow.Visibility = _maxRow.Visibility = s.CutRandom ? Visibility.Visible : Visibility.Collapsed;

        double fps = s.FramesPerSecond;
        if (s.CutRandom)
        {
            int lo = EdiusTaskBuilder.ToFrames(s.CutRandomMin, s.CutUnitSeconds, fps);
            int hi = EdiusTaskBuilder.ToFrames(s.CutRandomMax, s.CutUnitSeconds, fps);
            _info.Text = $"Random {lo}–{hi} frames per piece · {s.CutCount} cuts @ {fps:0.###} fps";
        }
        else
        {
            int frames = EdiusTaskBuilder.ToFrames(s.CutInterval, s.CutUnitSeconds, fps);
            // Coverage is frames times cut count, divided by fps for seconds. For example, 25
            // frames × 10 cuts = 250 frames, which at 25 fps reads 10.0 s. The product is an int
            // and the division is done in double.
            _info.Text = $"{frames} frames per piece · {s.CutCount} cuts · covers {frames * s.CutCount} frames ({(frames * s.CutCount) / fps:0.0} s) @ {fps:0.###} fps";
        }
    }

    private async void Start_Click(object sender, RoutedEventArgs e)
    {
        var s = _app.Settings;
        // Settings are saved before the plan is built, so the entered values persist even when
        // plan building rejects them.
        _app.SaveSettings();
        try
        {
            var plan = EdiusTaskBuilder.AutoCut(s.CutUnitSeconds, s.CutInterval, s.CutRandom, s.CutRandomMin, s.CutRandomMax,
                s.CutCount, s.CutAllTracks, s.FramesPerSecond, s.UseTenFrameJumps, Environment.TickCount);
            await _app.RunAsync(plan, Ui.OwnerOf(this));
        }
        catch (ArgumentException ex)
        {
            // Only ArgumentException is turned into a dialog; any other exception from building or
            // running the plan is not caught here.
            DialogWindow.Error(Ui.OwnerOf(this), "Check the settings", ex.Message);
        }
    }
}
