/*
 * Runs an AutomationPlan by sending keyboard chords to an editor window, one run at a time.
 * RunAsync claims the busy flag, creates a fresh cancellation source and hands the work to a
 * thread-pool task that calls Execute, while Stop cancels that source from any thread. Execute
 * resolves every command id to a chord before anything is sent, then walks the Command, Wait and
 * Progress steps. Before each keystroke it checks for cancellation, held modifiers and foreground
 * focus. Every exit path goes through Finish, which stamps outcome, message and elapsed time and
 * logs the run; AutomationStep and AutomationPlan are the data it consumes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FXAutoCutPro.Infrastructure;

namespace FXAutoCutPro.Core
{
    /// <summary>
    /// Keeps no per-run state beyond the busy flag and the cancellation source, so one instance can
    /// serve successive runs but never two at the same time.
    /// </summary>
    public sealed class AutomationEngine
    {
        /// <summary>
        /// Used only for the per-keystroke foreground check in Execute.
        /// </summary>
        private readonly IEditorIntegration _editor;
        /// <summary>
        /// Maps a command id to its configured chord, with null meaning none is set; consulted by
        /// FindMissingShortcuts and again at the start of every Execute.
        /// </summary>
        private readonly Func<string, KeyChord> _resolveShortcut;
        /// <summary>
        /// 0 when idle and 1 while a run is active; an int so Interlocked can swap it atomically,
        /// and it is reset in the finally of the run task.
        /// </summary>
        private int _busy;
        /// <summary>
        /// Replaced at the start of each run, the previous one disposed; Stop cancels the most recent one.
        /// </summary>
        private CancellationTokenSource _cts;

        public AutomationEngine(IEditorIntegration editor, Func<string, KeyChord> resolveShortcut)
        {
            _editor = editor;
            _resolveShortcut = resolveShortcut;
        }

        /// <summary>
        /// A volatile read, so a UI thread sees the value the worker thread wrote when the run
        /// ended.
        /// </summary>
        public bool IsBusy { get { return Volatile.Read(ref _busy) == 1; } }

        public void Stop()
        {
            // The source may already have been disposed by a newer RunAsync, and swallowing that
            // exception makes Stop a no-op then; before any run, _cts is null and nothing happens.
            try { if (_cts != null) _cts.Cancel(); } catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Each id appears once because DistinctCommandIds de-duplicates; an empty list means
        /// Execute will pass its own resolution check, provided the resolver still answers the same
        /// way.
        /// </summary>
        public List<string> FindMissingShortcuts(AutomationPlan plan)
        {
            var missing = new List<string>();
            foreach (var id in plan.DistinctCommandIds)
                if (_resolveShortcut(id) == null) missing.Add(id);
            return missing;
        }

        public Task<RunResult> RunAsync(
            AutomationPlan plan,
            EditorStatus target,
            TimingOptions timing,
            IProgress<RunProgress> progress)
        {
            // Sets the flag only if it was 0, so a second caller gets an already-completed Failed
            // result without touching _cts or the run in progress.
            if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0)
                return Task.FromResult(new RunResult
                {
                    Outcome = RunOutcome.Failed,
                    Message = "Another automation task is already running."
                });

            // Safe to dispose here because _busy was 0, so the previous run's task has finished
            // with its token.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            // Keeps the sleeps and waits off the caller's thread; any exception becomes a Failed
            // result, so the returned task itself does not fault.
            return Task.Run(() =>
            {
                try
                {
                    return Execute(plan, target, timing, progress, token);
                }
                catch (Exception ex)
                {
                    Logger.Error("Automation crashed", ex);
                    return new RunResult { Outcome = RunOutcome.Failed, Message = ex.Message };
                }
                finally
                {
                    // Cleared in finally so that even a crashed run lets the next RunAsync start.
                    Volatile.Write(ref _busy, 0);
                }
            });
        }

        private RunResult Execute(
            AutomationPlan plan,
            EditorStatus target,
            TimingOptions timing,
            IProgress<RunProgress> progress,
            CancellationToken token)
        {
            var sw = Stopwatch.StartNew();
            var result = new RunResult { KeystrokesPlanned = plan.TotalKeystrokes, UnitsPlanned = plan.Units };
            // p is the mutable source for progress snapshots; it mirrors the counts kept in
            // result.
            var p = new RunProgress { KeystrokesPlanned = plan.TotalKeystrokes, UnitsPlanned = plan.Units };

            Logger.Info(string.Format(
                "RUN START '{0}' keystrokes={1} units={2} target pid={3} '{4}'",
                plan.Title, plan.TotalKeystrokes, plan.Units, target.ProcessId, target.WindowTitle));

            // Resolving every chord first means a missing shortcut fails the run with zero
            // keystrokes sent rather than partway through the plan.
            var chords = new Dictionary<string, KeyChord>();
            foreach (var id in plan.DistinctCommandIds)
            {
                var chord = _resolveShortcut(id);
                if (chord == null)
                    return Finish(result, sw, RunOutcome.Failed,
                        "No keyboard shortcut is configured for command '" + id +
                        "'. Set it in Settings → Shortcuts.");
                chords[id] = chord;
            }

            foreach (var step in plan.Steps)
            {
                if (token.IsCancellationRequested)
                    return Finish(result, sw, RunOutcome.Stopped, "Stopped by user.");

                switch (step.Kind)
                {
                    case StepKind.Progress:
                        // Labels starting with "#unit" only advance UnitsDone and leave the shown
                        // label as it was; any other label, null included, replaces p.Label.
                        if (step.Label != null && step.Label.StartsWith("#unit"))
                        {
                            result.UnitsDone++;
                            p.UnitsDone = result.UnitsDone;
                        }
                        else
                        {
                            p.Label = step.Label;
                        }
                        // A copy is reported because the listener may read it later on another
                        // thread while p keeps changing.
                        if (progress != null) progress.Report(Clone(p));
                        break;

                    case StepKind.Wait:
                        // WaitOne on the token's handle returns true as soon as Stop cancels, so a
                        // long wait ends at once; a WaitMs of 0 just polls.
                        if (token.WaitHandle.WaitOne(step.WaitMs))
                            return Finish(result, sw, RunOutcome.Stopped, "Stopped by user.");
                        break;

                    case StepKind.Command:
                        // Cannot miss, because every command id in the plan was added to chords
                        // above.
                        var chord = chords[step.CommandId];
                        for (var i = 0; i < step.Repeat; i++)
                        {
                            if (token.IsCancellationRequested)
                                return Finish(result, sw, RunOutcome.Stopped, "Stopped by user.");

                            // Never inject keys while a human modifier is held: the
                            // combination would become something else entirely.
                            if (!InputSender.WaitForModifiersReleased(3000, token))
                                return Finish(result, sw,
                                    token.IsCancellationRequested ? RunOutcome.Stopped : RunOutcome.Failed,
                                    token.IsCancellationRequested
                                        ? "Stopped by user."
                                        : "Stopped: Ctrl/Shift/Alt was held down on the keyboard.");

                            // Auto-abort if the user switched apps: typing into the
                            // wrong window would be destructive.
                            string reason;
                            // Checked before every single keystroke, not once per step, so a focus
                            // change stops a long repeat midway.
                            if (!_editor.IsTargetForeground(target, out reason))
                                return Finish(result, sw, RunOutcome.Stopped, "Stopped for safety: " + reason);

                            InputSender.Send(chord);
                            result.KeystrokesSent++;
                            p.KeystrokesSent = result.KeystrokesSent;

                            // Repeats within a step use RepeatDelayMs, and the last press uses
                            // CommandDelayMs; with Repeat 3 that is Repeat, Repeat, Command, and
                            // Math.Max keeps at least 1 ms even if 0 is configured.
                            var wait = i < step.Repeat - 1 ? timing.RepeatDelayMs : timing.CommandDelayMs;
                            if (token.WaitHandle.WaitOne(Math.Max(1, wait)))
                                return Finish(result, sw, RunOutcome.Stopped, "Stopped by user.");
                        }
                        // Throttles reports: single-press steps report only when the running total
                        // reaches a multiple of 5 (totals 1 to 4 stay silent, 5 reports), while
                        // multi-press steps always report.
                        if (result.KeystrokesSent % 5 == 0 || step.Repeat > 1)
                        {
                            if (progress != null) progress.Report(Clone(p));
                        }
                        break;
                }
            }

            // A final report so the listener sees the closing counts that the throttle may have
            // skipped.
            if (progress != null) progress.Report(Clone(p));
            return Finish(result, sw, RunOutcome.Completed,
                string.Format("Sent {0} of {1} keystrokes to EDIUS. Check the EDIUS timeline to confirm the result.",
                    result.KeystrokesSent, result.KeystrokesPlanned));
        }

        private static RunProgress Clone(RunProgress p)
        {
            return new RunProgress
            {
                KeystrokesSent = p.KeystrokesSent,
                KeystrokesPlanned = p.KeystrokesPlanned,
                UnitsDone = p.UnitsDone,
                UnitsPlanned = p.UnitsPlanned,
                Label = p.Label
            };
        }

        /// <summary>
        /// Mutates and returns the same result object, so Stopped and Failed results keep the
        /// counts gathered up to that point.
        /// </summary>
        private static RunResult Finish(RunResult r, Stopwatch sw, RunOutcome outcome, string message)
        {
            r.Outcome = outcome;
            r.Message = message;
            r.Duration = sw.Elapsed;
            Logger.Info(string.Format(
                "RUN END outcome={0} sent={1}/{2} units={3}/{4} time={5:0.0}s msg={6}",
                outcome, r.KeystrokesSent, r.KeystrokesPlanned, r.UnitsDone, r.UnitsPlanned,
                sw.Elapsed.TotalSeconds, message));
            return r;
        }
    }

    /// <summary>
    /// Built only through the three factory methods and unchangeable afterwards; Kind decides which
    /// of the other fields matter.
    /// </summary>
    public sealed class AutomationStep
    {
        public StepKind Kind { get; private set; }
        public string CommandId { get; private set; }
        public int Repeat { get; private set; } = 1;
        public int WaitMs { get; private set; }
        public string Label { get; private set; }

        public static AutomationStep Command(string commandId, int repeat = 1)
        {
            // Repeat is clamped to at least 1, so Command("x", 0) still presses the chord once.
            return new AutomationStep { Kind = StepKind.Command, CommandId = commandId, Repeat = Math.Max(1, repeat) };
        }

        public static AutomationStep Wait(int ms)
        {
            // Negative waits become 0.
            return new AutomationStep { Kind = StepKind.Wait, WaitMs = Math.Max(0, ms) };
        }

        public static AutomationStep Progress(string label)
        {
            return new AutomationStep { Kind = StepKind.Progress, Label = label };
        }
    }

    public sealed class AutomationPlan
    {
        public AutomationPlan(string title) { Title = title; }

        public string Title { get; private set; }
        /// <summary>
        /// Steps can be appended through Add, which returns the plan for chaining.
        /// </summary>
        public List<AutomationStep> Steps { get; private set; } = new List<AutomationStep>();
        public int Units { get; set; }

        public List<string> SettingsSummary { get; private set; } = new List<string>();
        public List<string> Preconditions { get; private set; } = new List<string>();

        public bool RequiresConfirmation { get; set; } = true;

        public AutomationPlan Add(AutomationStep step)
        {
            Steps.Add(step);
            return this;
        }

        /// <summary>
        /// Recomputed on each read as the sum of Repeat over Command steps; Command(a, 3),
        /// Wait(100), Command(b) gives 4.
        /// </summary>
        public int TotalKeystrokes
        {
            get { return Steps.Where(s => s.Kind == StepKind.Command).Sum(s => s.Repeat); }
        }

        public IEnumerable<string> DistinctCommandIds
        {
            get { return Steps.Where(s => s.Kind == StepKind.Command).Select(s => s.CommandId).Distinct(); }
        }

        /// <summary>
        /// Lists only Command steps joined by arrows and appends " → …" once a command beyond
        /// maxSteps exists; with maxSteps 2 and commands A, B×3, C the result is "A → B ×3 → …".
        /// </summary>
        public string Preview(Func<string, string> commandName, int maxSteps = 8)
        {
            var sb = new System.Text.StringBuilder();
            var shown = 0;
            foreach (var step in Steps)
            {
                if (step.Kind != StepKind.Command) continue;
                if (shown == maxSteps) { sb.Append(" → …"); break; }
                if (shown > 0) sb.Append(" → ");
                sb.Append(commandName(step.CommandId));
                if (step.Repeat > 1) sb.Append(" ×").Append(step.Repeat);
                shown++;
            }
            return sb.ToString();
        }
    }
}
