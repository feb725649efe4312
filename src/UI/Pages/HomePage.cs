/*
 * Builds the tools hub: a vertical list of buttons, each showing an icon, a title with a subtitle
 * and a chevron, and carrying a page key. Clicking a button asks the hosting window to navigate to
 * that key. Each key given here is therefore the exact value handed to MainWindow.Navigate.
 */
using System.Windows.Controls;

namespace FXAutoCutPro.UI.Pages;

/// <summary>Tools hub: one button per tool page.</summary>
public sealed class HomePage : System.Windows.Controls.UserControl
{
    public HomePage()
    {
        var panel = new StackPanel();
        // The fourth argument is the page key passed to navigation; the last one becomes the
        // button tooltip.
        panel.Children.Add(Tool("\uE8C6", "Auto Cut", "Fixed or random interval cuts", "autocut",
            "Automatic clip cutting: adds cut points every N seconds/frames (fixed or random) from the EDIUS timeline cursor."));
        // Both trim tools share the same glyph and differ only in their page key and text.
        panel.Children.Add(Tool("\uE7A8", "Clip In/Out Cut", "Jerk remove · trim start + end", "trimInOut",
            "Removes 10/20/30/40 (or custom) frames from the start and end of each clip — removes camera jerks at clip edges."));
        panel.Children.Add(Tool("\uE7A8", "Clip Out Cut", "Jerk remove · trim end only", "trimOut",
            "Removes frames from the end of each clip only."));
        panel.Children.Add(Tool("\uE8AB", "Auto Transition", "Transitions on every edit point", "transition",
            "Applies the EDIUS default transition (default or 1–5 s length) to consecutive edit points."));
        panel.Children.Add(Tool("\uE916", "Freeze Frame & Speed", "Freeze frame, speed, still image", "clip",
            "Freeze Frame (Setup / After / Before cursor), Speed dialog, Create Still Image."));
        panel.Children.Add(Tool("\uE80A", "EDIUS Layout", "Windows, palettes, modes", "layout",
            "Normal layout, show/hide windows, Effect / Information palettes, Normal and Multicam modes."));
        panel.Children.Add(Tool("\uE768", "Media Control", "Play, frame step, edit points", "media",
            "Remote transport controls for the EDIUS timeline."));
        panel.Children.Add(Tool("\uE945", "Quick Access", "Project, undo, select, delete", "quick",
            "New / Open project, Undo / Redo, select and delete clips."));
        panel.Children.Add(Tool("\uE898", "Exporting", "Print to File, batch export", "export",
            "Opens the EDIUS export dialogs."));

        Content = Ui.Scroll(panel);
    }

    private static System.Windows.Controls.Button Tool(string glyph, string title, string sub, string page, string tooltip)
    {
        var inner = new System.Windows.Controls.Grid();
        // Three columns: a fixed 30-unit icon column, a star column that takes the remaining width
        // for the text, and an auto-sized column that holds the chevron at the right edge.
        inner.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(30) });
        inner.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
        inner.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });

        // The icon stays in column 0 by default, so only the text and the chevron need
        // Grid.SetColumn.
        inner.Children.Add(new TextBlock { Text = glyph, Style = Ui.Res<System.Windows.Style>("Icon"), FontSize = 15 });

        var text = new StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
        text.Children.Add(new TextBlock { Text = title, FontWeight = System.Windows.FontWeights.SemiBold, FontSize = 12 });
        text.Children.Add(new TextBlock { Text = sub, FontSize = 10, Foreground = Ui.Res<System.Windows.Media.Brush>("TextMuted") });
        System.Windows.Controls.Grid.SetColumn(text, 1);
        inner.Children.Add(text);

        var chev = new TextBlock { Text = "\uE76C", Style = Ui.Res<System.Windows.Style>("Icon"), FontSize = 10, Foreground = Ui.Res<System.Windows.Media.Brush>("Secondary") };
        System.Windows.Controls.Grid.SetColumn(chev, 2);
        inner.Children.Add(chev);

        var button = new System.Windows.Controls.Button
        {
            Style = Ui.Res<System.Windows.Style>("ToolButton"),
            Content = inner,
            ToolTip = tooltip,
            Height = 42,
        };
        button.Click += (_, _) =>
        {
            // GetWindow finds the window hosting the button at click time; if there is none, or it
            // is not a MainWindow, the click does nothing.
            if (System.Windows.Window.GetWindow(button) is MainWindow main) main.Navigate(page);
        };
        return button;
    }
}
