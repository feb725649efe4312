using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace FXAutoCutPro.UI;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
        // Slides the bar across its 320-wide track until the splash closes.
        BarShift.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(-80, 320, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever });
    }

    /// <summary>
    /// Replaces the status line shown under the moving progress bar.
    /// </summary>
    public void SetStatus(string text)
    {
        StatusText.Text = text;
    }
}
