/*
 * Shows EDIUS detection state and where settings and logs live. When EDIUS is not running, it
 * lists the names of any EDIUS settings folders found. A fixed compatibility note is always
 * appended. Links open through the shell.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using FXAutoCutPro.Infrastructure;

namespace FXAutoCutPro.UI;

public partial class AboutWindow : Window
{
    public AboutWindow(AppController app)
    {
        InitializeComponent();
        var st = app.Status;
        var folders = Integrations.Edius.EdiusIntegration.SettingsFolders().ToList();
        // Path.GetFileName reduces each settings folder to its last segment; an empty
        // ExecutablePath leaves an empty second line.
        EdiusText.Text = st.IsRunning
            ? $"Running: {st.Summary}\n{(string.IsNullOrEmpty(st.ExecutablePath) ? "" : st.ExecutablePath)}"
            : "Not running." + (folders.Count > 0 ? $"\nEDIUS user settings found for: {string.Join(", ", folders.Select(Path.GetFileName))}" : "");
        EdiusText.Text += "\nCompatibility: EDIUS Pro 8 / 9 / X / 11 targeted — NOT yet tested against a running EDIUS (see Compatibility Report).";

        PathsText.Text = $"Settings: {AppPaths.SettingsFile}\n" +
                         $"Logs: {Logger.LogDirectory}";
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
    /// <summary>
    /// DragMove is called only while the left button is down, since it throws otherwise; pressing
    /// anywhere not handled by a child drags the window.
    /// </summary>
    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { if (e.ButtonState == MouseButtonState.Pressed) DragMove(); }

    /// <summary>
    /// UseShellExecute must be true for a URL to open in the default handler on .NET Core.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) { Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true }); e.Handled = true; }
}
