/*
 * Picks a startup mode from the command-line flags. A snapshot run or an update check runs with no
 * window and exits with a code. An uninstall flow runs when asked for, and a setup window appears
 * when this copy is not installed. A normal launch holds a named mutex so only one copy runs,
 * shows a splash while the controller starts, then swaps to the main window and starts licence and
 * update checks that repeat on a timer. Global handlers log unhandled failures, and the UI handler
 * also stops the engine and keeps the app alive.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using FXAutoCutPro.Infrastructure;
using FXAutoCutPro.UI;

namespace FXAutoCutPro;

public partial class App : Application
{
    public const string Version = "0.2.3";
    private static Mutex? _singleInstance;
    /// <summary>
    /// Static, so a given version is offered at most once per process, even when the 15-minute
    /// timer finds it again.
    /// </summary>
    private static string? _offered; // version already presented this process

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // The handlers are registered before any mode branches, so failures in the headless,
        // uninstall and setup paths are logged too.
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        SessionEnding += (_, a) => Logger.Info("Windows session ending: " + a.ReasonSessionEnding);
        AppDomain.CurrentDomain.UnhandledException += (_, a) => Logger.Error("Fatal unhandled exception", a.ExceptionObject as Exception);
        // Marking the exception observed after logging keeps it from being rethrown when the task
        // is finalised.
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, a) => { Logger.Error("Unobserved task exception", a.Exception); a.SetObserved(); };

        // ---- Headless modes (no window) ----
        int snapAt = Array.IndexOf(e.Args, "--snapshot");
        if (snapAt >= 0)
        {
            // The folder is the argument after the flag, or "snapshots" when the flag is the last
            // argument.
            await SnapshotTool.RunAsync(e.Args.Length > snapAt + 1 ? e.Args[snapAt + 1] : "snapshots");
            Shutdown();
            return;
        }
        int checkAt = Array.IndexOf(e.Args, "--check-update");
        if (checkAt >= 0)
        {
            var headless = new AppController { PersistSettings = false };
            // An argument after the flag replaces the server URL on this controller, which was
            // created with PersistSettings off.
            if (e.Args.Length > checkAt + 1)
                headless.Settings.ServerUrl = e.Args[checkAt + 1];
            // Exit codes: 0 when an update was found and downloaded, 3 when CheckAsync returned
            // null, and 1 when either call threw.
            int code;
            try
            {
                var m = await Updater.CheckAsync("stable");
                if (m != null)
                {
                    var path = await Updater.DownloadAsync(m);
                    Logger.Info($"check-update: verified {m.Version} at {path}");
                    code = 0;
                }
                else { Logger.Info("check-update: no verified update"); code = 3; }
            }
            catch (Exception ex) { Logger.Error("check-update failed", ex); code = 1; }
            Shutdown(code);
            return;
        }
        if (Array.IndexOf(e.Args, "--uninstall") >= 0)
        {
            // Never uninstall while a copy is open.
            if (Mutex.TryOpenExisting("FXAutoCutPro.SingleInstance.v0", out var live))
            {
                // TryOpenExisting only detects the mutex without taking ownership, so the handle
                // is disposed at once.
                live.Dispose();
                DialogWindow.Error(null, "Close FX AutoCut Pro first",
                    "FX AutoCut Pro is still open. Close it, then uninstall again.");
                Shutdown();
                return;
            }
            if (DialogWindow.Confirm(null, "Uninstall FX AutoCut Pro?",
                "This removes the program, its shortcuts and its entry in Installed apps.",
                null, "Uninstall", "Cancel"))
            {
                // The answer is passed to Uninstall as a bool: true when Remove is chosen, false
                // for Keep.
                var clear = DialogWindow.Confirm(null, "Also remove your settings?",
                    "Remove saved settings, shortcuts you set, sign-in and logs too? Choose Keep if you may install it again.",
                    null, "Remove", "Keep");
                Installer.Uninstall(clear);
                DialogWindow.Info(null, "Uninstalled", "FX AutoCut Pro was removed.");
            }
            Shutdown();
            return;
        }

        // ---- First run / not yet installed: setup experience ----
        // Fresh-PC path: if this copy is NOT installed, always show Setup (it will install and
        // relaunch into --installed) unless the user explicitly asked for portable use.
        if (!Installer.RunningInstalled && Array.IndexOf(e.Args, "--portable") < 0)
        {
            Logger.Info("Setup started from " + Installer.CurrentExe);
            var setup = new SetupWindow();
            setup.ShowDialog();
            // Only a finished install starts the installed copy; closing setup otherwise just
            // exits.
            if (setup.Installed)
            {
                try { Installer.LaunchInstalled("--installed"); }
                catch (Exception ex) { Logger.Error("Could not start the installed copy", ex); }
            }
            Shutdown();
            return;
        }

        if (Installer.RunningInstalled)
            Installer.Register(); // keep the uninstall entry pointed at the right version

        // Both flags mean another copy launched this one and may still hold the mutex. Only
        // --updated means a new version replaced an old one.
        bool updated = Array.IndexOf(e.Args, "--updated") >= 0;
        bool relaunched = updated || Array.IndexOf(e.Args, "--installed") >= 0;

        // ---- Normal launch ----
        _singleInstance = new Mutex(true, "FXAutoCutPro.SingleInstance.v0", out bool first);
        if (!first && relaunched)
        {
            // The previous version is shutting down after asking us to relaunch; it can take a
            // moment, so wait for its mutex instead of racing it.
            try { first = _singleInstance.WaitOne(TimeSpan.FromSeconds(15)); }
            catch (AbandonedMutexException) { first = true; }
        }
        if (!first)
        {
            MessageBox.Show("FX AutoCut Pro is already running.", "FX AutoCut Pro", MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown();
            return;
        }

        var sw = System.Diagnostics.Stopwatch.StartNew();
        var splash = new SplashWindow();
        splash.Show();

        Logger.Prune(14);
        Logger.Info($"==== FX AutoCut Pro V{Version} starting (OS {Environment.OSVersion}, .NET {Environment.Version}, 64-bit process: {Environment.Is64BitProcess}) ====");

        splash.SetStatus(updated ? $"Updated to V{Version} ✓" : "Loading settings…");
        // Yielding at Background priority lets the splash draw the new status before the next
        // blocking step on the UI thread.
        await Dispatcher.Yield(DispatcherPriority.Background);
        var controller = new AppController();

        splash.SetStatus("Looking for EDIUS…");
        await Dispatcher.Yield(DispatcherPriority.Background);
        controller.Start();
        splash.SetStatus(controller.Status.IsRunning ? $"Found {controller.Status.Summary}" : "EDIUS not running — you can start it any time");

        var main = new MainWindow(controller);
        MainWindow = main;
        // From here, closing the main window ends the app whatever other windows remain.
        ShutdownMode = ShutdownMode.OnMainWindowClose;

        // Keep the splash up for at least ~1s so it doesn't flash, then swap over.
        var minSplash = 1100 - (int)sw.ElapsedMilliseconds;
        if (minSplash > 0) await Task.Delay(minSplash);
        main.Show();
        main.Activate();
        splash.Close();
        Logger.Info($"Startup complete in {sw.ElapsedMilliseconds} ms.");
        if (updated)
        {
            Logger.Info($"Started after update to V{Version}.");
            DialogWindow.Info(main, "Update installed", $"FX AutoCut Pro is now V{Version}. Your settings and sign-in were kept.");
        }
        // Called on every normal launch, not only after --updated.
        Updater.CleanupAfterUpdate();

        // Licence + version checks run in the background; never block startup.
        _ = BackgroundChecksAsync(controller, main);
    }

    /// <summary>
    /// Order: refresh the licence, sync the server's licence requirement, prompt for an account if
    /// needed, check for updates once, then repeat the update check on a timer.
    /// </summary>
    private static async Task BackgroundChecksAsync(AppController app, MainWindow main)
    {
        try { await app.License.RefreshAsync(); }
        catch (Exception ex) { Logger.Error("Licence check failed", ex); }

        // A null answer leaves the saved flag unchanged; settings are saved only when the server's
        // answer differs.
        var required = await LicenseService.ServerRequiresLicenseAsync();
        if (required.HasValue && required.Value != app.Settings.LicenseRequired)
        {
            app.Settings.LicenseRequired = required.Value;
            app.SaveSettings();
        }

        if (app.Settings.LicenseRequired && !app.License.IsLicensed)
        {
            // The welcome text is shown only to users who are not signed in; signed-in users
            // without a licence get null.
            AccountWindow.ShowFor(main, app, app.License.SignedIn ? null : "Welcome! Sign in to start your free trial");
        }

        await CheckForUpdateAsync(app, main);

        // Re-check every 15 minutes while open.
        var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMinutes(15) };
        // The timer ticks on the UI dispatcher, so each check starts on the UI thread.
        timer.Tick += async (_, _) => await CheckForUpdateAsync(app, main);
        timer.Start();
    }

    private static async Task CheckForUpdateAsync(AppController app, MainWindow main)
    {
        // The same conditions are tested again after the await, because the account window or the
        // engine may have changed state during the network call.
        if (!app.Settings.AutoUpdate || AccountWindow.IsOpen || app.Engine.IsBusy) return;
        try
        {
            var m = await Updater.CheckAsync(app.Settings.UpdateChannel);
            // A mandatory update ignores SkippedVersion, but it is still not offered twice in one
            // process.
            if (m == null || m.Version == _offered ||
                (!m.Mandatory && m.Version == app.Settings.SkippedVersion) ||
                AccountWindow.IsOpen || app.Engine.IsBusy) return;
            // Set before offering, so a later tick does not reopen the same offer.
            _offered = m.Version;
            Logger.Info($"Update available: V{m.Version}");
            AccountWindow.OfferUpdate(main, app, m);
        }
        catch (Exception ex) { Logger.Info("Update check skipped: " + ex.Message); }
    }

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Logger.Error("Unhandled UI exception", e.Exception);
        // Failure to stop the engine is ignored so the error dialog still appears.
        try { AppController.Current?.Engine.Stop(); } catch { }
        DialogWindow.Error(MainWindow, "Unexpected error",
            e.Exception.Message + "\n\nDetails were written to the log file:\n" + Logger.CurrentLogFile);
        // Marking it handled keeps the app running after the dialog.
        e.Handled = true;
    }

    protected override void OnExit(ExitEventArgs e)
    {
        Logger.Info("FX AutoCut Pro exiting.");
        // Null in the headless modes; ReleaseMutex throws when this thread does not own the mutex,
        // which the catch absorbs.
        try { _singleInstance?.ReleaseMutex(); } catch { }
        base.OnExit(e);
    }
}
