// Small factories so all pages share the same WPF idioms.
using System;
using System.Windows;
using System.Windows.Controls;
using FXAutoCutPro.UI.Controls;

namespace FXAutoCutPro.UI.Pages;

internal static class Ui
{
    /// <summary>
    /// Incremented on every Segmented call so each control gets its own radio GroupName. Buttons
    /// sharing a GroupName uncheck each other even across separate panels.
    /// </summary>
    private static int _group;

    /// <summary>
    /// FindResource throws when the key is missing. A resource of a different type yields null
    /// instead, which the callers' "!" does not guard against.
    /// </summary>
    public static T? Res<T>(string key) where T : class => Application.Current.FindResource(key) as T;

    /// <summary>
    /// Disabling horizontal scrolling limits content to the viewport width, so rows stretch or wrap
    /// instead of growing sideways.
    /// </summary>
    public static ScrollViewer Scroll(UIElement content) => new()
    {
        Content = content,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        Padding = new Thickness(0, 0, 2, 0),
        Focusable = false
    };

    public static StackPanel Stack(params UIElement[] children)
    {
        var p = new StackPanel();
        // Null children are skipped, so callers can pass conditional elements such as "flag ? x :
        // null".
        foreach (var c in children) if (c != null) p.Children.Add(c);
        return p;
    }

    public static UIElement Card(string? header, params UIElement[] children)
    {
        var inner = Stack(children);
        var card = new Border { Style = Res<Style>("Card")!, Child = inner };
        // A null or empty header returns the bare card. Otherwise the section label is stacked
        // above it.
        if (string.IsNullOrEmpty(header)) return card;
        return Stack(new TextBlock { Text = header, Style = Res<Style>("SectionLabel")! }, card);
    }

    /// Label left, control right, consistent widths.
    public static Grid Row(string label, UIElement control, string? tooltip = null, double controlWidth = 112)
    {
        // A transparent background, unlike a null one, makes the gap between label and control
        // hit-testable, so the row tooltip also shows there.
        var g = new Grid { Margin = new Thickness(0, 0, 0, 6), Background = System.Windows.Media.Brushes.Transparent };
        g.ColumnDefinitions.Add(new ColumnDefinition());
        // The label column takes the remaining width and the control column is fixed (112 by
        // default), so controls line up across rows.
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(controlWidth) });
        var tb = new TextBlock { Text = label, Style = Res<Style>("FieldLabel")! };
        g.Children.Add(tb);
        Grid.SetColumn(control, 1);
        g.Children.Add(control);
        if (tooltip != null) g.ToolTip = tooltip;
        return g;
    }

    /// Numeric box: type to enter an exact value + spin arrows for stepping.
    public static NumberBox Number(double value, double min, double max, double step, int decimals, Action<double> changed, string? tooltip = null)
    {
        var nb = new NumberBox { Minimum = min, Maximum = max, Step = step, Decimals = decimals, Value = value };
        // Value is set in the initializer before this subscription, so the initial value never
        // reaches "changed".
        nb.ValueChanged += (_, _) => changed(nb.Value);
        if (tooltip != null) nb.ToolTip = tooltip;
        return nb;
    }

    /// Mutually exclusive segmented control.
    public static WrapPanel Segmented(System.Collections.Generic.IList<(string Label, string Tip)> options, int selected, Action<int> changed, double minWidth = 0)
    {
        string gname = $"seg{++_group}";
        var panel = new WrapPanel { Margin = new Thickness(0, 0, 0, 2) };
        for (int i = 0; i < options.Count; i++)
        {
            // Copy of the loop variable: the for-variable is shared, so capturing i would make
            // every handler report options.Count.
            int idx = i;
            var rb = new RadioButton
            {
                Content = options[i].Label, GroupName = gname,
                Style = Res<Style>("ChipRadio")!,
                IsChecked = i == selected,
                ToolTip = options[i].Tip,
                MinWidth = minWidth
            };
            rb.Checked += (_, _) => changed(idx);
            panel.Children.Add(rb);
        }
        return panel;
    }

    /// Toggle switch with a label.
    public static CheckBox Switch(string label, bool value, Action<bool> changed, string? tooltip = null)
    {
        var cb = new CheckBox
        {
            Content = new TextBlock { Text = label, Style = Res<Style>("FieldLabel")! },
            IsChecked = value,
            Style = Res<Style>("Switch")!,
            ToolTip = tooltip,
            Margin = new Thickness(0, 2, 0, 4)
        };
        // IsChecked is set before these handlers are attached, so the starting value is never
        // reported.
        cb.Checked += (_, _) => changed(true);
        cb.Unchecked += (_, _) => changed(false);
        return cb;
    }

    public static TextBlock Muted(string text, double top = 0) => new()
    {
        Text = text, Style = Res<Style>("Muted")!, Margin = new Thickness(2, top, 2, 0)
    };

    public static Button Primary(string glyph, string text, string tooltip, RoutedEventHandler click)
    {
        var b = new Button
        {
            Style = Res<Style>("PrimaryButton")!,
            Height = 36,
            Margin = new Thickness(0, 4, 0, 8),
            ToolTip = tooltip
        };
        b.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children =
            {
                new TextBlock { Text = glyph, Style = Res<Style>("Icon")!, Foreground = Res<System.Windows.Media.Brush>("OnAccent")!, Margin = new Thickness(0, 0, 8, 0) },
                new TextBlock { Text = text, FontSize = 13 }
            }
        };
        b.Click += click;
        return b;
    }

    /// <summary>
    /// Returns null when the element is not yet inside a window.
    /// </summary>
    public static Window? OwnerOf(DependencyObject d) => Window.GetWindow(d);
}
