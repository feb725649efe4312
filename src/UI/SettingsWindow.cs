/*
 * Builds a borderless settings window whose "General" and "Shortcuts" tabs edit the
 * AppController's settings object in place through control callbacks. Closing the window by any
 * route runs OnClosed, which asks the controller to save. The tab strip calls ShowTab, which
 * throws away the current page and builds a fresh one, so every page shows current values. The
 * Shortcuts page reuses one row panel across rebuilds. Its key boxes turn key presses into
 * KeyChord text, and Set stores only the shortcuts that differ from each command's default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using FXAutoCutPro.Core;
using FXAutoCutPro.Infrastructure;
using FXAutoCutPro.Integrations.Edius;
using FXAutoCutPro.UI.Pages;
using Button = System.Windows.Controls.Button;

namespace FXAutoCutPro.UI
{
    /// <summary>
    /// Settings: EDIUS command shortcuts, timing and tool defaults.
    /// </summary>
    public sealed class SettingsWindow : Window
    {
        /// <summary>
        /// Source and save target for all settings; every page reads and writes _app.Settings
        /// directly rather than a copy.
        /// </summary>
        private readonly AppController _app;
        /// <summary>
        /// Holds the current tab page as its only child; ShowTab swaps it.
        /// </summary>
        private readonly System.Windows.Controls.Grid _body = new();
        /// <summary>
        /// One panel shared by every Shortcuts page build, so it has to be detached from its old
        /// ScrollViewer before it is wrapped again.
        /// </summary>
        private readonly StackPanel _shortcutRows = new();

        public SettingsWindow(AppController app)
        {
            _app = app;
            Title = "Settings — FX AutoCut Pro";
            Width = 360;
            Height = 600;
            // With no system frame, WindowChrome below supplies dragging and resizing.
            // CaptionHeight 38 equals the header bar height, so the whole header drags the window.
            WindowStyle = System.Windows.WindowStyle.None;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            Background = Ui.Res<Brush>("Bg");
            Foreground = Ui.Res<Brush>("Text");
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            FontSize = 12;
            UseLayoutRounding = true;
            TextOptions.SetTextFormattingMode(this, System.Windows.Media.TextFormattingMode.Display);
            BorderBrush = Ui.Res<Brush>("Accent");
            BorderThickness = new Thickness(1);
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = 38,
                ResizeBorderThickness = new Thickness(4),
                GlassFrameThickness = new Thickness(0),
                UseAeroCaptionButtons = false
            });

            // Docked children are laid out in insertion order: header at the top, footer at the
            // bottom, then the strip below the header. The last child, _body, fills the remaining
            // space.
            DockPanel layout = new();
            layout.Children.Add(Header());
            DockPanel.SetDock(layout.Children[0], System.Windows.Controls.Dock.Top);
            UIElement footer = Footer();
            DockPanel.SetDock(footer, System.Windows.Controls.Dock.Bottom);
            layout.Children.Add(footer);
            TabStrip strip = new(new[] { "General", "Shortcuts" }, ShowTab);
            DockPanel.SetDock(strip, System.Windows.Controls.Dock.Top);
            layout.Children.Add(strip);
            _body.Margin = new Thickness(12, 6, 12, 0);
            layout.Children.Add(_body);
            Content = layout;

            // The first tab's radio starts checked before its Checked handler is attached, so no
            // event fires and the initial page must be built here.
            ShowTab(0);
        }

        private UIElement Header()
        {
            System.Windows.Controls.Grid bar = new()
            {
                Height = 38,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(12, 19, 34))
            };
            bar.Children.Add(new TextBlock
            {
                Text = "Settings",
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0)
            });
            Button close = new()
            {
                Style = Ui.Res<Style>("CloseButton"),
                Content = "\uE8BB",
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 6, 0),
                ToolTip = "Close (settings are saved)"
            };
            // Controls inside the 38-pixel caption area get no mouse input unless marked like
            // this; without it, clicks on the button would drag the window.
            WindowChrome.SetIsHitTestVisibleInChrome(close, true);
            close.Click += (_, _) => Close();
            bar.Children.Add(close);
            return bar;
        }

        private UIElement Footer()
        {
            // LastChildFill is off so the log button keeps its natural width instead of stretching
            // between the left edge and Done.
            DockPanel row = new()
            {
                Margin = new Thickness(12, 8, 12, 10),
                LastChildFill = false
            };
            Button done = new() { Content = "Done", Style = Ui.Res<Style>("PrimaryButton"), MinWidth = 90 };
            done.Click += (_, _) => Close();
            DockPanel.SetDock(done, System.Windows.Controls.Dock.Right);
            row.Children.Add(done);
            Button logs = new()
            {
                Content = "Open log folder",
                ToolTip = "Opens the local debugging logs folder."
            };
            logs.Click += (_, _) =>
            {
                // Creates the folder first so Explorer always has a folder to open; the quotes
                // keep a path with spaces as one argument.
                Directory.CreateDirectory(Logger.LogDirectory);
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", "\"" + Logger.LogDirectory + "\"") { UseShellExecute = true });
            };
            row.Children.Add(logs);
            return row;
        }

        /// <summary>
        /// Saves on every close route: the header button, Done, or a close from code. The log line
        /// is written only when PersistSettings is set, which the snapshot tool turns off.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _app.SaveSettings();
            if (_app.PersistSettings)
            {
                Logger.Info("Settings saved.");
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Index 0 builds General and any other index builds Shortcuts. Rebuilding on each call is
        /// what lets a reset show the new values.
        /// </summary>
        private void ShowTab(int index)
        {
            _body.Children.Clear();
            _body.Children.Add(index == 0 ? General() : Shortcuts());
        }

        /// <summary>
        /// Selectable project rates; a chosen entry is stored as-is in FramesPerSecond.
        /// </summary>
        private static readonly double[] FpsOptions = { 23.976, 24, 25, 29.97, 30, 50, 59.94, 60 };

        private UIElement General()
        {
            AppSettings s = _app.Settings;
            // Stored rates are matched within 0.001, so 29.97 finds index 3. A rate not in the
            // list, such as 29.9, gives -1, and that -1 is passed on as the selected index.
            int fpsIndex = Array.FindIndex(FpsOptions, f => Math.Abs(f - s.FramesPerSecond) < 0.001);
            return Ui.Scroll(Ui.Stack(
                Ui.Card("EDIUS PROJECT FRAME RATE",
                    Ui.Segmented(FpsOptions.Select(f => (f.ToString("0.###", CultureInfo.InvariantCulture), "Project frame rate used to convert seconds to frames.")).ToList(),
                        fpsIndex, i => s.FramesPerSecond = FpsOptions[i], 52),
                    Ui.Muted("Match the frame rate in EDIUS › Settings › Project Settings.", 0)),
                Ui.Card("AUTOMATION SPEED",
                    Ui.Row("Delay per command (ms)", Ui.Number(s.CommandDelayMs, 20, 3000, 10, 0, v => s.CommandDelayMs = (int)v), "Pause after each EDIUS command (cut, trim, transition). Original Easy Tools 'Speed'. Increase if EDIUS misses commands.", controlWidth: 112),
                    Ui.Row("Delay per frame step (ms)", Ui.Number(s.RepeatDelayMs, 1, 500, 1, 0, v => s.RepeatDelayMs = (int)v), "Pause between repeated cursor steps (Right / Shift+Right).", controlWidth: 112),
                    Ui.Row("Start delay (ms)", Ui.Number(s.StartDelayMs, 0, 3000, 50, 0, v => s.StartDelayMs = (int)v), "Wait after activating EDIUS before the first key.", controlWidth: 112),
                    Ui.Switch("Use 10-frame jumps (Shift+Right)", s.UseTenFrameJumps, v => s.UseTenFrameJumps = v, "Moves the cursor 10 frames per key press for long intervals — much faster.")),
                Ui.Card("SAFETY & WINDOW",
                    Ui.Switch("Confirm before bulk operations", s.ConfirmBulkOperations, v => s.ConfirmBulkOperations = v, "Shows a settings preview before Auto Cut, Clip Cut and Auto Transition run. Recommended."),
                    Ui.Switch("Always on top", s.AlwaysOnTop, v => s.AlwaysOnTop = v, "Keep FX AutoCut Pro above EDIUS."),
                    ResetButton())));
        }

        private UIElement ResetButton()
        {
            Button btn = new() { Content = "Reset all settings to defaults", Margin = new Thickness(0, 6, 0, 0), ToolTip = "Restores timing, tool values and shortcuts to factory defaults. Window position is kept." };
            btn.Click += (_, _) =>
            {
                if (!DialogWindow.Confirm(this, "Reset settings?", "All tool values, timing and keyboard shortcuts go back to defaults.", null, "Reset", "Cancel"))
                {
                    return;
                }

                // The fresh object starts with the current window position, so the copy below
                // keeps it. Every writable public property is then copied onto the existing
                // settings instance, so holders of that instance see the defaults without it being
                // replaced.
                AppSettings fresh = new() { WindowLeft = _app.Settings.WindowLeft, WindowTop = _app.Settings.WindowTop };
                foreach (PropertyInfo prop in typeof(AppSettings).GetProperties())
                {
                    if (prop.CanWrite)
                    {
                        prop.SetValue(_app.Settings, prop.GetValue(fresh));
                    }
                }

                // An empty override map means every command uses its default shortcut (see Set).
                _app.Settings.Shortcuts.Clear();
                Logger.Info("Settings reset to defaults.");
                // Rebuilds General so its controls show the restored values.
                ShowTab(0);
            };
            return btn;
        }

        private UIElement Shortcuts()
        {
            // Removes the previous build's rows, because the panel itself is reused.
            _shortcutRows.Children.Clear();

            _shortcutRows.Children.Add(Ui.Muted("These keys must match EDIUS › Settings › User Settings › User Interface › Keyboard Shortcut. Click a box and press the key combination. Backspace clears. ✓ = factory default verified in the EDIUS 11 manual.", 0));
            // A group header is emitted whenever the group differs from the previous command's. A
            // group gets one header only if EdiusCommands.All lists its commands next to each
            // other.
            CommandGroup? showingGroup = null;
            foreach (CommandDefinition c in EdiusCommands.All)
            {
                if (showingGroup != c.Group)
                {
                    _shortcutRows.Children.Add(new TextBlock { Text = c.Group.ToString().ToUpperInvariant(), Style = Ui.Res<Style>("SectionLabel"), Margin = new Thickness(2, 10, 0, 4) });
                    showingGroup = c.Group;
                }
                _shortcutRows.Children.Add(ShortcutRow(c));
            }

            Button reset = new() { Content = "Reset shortcuts to EDIUS defaults", Margin = new Thickness(0, 10, 0, 8) };
            // Clears all overrides, then ShowTab(1) rebuilds the page so every box shows the
            // default text.
            reset.Click += (_, _) => { _app.Settings.Shortcuts.Clear(); Shortcuts(); ShowTab(1); };
            _shortcutRows.Children.Add(reset);

            // The panel leaves the previous page's scroll container first; WPF gives an element
            // only one parent.
            if (_shortcutRows.Parent is ScrollViewer previous) previous.Content = null;
            return Ui.Scroll(_shortcutRows);
        }

        private UIElement ShortcutRow(CommandDefinition c)
        {
            // Columns: the name takes the remaining width, then an 18-pixel badge and a 108-pixel
            // key box.
            System.Windows.Controls.Grid row = new() { Margin = new Thickness(0, 0, 4, 4) };
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(108) });

            row.Children.Add(new TextBlock
            {
                Text = c.Name,
                Style = Ui.Res<Style>("FieldLabel"),
                TextTrimming = TextTrimming.CharacterEllipsis,
                FontSize = 11.5
            });

            // The badge shows a check mark for a verified default and "?" otherwise. The tooltip
            // separates "no default at all" from "default not verified".
            TextBlock badge = new()
            {
                Text = c.VerifiedDefault ? "✓" : "?",
                FontSize = 11,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Foreground = Ui.Res<Brush>(c.VerifiedDefault ? "Accent" : "Warning"),
                ToolTip = c.VerifiedDefault ? "Factory default verified in the EDIUS 11 manual." : string.IsNullOrEmpty(c.DefaultShortcut) ? "EDIUS has no factory shortcut for this command." : "Default not verified — check your EDIUS keyboard layout."
            };
            System.Windows.Controls.Grid.SetColumn(badge, 1);
            row.Children.Add(badge);

            // Read-only so key presses never insert text. All input is handled in PreviewKeyDown,
            // which writes the box text itself.
            System.Windows.Controls.TextBox box = new()
            {
                Text = _app.ShortcutText(c.Id),
                IsReadOnly = true,
                IsReadOnlyCaretVisible = false,
                Cursor = System.Windows.Input.Cursors.Hand,
                FontSize = 11.5
            };
            box.ToolTip = $"EDIUS: {c.EditorMenuPath}\nDefault: {(string.IsNullOrEmpty(c.DefaultShortcut) ? "none" : c.DefaultShortcut)}" + (string.IsNullOrEmpty(c.Note) ? "" : "\n" + c.Note);
            box.PreviewKeyDown += (_, e) =>
            {
                // Every key is swallowed by default, including Enter and the arrow keys. Only Tab
                // is released below.
                e.Handled = true;
                // Alt combinations arrive as Key.System with the real key in SystemKey; for Alt+F,
                // e.Key is System and SystemKey is F.
                Key key = e.Key == Key.System ? e.SystemKey : e.Key;
                if (key == Key.Tab)
                {
                    // Tab is left unhandled so keyboard focus can still move between boxes.
                    e.Handled = false;
                    return;
                }

                if (key == Key.Back)
                {
                    // Stores an empty shortcut. Set removes the entry instead when the command's
                    // default is also empty.
                    Set(c.Id, "");
                    box.Text = "";
                    return;
                }

                // A lone modifier press changes nothing, so the user can hold Ctrl or Shift and
                // then press the main key. The box keeps its previous text.
                if (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftShift || key == Key.RightShift || key == Key.LeftAlt || key == Key.RightAlt || key == Key.LWin || key == Key.RWin)
                {
                    return;
                }

                // Modifiers are read at the moment of the press; the Windows key is not part of
                // the chord.
                ModifierKeys mods = Keyboard.Modifiers;
                KeyChord? chord = KeyChord.FromVirtualKey((ushort)KeyInterop.VirtualKeyFromKey(key), mods.HasFlag(ModifierKeys.Control), mods.HasFlag(ModifierKeys.Shift), mods.HasFlag(ModifierKeys.Alt));
                // A key KeyChord cannot represent is ignored, leaving both the setting and the box
                // unchanged.
                if (chord == null)
                {
                    return;
                }

                Set(c.Id, chord.ToString());
                box.Text = chord.ToString();
            };
            System.Windows.Controls.Grid.SetColumn(box, 2);
            row.Children.Add(box);

            return row;
        }

        /// <summary>
        /// Keeps only differences from the defaults. Text equal to the command's DefaultShortcut
        /// removes the entry, so the command follows the default again. Anything else, including ""
        /// or an id that Find does not know, is stored as an override.
        /// </summary>
        private void Set(string id, string text)
        {
            CommandDefinition cmd = EdiusCommands.Find(id);
            if (cmd != null && cmd.DefaultShortcut == text)
            {
                _app.Settings.Shortcuts.Remove(id);
                return;
            }

            _app.Settings.Shortcuts[id] = text;
        }

        /// <summary>
        /// Radio buttons in one shared group, so checking one unchecks the others. Each Checked
        /// event passes that button's index to the callback.
        /// </summary>
        private sealed class TabStrip : StackPanel
        {
            public TabStrip(string[] names, Action<int> select)
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal;
                Margin = new Thickness(12, 8, 12, 0);
                string group = "settingsTabs";
                for (int i = 0; i < names.Length; i++)
                {
                    // Copied per iteration so each handler captures its own index, not the loop
                    // variable's final value.
                    int index = i;
                    // IsChecked is set before the handler is attached, so the first button starts
                    // selected without calling select.
                    System.Windows.Controls.RadioButton rb = new() { Content = names[i], GroupName = group, Style = Ui.Res<Style>("ChipRadio"), MinWidth = 80, IsChecked = i == 0 };
                    rb.Checked += (_, _) => select(index);
                    Children.Add(rb);
                }
            }
        }
    }
}
