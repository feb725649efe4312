/*
 * Builds pages of command buttons, each bound to one EDIUS command id. Pages come from a private
 * constructor and static factories that chain Section and Note calls on the same instance. Section
 * appends a header and a uniform grid of tiles to the scrolling root panel, and Note appends a
 * muted paragraph, so content appears in call order. Each tile looks up its command definition and
 * current shortcut when it is created. On click it builds a single-command plan with
 * EdiusTaskBuilder.Single and runs it through the app controller.
 */
using System.Windows;
using System.Windows.Controls;
using FXAutoCutPro.Core;
using FXAutoCutPro.Integrations.Edius;

namespace FXAutoCutPro.UI.Pages;

/// <summary>
/// Generic page of single-command tiles: icon, name and the shortcut currently assigned.
/// Every tile shows which shortcut it will press.
/// </summary>
public sealed class CommandTilesPage : System.Windows.Controls.UserControl
{
    private readonly AppController _app = AppController.Current;
    private readonly StackPanel _root = new();

    /// <summary>
    /// Private, so pages come only from the static factories below; the root panel is wrapped in a
    /// scroll view once and filled afterwards.
    /// </summary>
    private CommandTilesPage() => Content = Ui.Scroll(_root);

    /// <summary>
    /// Returns this so that calls can be chained; the uniform grid places tiles row by row in the
    /// order given, starting a new row after every columns entries.
    /// </summary>
    private CommandTilesPage Section(string header, int columns, params (string Id, string Label, string Glyph, bool Confirm)[] tiles)
    {
        _root.Children.Add(new TextBlock { Text = header, Style = Ui.Res<Style>("SectionLabel") });
        // The negative right margin lets the grid extend 5 units past the right edge of the stack.
        var grid = new System.Windows.Controls.Primitives.UniformGrid { Columns = columns, Margin = new Thickness(0, 0, -5, 0) };
        foreach (var t in tiles) grid.Children.Add(Tile(t.Id, t.Label, t.Glyph, t.Confirm));
        _root.Children.Add(grid);
        return this;
    }

    private CommandTilesPage Note(string text) { _root.Children.Add(Ui.Muted(text, 6)); return this; }

    private System.Windows.Controls.Button Tile(string commandId, string label, string glyph, bool confirm)
    {
        // The definition may be null; every use below is null-conditional, and the label stands in
        // for the name.
        var def = EdiusCommands.Find(commandId);
        // The shortcut is read once here, so the tile text, tooltip and confirmation summary keep
        // the shortcut that was assigned when the page was built.
        string keys = _app.ShortcutText(commandId);
        bool assigned = !string.IsNullOrEmpty(keys);

        var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        stack.Children.Add(new TextBlock { Text = glyph, Style = Ui.Res<Style>("Icon"), FontSize = 15, HorizontalAlignment = HorizontalAlignment.Center });
        stack.Children.Add(new TextBlock { Text = label, FontSize = 10.5, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 3, 0, 0) });
        stack.Children.Add(new TextBlock
        {
            Text = assigned ? keys : "not set",
            FontSize = 9, HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = Ui.Res<System.Windows.Media.Brush>(assigned ? "Secondary" : "Warning"),
        });

        // When def is null the menu path prints empty. The unverified-default warning appears only
        // for an assigned key on a definition whose VerifiedDefault is false. def.Note is
        // dereferenced only after IsNullOrEmpty(def?.Note) has ruled out a null def.
        string tip = (def?.Name ?? label)
            + $"\nEDIUS: {def?.EditorMenuPath}"
            + $"\nShortcut: {(assigned ? keys : "not set — assign in EDIUS and in Settings › Shortcuts")}"
            + (def is { VerifiedDefault: false } && assigned ? "\n(Default not verified — check your EDIUS keyboard layout.)" : "")
            + (string.IsNullOrEmpty(def?.Note) ? "" : "\n" + def.Note);

        var button = new System.Windows.Controls.Button { Style = Ui.Res<Style>("TileButton"), Content = stack, ToolTip = tip, Height = 64 };
        button.Click += async (_, _) =>
        {
            var plan = EdiusTaskBuilder.Single(commandId, def?.Name ?? label, confirm);
            // Only confirming tiles get a summary line and a precondition added to the plan before
            // it runs.
            if (confirm)
            {
                plan.SettingsSummary.Add("Command: " + (def?.Name ?? label) + " (" + keys + ")");
                plan.Preconditions.Add("Select the clip(s) in EDIUS first. You can undo with Ctrl+Z.");
            }
            await _app.RunAsync(plan, Ui.OwnerOf(this));
        };
        return button;
    }

    /// <summary>
    /// Each factory starts a fresh page, so its tiles pick up the shortcuts current at the moment
    /// the factory is called.
    /// </summary>
    public static CommandTilesPage ClipTools() => new CommandTilesPage()
        .Section("FREEZE FRAME", 3,
            ("clip.freezeSetup", "Freeze Frame", "", false),
            ("clip.freezeAfter", "Freeze (After Cursor)", "", false),
            ("clip.freezeBefore", "Freeze (Before Cursor)", "", false))
        .Section("TIME & STILL", 2,
            ("clip.speed", "Speed Dialog", "", false),
            ("clip.stillImage", "Create Still Image", "", false))
        .Note("Freeze Frame has no factory shortcut in EDIUS. Assign keys in EDIUS (Settings › User Settings › User Interface › Keyboard Shortcut) and enter the same keys in Settings › Shortcuts. Select the clip and place the cursor first.");

    public static CommandTilesPage Layout() => new CommandTilesPage()
        .Section("WINDOWS", 2,
            ("layout.normal", "Normal Layout", "", false),
            ("layout.toggleWindows", "Show / Hide All Windows", "", false),
            ("layout.effectPalette", "Show Effect Palette", "", false),
            ("layout.information", "Show Information", "", false))
        .Section("MODE", 2,
            ("layout.normalMode", "Normal Mode", "", false),
            ("layout.multicamMode", "Multicam Mode", "", false))
        .Note("Effect / Information palettes have no factory shortcut in EDIUS: assign one in EDIUS first, then in Settings › Shortcuts.");

    public static CommandTilesPage Media() => new CommandTilesPage()
        .Section("TRANSPORT", 3,
            ("play.rewind", "Rewind", "", false),
            ("play.playStop", "Play / Stop", "", false),
            ("play.fastForward", "Fast Fwd", "", false),
            ("nav.prevFrame", "Prev Frame", "", false),
            ("nav.prev10Frames", "Back 10 Frames", "", false),
            ("nav.nextFrame", "Next Frame", "", false))
        .Section("TIMELINE", 2,
            ("nav.prevEditPoint", "Previous Edit Point", "", false),
            ("nav.nextEditPoint", "Next Edit Point", "", false),
            ("nav.start", "Timeline Start", "", false),
            ("nav.end", "Timeline End", "", false));

    /// <summary>
    /// Delete and Ripple Delete are the only tiles across all factories created with confirm set to
    /// true.
    /// </summary>
    public static CommandTilesPage QuickAccess() => new CommandTilesPage()
        .Section("PROJECT", 2,
            ("project.new", "New Project", "", false),
            ("project.open", "Open Project", "", false))
        .Section("EDIT", 2,
            ("edit.undo", "Undo", "", false),
            ("edit.redo", "Redo", "", false),
            ("nav.selectPrevClip", "Select Previous Clip", "", false),
            ("nav.selectNextClip", "Select Next Clip", "", false),
            ("edit.delete", "Delete Selected Clip", "", true),
            ("edit.rippleDelete", "Ripple Delete Clip", "", true))
        .Note("Save Project is intentionally not automated so FX AutoCut Pro never overwrites a project file. Save in EDIUS yourself.");

    public static CommandTilesPage Export() => new CommandTilesPage()
        .Section("EXPORT", 2,
            ("export.printToFile", "Print to File", "", false),
            ("export.batch", "Batch Export", "", false))
        .Note("Opens the EDIUS export dialog — you choose the exporter and file name there. One-click H.264 / H.265 / NVIDIA / Blu-ray / DVD presets from Easy Tools are pending.");
}
