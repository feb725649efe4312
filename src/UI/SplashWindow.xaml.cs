using System.Windows;

namespace FXAutoCutPro.UI;

public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Replaces the status line shown under the moving progress bar.
    /// </summary>
    public void SetStatus(string text)
    {
        StatusText.Text = text;
    }
}
