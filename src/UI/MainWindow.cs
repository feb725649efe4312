using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using FXAutoCutPro.Core;
using FXAutoCutPro.Infrastructure;
using FXAutoCutPro.UI.Pages;
using Button = System.Windows.Controls.Button;

namespace FXAutoCutPro.UI
{
    /// <summary>
    /// The tools hub and its pages, the editor's status, and the run bar with its STOP button.
    /// </summary>
    public sealed class MainWindow : Window
    {
        private const int VkEscape = 0x1B;
        private const int VkPause = 0x13;

        private readonly AppController _app;
        private readonly ContentControl _page = new ContentControl { Margin = new Thickness(12, 8, 12, 0), Focusable = false };
        private readonly TextBlock _title = new TextBlock { FontSize = 13, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        private readonly Button _back;
        private readonly TextBlock _status = new TextBlock { FontSize = 11, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly Border _runPanel;
        private readonly TextBlock _runTitle = new TextBlock { FontWeight = FontWeights.SemiBold };
        private readonly ProgressBar _runBar = new ProgressBar { Height = 6, Margin = new Thickness(0, 6, 0, 4), Maximum = 1 };
        private readonly TextBlock _runText = new TextBlock { FontSize = 11 };
        private readonly TextBlock _runLabel = new TextBlock { FontSize = 11 };
        /// <summary>
        /// Watches Esc and Pause while a run is active: the editor holds the focus then, so the
        /// keys never reach this window.
        /// </summary>
        private readonly DispatcherTimer _stopKeys = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(30) };
        private string _runningTitle;
        /// <summary>The key of the page on show, shown again with fresh settings after Settings closes.</summary>
        private string _pageKey;

        public MainWindow(AppController app)
        {
            _app = app;
            Title = "FX AutoCut Pro";
            Width = 380;
            Height = 640;
            MinWidth = 320;
            MinHeight = 420;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            Background = Ui.Res<Brush>("Bg");
            Foreground = Ui.Res<Brush>("Text");
            FontFamily = new FontFamily("Segoe UI");
            FontSize = 12;
            UseLayoutRounding = true;
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            BorderBrush = Ui.Res<Brush>("Accent");
            BorderThickness = new Thickness(1);
            WindowChrome.SetWindowChrome(this, new WindowChrome
            { CaptionHeight = 38, ResizeBorderThickness = new Thickness(4), GlassFrameThickness = new Thickness(0), UseAeroCaptionButtons = false });

            var s = _app.Settings;
            Topmost = s.AlwaysOnTop;
            if (s.WindowLeft.HasValue && s.WindowTop.HasValue)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = s.WindowLeft.Value;
                Top = s.WindowTop.Value;
            }
            else WindowStartupLocation = WindowStartupLocation.CenterScreen;

            _back = HeaderButton("\uE72B", "Back to tools", (_, _) => Navigate("home"));
            var header = new DockPanel { Height = 38, Background = new SolidColorBrush(Color.FromRgb(12, 19, 34)), LastChildFill = true };
            header.Children.Add(Docked(_back, Dock.Left));
            foreach (var b in new[]
            {
                HeaderButton("\uE8BB", "Close", (_, _) => Close()),
                HeaderButton("\uE921", "Minimise", (_, _) => WindowState = WindowState.Minimized),
                HeaderButton("\uE946", "About", (_, _) => new AboutWindow(_app) { Owner = this }.ShowDialog()),
                HeaderButton("\uE77B", "Account", (_, _) => AccountWindow.ShowFor(this, _app, null)),
                HeaderButton("\uE713", "Settings", (_, _) => OpenSettings()),
            })
                header.Children.Add(Docked(b, Dock.Right));
            _title.Margin = new Thickness(8, 0, 0, 0);
            header.Children.Add(_title);

            var test = new Button { Content = "Test connection", Padding = new Thickness(8, 2, 8, 2), ToolTip = "Finds EDIUS and checks that its window can be activated. No keys are sent." };
            test.Click += (_, _) => DialogWindow.Info(this, "Test connection", _app.TestConnection(this));
            var statusBar = new DockPanel { Margin = new Thickness(12, 8, 12, 0) };
            statusBar.Children.Add(Docked(test, Dock.Right));
            statusBar.Children.Add(_status);

            var stop = new Button { Content = "STOP", Style = Ui.Res<Style>("PrimaryButton"), Background = Ui.Res<Brush>("Danger"), MinWidth = 70, Height = 30, Margin = new Thickness(10, 0, 0, 0), ToolTip = "Stops the task (Esc or Pause also stop it)." };
            stop.Click += (_, _) => _app.Engine.Stop();
            var runInfo = new StackPanel();
            runInfo.Children.Add(_runTitle);
            runInfo.Children.Add(_runBar);
            runInfo.Children.Add(_runText);
            runInfo.Children.Add(_runLabel);
            var runRow = new DockPanel();
            runRow.Children.Add(Docked(stop, Dock.Right));
            runRow.Children.Add(runInfo);
            _runPanel = new Border { Style = Ui.Res<Style>("Card"), Child = runRow, Margin = new Thickness(12, 8, 12, 12), Visibility = Visibility.Collapsed };

            var root = new DockPanel();
            root.Children.Add(Docked(header, Dock.Top));
            root.Children.Add(Docked(statusBar, Dock.Top));
            root.Children.Add(Docked(_runPanel, Dock.Bottom));
            root.Children.Add(_page);
            Content = root;

            _stopKeys.Tick += (_, _) =>
            {
                if (_app.Engine.IsBusy && (InputSender.IsDown(VkEscape) || InputSender.IsDown(VkPause))) _app.Engine.Stop();
            };
            _app.StatusChanged += ShowStatus;
            _app.RunStarted += OnRunStarted;
            _app.RunProgressChanged += OnRunProgress;
            _app.RunFinished += OnRunFinished;
            Closed += (_, _) =>
            {
                _stopKeys.Stop();
                _app.StatusChanged -= ShowStatus;
                _app.RunStarted -= OnRunStarted;
                _app.RunProgressChanged -= OnRunProgress;
                _app.RunFinished -= OnRunFinished;
            };

            ShowStatus();
            Navigate("home");
        }

        /// <summary>
        /// Shows the page for a key that HomePage hands over; any other key shows the tools hub.
        /// </summary>
        public void Navigate(string page)
        {
            UIElement view;
            string title;
            switch (page)
            {
                case "autocut": view = new AutoCutPage(); title = "Auto Cut"; break;
                case "trimInOut": view = new JerkRemovePage(false); title = "Clip In/Out Cut"; break;
                case "trimOut": view = new JerkRemovePage(true); title = "Clip Out Cut"; break;
                case "transition": view = new TransitionPage(); title = "Auto Transition"; break;
                case "clip": view = CommandTilesPage.ClipTools(); title = "Freeze Frame & Speed"; break;
                case "layout": view = CommandTilesPage.Layout(); title = "EDIUS Layout"; break;
                case "media": view = CommandTilesPage.Media(); title = "Media Control"; break;
                case "quick": view = CommandTilesPage.QuickAccess(); title = "Quick Access"; break;
                case "export": view = CommandTilesPage.Export(); title = "Exporting"; break;
                default: view = new HomePage(); title = "FX AutoCut Pro"; page = "home"; break;
            }
            _pageKey = page;
            _page.Content = view;
            _title.Text = title;
            _back.Visibility = page == "home" ? Visibility.Collapsed : Visibility.Visible;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (_app.Engine.IsBusy) _app.Engine.Stop();
            // A minimised or maximised window reports its normal position in RestoreBounds.
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            _app.Settings.WindowLeft = bounds.Left;
            _app.Settings.WindowTop = bounds.Top;
            _app.SaveSettings();
            base.OnClosing(e);
        }

        private void OpenSettings()
        {
            new SettingsWindow(_app) { Owner = this }.ShowDialog();
            Topmost = _app.Settings.AlwaysOnTop;
            Navigate(_pageKey);
        }

        private void ShowStatus()
        {
            var st = _app.Status;
            _status.Text = st.IsRunning ? "● " + st.Summary : "○ EDIUS not running";
            _status.Foreground = Ui.Res<Brush>(st.IsRunning ? "Accent" : "Warning");
            _status.ToolTip = st.IsRunning ? st.Note : "Start EDIUS and open a project.";
        }

        private void OnRunStarted(AutomationPlan plan)
        {
            _runningTitle = plan.Title;
            _runTitle.Text = plan.Title;
            OnRunProgress(new RunProgress { KeystrokesPlanned = plan.TotalKeystrokes, UnitsPlanned = plan.Units });
            _runPanel.Visibility = Visibility.Visible;
            _stopKeys.Start();
        }

        private void OnRunProgress(RunProgress p)
        {
            _runBar.Maximum = Math.Max(1, p.KeystrokesPlanned);
            _runBar.Value = p.KeystrokesSent;
            _runText.Text = p.KeystrokesSent + " of " + p.KeystrokesPlanned + " keystrokes · " + p.UnitsDone + " of " + p.UnitsPlanned + " done";
            _runLabel.Text = p.Label ?? "";
        }

        private void OnRunFinished(RunResult r)
        {
            _stopKeys.Stop();
            _runPanel.Visibility = Visibility.Collapsed;
            if (r.Outcome == RunOutcome.Completed) DialogWindow.Info(this, _runningTitle + " finished", r.Message);
            else DialogWindow.Error(this, _runningTitle + (r.Outcome == RunOutcome.Stopped ? " stopped" : " failed"), r.Message);
        }

        private static Button HeaderButton(string glyph, string tip, RoutedEventHandler click)
        {
            var b = new Button { Style = Ui.Res<Style>("CloseButton"), Content = glyph, ToolTip = tip, Margin = new Thickness(0, 0, 2, 0) };
            // Inside the caption area a click would otherwise start a window drag.
            WindowChrome.SetIsHitTestVisibleInChrome(b, true);
            b.Click += click;
            return b;
        }

        private static UIElement Docked(UIElement e, Dock dock)
        {
            DockPanel.SetDock(e, dock);
            return e;
        }
    }
}
