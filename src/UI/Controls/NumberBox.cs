// Numeric entry: a text box for exact input + spinner arrows.
// Value clamped to [Minimum, Maximum].
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FXAutoCutPro.UI.Controls;

/// <summary>
/// A text column plus a 22-wide arrow column. Only typing, arrows and the wheel clamp, round and
/// raise ValueChanged. Assigning Value directly, including through a binding, only refreshes the
/// text.
/// </summary>
public sealed class NumberBox : Grid
{
    /// <summary>
    /// The callback reformats the text on every Value change, whatever its source.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(double), typeof(NumberBox),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumberBox)d).UpdateText()));

    public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    /// <summary>
    /// Plain properties with no refresh. Text formatted before Decimals is set is corrected on
    /// Loaded.
    /// </summary>
    public double Minimum { get; set; } = 0;
    public double Maximum { get; set; } = 9999;
    public double Step { get; set; } = 1;
    public int Decimals { get; set; } = 0;
    public event EventHandler? ValueChanged;

    private readonly TextBox _text = new();

    public NumberBox()
    {
        Height = 26;
        ColumnDefinitions.Add(new ColumnDefinition());
        ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22) });
        _text.HorizontalContentAlignment = HorizontalAlignment.Right;
        _text.Padding = new Thickness(6, 0, 4, 0);
        Children.Add(_text);

        var spin = new Grid { Margin = new Thickness(2, 0, 0, 0) };
        spin.RowDefinitions.Add(new RowDefinition());
        spin.RowDefinitions.Add(new RowDefinition());
        var up = MakeArrow("\uE70E");
        var down = MakeArrow("\uE70D");
        Grid.SetRow(down, 1);
        up.Click += (_, _) => Nudge(+1);
        down.Click += (_, _) => Nudge(-1);
        spin.Children.Add(up);
        spin.Children.Add(down);
        Grid.SetColumn(spin, 1);
        Children.Add(spin);

        _text.LostKeyboardFocus += (_, _) => Commit();
        _text.PreviewKeyDown += (_, e) =>
        {
            // Handled in the preview phase so Up/Down step the value instead of moving the caret.
            if (e.Key == Key.Return) { Commit(); e.Handled = true; }
            else if (e.Key == Key.Up) { Nudge(+1); e.Handled = true; }
            else if (e.Key == Key.Down) { Nudge(-1); e.Handled = true; }
        };
        _text.PreviewMouseWheel += (_, e) =>
        {
            if (!_text.IsKeyboardFocusWithin) return;   // don't steal wheel from the scroller unless focused
            Nudge(e.Delta > 0 ? 1 : -1);
            e.Handled = true;
        };
        Loaded += (_, _) => UpdateText();
    }

    /// <summary>
    /// The arrows are not focusable, so clicking them leaves focus in the text box. Nudge commits
    /// any typed text itself.
    /// </summary>
    private Button MakeArrow(string glyph) => new()
    {
        Content = glyph,
        FontFamily = (FontFamily)Application.Current.FindResource("IconFont"),
        FontSize = 7,
        Height = 12,
        Padding = new Thickness(0),
        Margin = new Thickness(0, 0, 0, 1),
        HorizontalContentAlignment = HorizontalAlignment.Center,
        Focusable = false, IsTabStop = false
    };

    private void Nudge(int dir)
    {
        // Committing first makes freshly typed text the base of the step. For example, typed 5
        // with step 1 plus up gives 6, not the old value + 1.
        Commit();
        SetClamped(Value + dir * Step);
    }

    private void Commit()
    {
        // Commas become dots and the text is parsed invariantly, so "2,5" and "2.5" both give 2.5.
        // "1,000" parses as 1. Unparseable text reverts to the current value.
        if (double.TryParse((_text.Text ?? "").Trim().Replace(',', '.'), NumberStyles.Float,
                CultureInfo.InvariantCulture, out double v))
            SetClamped(v);
        else UpdateText();
    }

    private void SetClamped(double v)
    {
        // Clamp, then round to Decimals. With range 0–10 and one decimal, 12.34 becomes 10 and
        // 3.46 becomes 3.5.
        v = Math.Round(Math.Max(Minimum, Math.Min(Maximum, v)), Decimals);
        // The tolerance keeps rounding noise from counting as a change. The text is still
        // refreshed so the input is normalized.
        bool changed = Math.Abs(v - Value) > 1e-9;
        Value = v;
        UpdateText();
        if (changed) ValueChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// "#" drops trailing zeros. With Decimals 2, 2.50 shows as "2.5" and 2 as "2".
    /// </summary>
    private void UpdateText() => _text.Text = Value.ToString(Decimals == 0 ? "0" : "0." + new string('#', Decimals), CultureInfo.InvariantCulture);
}
