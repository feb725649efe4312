/*
 * Builds the page for both trim tools, with the constructor flag choosing end-only trimming or
 * trimming at both start and end. The flag sets the card title, the button label and the per-clip
 * total in the summary. It is also passed to EdiusTaskBuilder.JerkRemove when the plan is built.
 * The frame presets and the custom number box both write the same TrimFrames setting.
 */
using System;
using System.Linq;
using System.Windows;
using FXAutoCutPro.Integrations.Edius;
using FXAutoCutPro.UI.Controls;

namespace FXAutoCutPro.UI.Pages;

/// <summary>
/// Jerk remove: Clip In/Out Cut and Clip Out Cut.
/// </summary>
public sealed class JerkRemovePage : System.Windows.Controls.UserControl
{
    private readonly AppController _app = AppController.Current;
    private readonly bool _outOnly;
    private readonly NumberBox _frames;
    private readonly System.Windows.Controls.TextBlock _info;

    public JerkRemovePage(bool outOnly)
    {
        _outOnly = outOnly;
        var s = _app.Settings;
        _info = Ui.Muted("", 2);

        _frames = Ui.Number(s.TrimFrames, 1, 600, 1, 0, v => { s.TrimFrames = (int)v; Refresh(); },
            "Custom number of frames to remove.");

        int[] presets = [10, 20, 30, 40];
        // IndexOf gives -1 when the stored frame count is a custom value that is not one of the
        // presets.
        int selected = Array.IndexOf(presets, s.TrimFrames);
        var segments = Ui.Segmented(
            presets.Select(p => (p.ToString(), $"{p} Frame Cut")).ToArray(),
            selected,
            i => { s.TrimFrames = presets[i]; _frames.Value = s.TrimFrames; Refresh(); }, minWidth: 46);

        var panel = Ui.Stack(
            Ui.Card("FRAMES TO REMOVE" + (outOnly ? " (END OF CLIP)" : " (START + END)"),
                segments,
                Ui.Row("Custom frames", _frames, "Any value from 1 to 600 frames.", 112)),
            Ui.Card("CLIPS",
                Ui.Row("Clips count", Ui.Number(s.TrimClipCount, 1, 500, 1, 0, v => { s.TrimClipCount = (int)v; Refresh(); }),
                    "Number of consecutive clips to process, starting with the clip at the cursor.", 112),
                Ui.Switch("Ripple mode (close gaps)", s.TrimRipple, v => { s.TrimRipple = v; Refresh(); },
                    "On: uses EDIUS Ripple Trim (Alt+N / Alt+M) so following clips move left. Off: uses Trim (N / M) and leaves gaps."),
                _info),
            Ui.Primary("\uE768", outOnly ? "Start Clip Out Cut" : "Start Clip In/Out Cut",
                "Trims the clips in EDIUS. A confirmation is shown first.",
                Start_Click),
            Ui.Muted("Place the EDIUS cursor exactly on the In point of the first clip (A / S jump between edit points) and select only that track.")
        );
        Content = Ui.Scroll(panel);
        Refresh();
    }

    private void Refresh()
    {
        var s = _app.Settings;
        double fps = s.FramesPerSecond;
        // Both edges are trimmed unless the page is end-only, so 20 frames removes 40 per clip,
        // which at 25 fps reads 1.60 s.
        int total = _outOnly ? s.TrimFrames : s.TrimFrames * 2;
        _info.Text = $"Removes {total} frames ({total / fps:0.00} s) per clip × {s.TrimClipCount} clips · {(s.TrimRipple ? "ripple" : "gaps left")}";
    }

    private async void Start_Click(object sender, RoutedEventArgs e)
    {
        var s = _app.Settings;
        // Settings are saved first, so the values persist even if JerkRemove rejects them with an
        // ArgumentException.
        _app.SaveSettings();
        try
        {
            var plan = EdiusTaskBuilder.JerkRemove(_outOnly, s.TrimFrames, s.TrimClipCount, s.TrimRipple, s.UseTenFrameJumps, s.FramesPerSecond);
            await _app.RunAsync(plan, Ui.OwnerOf(this));
        }
        catch (ArgumentException ex)
        {
            DialogWindow.Error(Ui.OwnerOf(this), "Check the settings", ex.Message);
        }
    }
}
