/*
 * SetupWindow offers an install or an update depending on whether Installer reports an installed
 * version. It passes the desktop-shortcut choice to Installer.Install and sets Installed only when
 * that call returns without throwing; on failure it shows an error line and stays open.
 * SnapshotTool opens a set of windows off-screen, driven by a controller whose PersistSettings
 * flag is off, and writes each one to a numbered PNG. Render positions each window, waits for the
 * dispatcher to go idle plus a short delay, then draws the window content at twice the size over a
 * solid background and encodes it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using FXAutoCutPro.Infrastructure;
using FXAutoCutPro.UI.Pages;
using Button = System.Windows.Controls.Button;

namespace FXAutoCutPro.UI
{
    /// <summary>
    /// Installs the app for the current Windows user, or replaces an installed version.
    /// </summary>
    public sealed class SetupWindow : Window
    {
        /// <summary>
        /// Stays false after Cancel or a failed install. It is true only after Installer.Install
        /// has returned, so callers should read it once the window has closed.
        /// </summary>
        public bool Installed { get; private set; }

        public SetupWindow()
        {
            Title = "Install FX AutoCut Pro";
            Width = 400;
            // Height follows the content, so the window grows when the hidden error line becomes
            // visible.
            SizeToContent = SizeToContent.Height;
            WindowStyle = System.Windows.WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            Background = Ui.Res<Brush>("Bg");
            Foreground = Ui.Res<Brush>("Text");
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
            FontSize = 12;
            UseLayoutRounding = true;
            TextOptions.SetTextFormattingMode(this, System.Windows.Media.TextFormattingMode.Display);
            BorderBrush = Ui.Res<Brush>("Accent");
            BorderThickness = new Thickness(1);
            Icon = new BitmapImage(new Uri("pack://application:,,,/Assets/app.ico"));
            // The top 60 pixels drag the window; a resize border of 0 fits NoResize.
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = 60,
                ResizeBorderThickness = new Thickness(0),
                GlassFrameThickness = new Thickness(0),
                UseAeroCaptionButtons = false
            });

            StackPanel root = new() { Margin = new Thickness(24, 22, 24, 20) };
            StackPanel header = new() { Orientation = System.Windows.Controls.Orientation.Horizontal };
            header.Children.Add(new System.Windows.Controls.Image { Source = new BitmapImage(new Uri("pack://application:,,,/Assets/logo-64.png")), Width = 44, Height = 44 });
            StackPanel titles = new() { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center };
            titles.Children.Add(new TextBlock { Text = "Install FX AutoCut Pro", FontSize = 18, FontWeight = FontWeights.Bold });
            titles.Children.Add(new TextBlock { Text = "Version " + App.Version + " · Cut Faster. Edit Smarter.", FontSize = 11, Foreground = Ui.Res<Brush>("TextMuted") });
            header.Children.Add(titles);
            root.Children.Add(header);

            // Null means nothing is installed. That picks both the explanation text and the button
            // label ("Install" or "Update").
            string? current = Installer.InstalledVersion;
            string blurb = current == null
                ? "Installs for your Windows user (no administrator rights needed), adds it to the Start menu, and keeps it up to date automatically."
                : "V" + current + " is already installed. This replaces it with V" + App.Version + ". Your settings and sign-in are kept.";
            root.Children.Add(new TextBlock { Text = blurb, TextWrapping = TextWrapping.Wrap, Foreground = Ui.Res<Brush>("TextMuted"), Margin = new Thickness(0, 18, 0, 6) });
            root.Children.Add(new TextBlock { Text = "Location: " + Installer.InstallDir, FontSize = 10.5, TextWrapping = TextWrapping.Wrap, Foreground = Ui.Res<Brush>("Secondary") });

            // Read by the install handler when it runs. It starts true to match the switch's
            // initial state, and the switch callback keeps it current.
            bool desktop = true;
            System.Windows.Controls.CheckBox deskBox = Ui.Switch("Create a desktop shortcut", true, v => desktop = v);
            deskBox.Margin = new Thickness(0, 12, 0, 0);
            root.Children.Add(deskBox);

            // Stays collapsed, taking no space, until Show sets a message.
            TextBlock err = new() { Foreground = Ui.Res<Brush>("Danger"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0), Visibility = System.Windows.Visibility.Collapsed };
            root.Children.Add(err);

            StackPanel buttons = new() { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 18, 0, 0) };
            Button cancel = new() { Content = "Cancel", MinWidth = 90, Height = 32, Margin = new Thickness(0, 0, 8, 0) };
            cancel.Click += (_, _) => Close();
            Button install = new() { Content = current != null ? "Update" : "Install", MinWidth = 110, Height = 32, Style = Ui.Res<Style>("PrimaryButton") };
            WindowChrome.SetIsHitTestVisibleInChrome(install, true);
            WindowChrome.SetIsHitTestVisibleInChrome(cancel, true);
            install.Click += (_, _) =>
            {
                // Installed is set before Close so a caller reading it after the window closes
                // sees success.
                try
                {
                    // Both IO and access errors are reported as files locked by a running copy;
                    // the window stays open so the user can retry.
                    Installer.Install(desktop);
                    Installed = true;
                    Close();
                }
                catch (IOException)
                { Show(err, "FX AutoCut Pro is open. Close it first, then click Install again."); }
                catch (UnauthorizedAccessException)
                { Show(err, "FX AutoCut Pro is open. Close it first, then click Install again."); }
                catch (Exception ex)
                {
                    // Any other failure is logged with its exception and its message shown,
                    // leaving the window open.
                    Logger.Error("Install failed", ex);
                    Show(err, "Install failed: " + ex.Message);
                }
            };
            buttons.Children.Add(cancel);
            buttons.Children.Add(install);
            root.Children.Add(buttons);

            Content = root;
        }

        /// <summary>
        /// Sets the text and reveals the collapsed error line in one step.
        /// </summary>
        private static void Show(TextBlock t, string m) { t.Text = m; t.Visibility = System.Windows.Visibility.Visible; }
    }

    /// <summary>
    /// Renders every window off-screen and saves each one as a PNG file in the given folder.
    /// </summary>
    internal static class SnapshotTool
    {
        public static async System.Threading.Tasks.Task RunAsync(string folder)
        {
            Directory.CreateDirectory(folder);
            // PersistSettings is off, so closing the settings window below skips the "Settings
            // saved." log line.
            AppController app = new() { PersistSettings = false };
            app.RefreshStatus();

            await Render(new SplashWindow(), Path.Combine(folder, "01-splash.png"));

            MainWindow main = new(app);
            string[] pages = { "home", "autocut", "trimInOut", "trimOut", "transition", "clip", "layout", "media", "quick", "export" };
            // File numbers continue from the splash (01): the ten pages become 02–11, then
            // settings 12, about 13, the two account states 14 and 15, and setup 16. ":00" pads
            // them to two digits.
            int n = 2;
            foreach (string page in pages)
            {
                main.Navigate(page);
                // keepOpen reuses one main window for every page; Render calls Show only while the
                // window is not yet visible.
                await Render(main, Path.Combine(folder, $"{n++:00}-page-{page}.png"), keepOpen: true);
            }

            main.Close();

            SettingsWindow settings = new(app);
            // Kept open by Render and closed here, so its OnClosed save path runs.
            await Render(settings, Path.Combine(folder, $"{n++:00}-settings-general.png"), keepOpen: true);
            settings.Close();

            AboutWindow about = new(app);
            await Render(about, Path.Combine(folder, $"{n++:00}-about.png"));

            // These two are the sign-in experience at its bare signed-out state
            // and with a downloaded update.
            Window accountBlank = AccountWindow.CreateForSnapshot(app, "Welcome! Sign in to start your free trial", null);
            await Render(accountBlank, Path.Combine(folder, $"{n++:00}-account.png"));

            // A sample manifest gives the account window an update to display.
            Window accountUpdate = AccountWindow.CreateForSnapshot(app, null, new ReleaseManifest { Version = "9.9.9", Notes = "Sample release notes.", Size = 1 });
            await Render(accountUpdate, Path.Combine(folder, $"{n++:00}-account-update.png"));
            SetupWindow setup = new();
            await Render(setup, Path.Combine(folder, $"{n++:00}-setup.png"));
        }

        private static async System.Threading.Tasks.Task Render(Window w, string file, bool keepOpen = false)
        {
            // Not activated, not in the taskbar and placed at -20000, so the window renders
            // without taking focus or appearing on screen.
            w.ShowActivated = false;
            w.ShowInTaskbar = false;
            w.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            w.Left = -20000;
            w.Top = -20000;
            if (!w.IsVisible)
            {
                w.Show();
            }

            // Awaiting an empty action at ApplicationIdle priority lets pending layout and render
            // work run first. The 250 ms delay and UpdateLayout then give the content time to
            // settle before it is measured.
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() => { },
                System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            await System.Threading.Tasks.Task.Delay(250);
            w.UpdateLayout();

            // Captures the Content rather than the window, so the outer border is left out.
            // Content must be a FrameworkElement, or this cast throws.
            FrameworkElement el = (FrameworkElement)w.Content;
            const double scale = 2;
            // Pixel size and DPI are both doubled, so drawing in device-independent units fills a
            // 2x image; 360×562 of content becomes a 720×1124 PNG at 192 DPI.
            int width = (int)Math.Ceiling(el.ActualWidth * scale);
            int height = (int)Math.Ceiling(el.ActualHeight * scale);
            RenderTargetBitmap bmp = new(width, height, 96 * scale, 96 * scale, System.Windows.Media.PixelFormats.Pbgra32);
            DrawingVisual draw = new();
            using (DrawingContext dc = draw.RenderOpen())
            {
                // Fills a background first: the window's own brush if it is solid and not fully
                // transparent, otherwise a fixed dark color. Transparent areas of the content
                // therefore come out opaque; the content is then painted on top through a
                // VisualBrush.
                dc.DrawRectangle(w.Background is SolidColorBrush b && b.Color.A > 0 ? b : new SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 24, 39)), null, new Rect(0, 0, el.ActualWidth, el.ActualHeight));
                dc.DrawRectangle(new VisualBrush(el), null, new Rect(0, 0, el.ActualWidth, el.ActualHeight));
            }

            bmp.Render(draw);
            PngBitmapEncoder encoder = new();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            using (FileStream stream = File.Create(file))
            {
                encoder.Save(stream);
            }

            // Windows passed with keepOpen are left for the caller to close.
            if (!keepOpen)
            {
                w.Close();
            }
        }
    }
}
