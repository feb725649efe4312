using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using FXAutoCutPro.Core;
using FXAutoCutPro.Infrastructure;
using FXAutoCutPro.Integrations.Edius;
using Xunit;

namespace FXAutoCutPro.Tests
{
    /// <summary>
    /// Plans run through the engine as AppController joins it: the real EdiusIntegration and
    /// InputSender, shortcuts from EdiusCommands' defaults, with the user32 and EDIUS stand-ins.
    /// </summary>
    public class RunTests : IClassFixture<EditorProcess>, IDisposable
    {
        /// <summary>
        /// A fixed handle that the foreground check can match. AnotherWindowInFront brings 0x777
        /// forward, which differs from it.
        /// </summary>
        private static readonly IntPtr EditorWindow = new IntPtr(0x5150);
        private readonly EdiusIntegration _editor = new EdiusIntegration();
        /// <summary>
        /// Key events and the foreground window live in the user32 library the tests load, which
        /// xUnit shares across test instances. Each test therefore starts from a reset, and Dispose
        /// resets again for the next test.
        /// </summary>
        private readonly EditorStatus _status;
        private readonly AutomationEngine _engine;

        /// <summary>
        /// stub_key_events and stub_reset are not Windows functions; they exist only in the user32
        /// library these tests load.
        /// </summary>
        [DllImport("user32.dll")] private static extern int stub_key_events(ushort[] vks, uint[] flags, int max);
        [DllImport("user32.dll")] private static extern void stub_reset();
        [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr window);
        [DllImport("user32.dll")] private static extern uint SendInput(uint count, byte[] inputs, int size);

        /// <summary>
        /// IClassFixture starts one editor process for the whole class, while xUnit builds this
        /// class afresh for every test.
        /// </summary>
        public RunTests(EditorProcess editor)
        {
            stub_reset();
            _status = _editor.Detect();
            Assert.Equal(editor.Process.Id, _status.ProcessId);
            // Off Windows no process has a window handle: the test gives the editor one.
            _status.MainWindow = EditorWindow;
            string error;
            Assert.True(_editor.Activate(_status, out error), error);
            // A command with no default shortcut, or one that doesn't parse, resolves to null.
            // CommandWithoutShortcut relies on this.
            _engine = new AutomationEngine(_editor, id => KeyChord.TryParse(EdiusCommands.Find(id)?.DefaultShortcut, out var k) ? k : null);
        }

        public void Dispose() { stub_reset(); }

        /// <summary>
        /// Delays of 1 ms keep each run short. BusyEngine passes 5 ms so that its run is still
        /// going when Stop is called.
        /// </summary>
        private Task<RunResult> Run(AutomationPlan plan, int repeatDelayMs = 1)
            => _engine.RunAsync(plan, _status, new TimingOptions { CommandDelayMs = 1, RepeatDelayMs = repeatDelayMs }, null);

        private static (ushort[] Vks, uint[] Flags) Events()
        {
            // stub_key_events fills at most max entries and returns how many it wrote.
            var vks = new ushort[100000];
            var flags = new uint[100000];
            var n = stub_key_events(vks, flags, vks.Length);
            return (vks[..n], flags[..n]);
        }

        /// <summary>
        /// The chords the stand-in received, rebuilt from its key events.
        /// </summary>
        private static string Keys()
        {
            var (vks, flags) = Events();
            var down = new HashSet<ushort>();
            var chords = new List<string>();
            for (var i = 0; i < vks.Length; i++)
            {
                // Bit 2 is KEYEVENTF_KEYUP; bit 1, KEYEVENTF_EXTENDEDKEY, is ignored here.
                var up = (flags[i] & 2) != 0;
                // 0x10 to 0x12 are Shift, Ctrl and Alt. They only change the held set, and key-ups
                // of other keys are skipped, so each press counts once.
                if (vks[i] >= 0x10 && vks[i] <= 0x12) { if (up) down.Remove(vks[i]); else down.Add(vks[i]); }
                else if (!up) chords.Add(KeyChord.FromVirtualKey(vks[i], down.Contains(0x11), down.Contains(0x10), down.Contains(0x12)).ToString());
            }
            return string.Join(" ", chords);
        }

        private async Task<RunResult> Completed(AutomationPlan plan, string keys)
        {
            var result = await Run(plan);
            Assert.Equal(RunOutcome.Completed, result.Outcome);
            Assert.Equal(plan.Units, result.UnitsDone);
            Assert.Equal(keys, Keys());
            return result;
        }

        [Fact]
        public Task AutoCut_SendsMovesAndCuts()
            => Completed(EdiusTaskBuilder.AutoCut(false, 3, false, 0, 0, 2, false, 25, false, 0), "Right Right Right C Right Right Right C");

        [Fact]
        public Task ClipInOutCut_TrimsBothEndsAndCrossesTheGap()
            => Completed(EdiusTaskBuilder.JerkRemove(false, 2, 2, false, false, 25), "Right Right N S Left Left M S Right Right N S Left Left M");

        [Fact]
        public Task ClipOutCut_RippleTrimsTheEnds()
            => Completed(EdiusTaskBuilder.JerkRemove(true, 2, 2, true, false, 25), "S Left Left Alt+M S Left Left Alt+M");

        [Fact]
        public Task AutoTransition_SetsEachTransition()
            => Completed(EdiusTaskBuilder.AutoTransition(2, "2s", 0), "S Alt+2 S Alt+2");

        [Fact]
        public Task CommandTile_SendsItsCommand()
            => Completed(EdiusTaskBuilder.Single(EdiusCommands.Undo, "Undo", false), "Ctrl+Z");

        [Fact]
        public void Send_PressesModifiersAroundTheKey_WithTheExtendedFlag()
        {
            KeyChord chord;
            KeyChord.TryParse("Ctrl+Shift+Right", out chord);
            InputSender.Send(chord);

            var (vks, flags) = Events();
            // 39 is Right. The modifiers go down in order and are released in reverse.
            Assert.Equal(new ushort[] { 0x11, 0x10, 39, 39, 0x10, 0x11 }, vks);
            // 1 is extended, 3 is extended plus key-up, and 2 is key-up.
            Assert.Equal(new uint[] { 0, 0, 1, 3, 2, 2 }, flags);
        }

        [Fact]
        public async Task AnotherWindowInFront_StopsWithNothingSent()
        {
            SetForegroundWindow(new IntPtr(0x777));
            var result = await Run(EdiusTaskBuilder.Single(EdiusCommands.Undo, "Undo", false));
            Assert.Equal(RunOutcome.Stopped, result.Outcome);
            Assert.Contains("another window", result.Message);
            Assert.Empty(Events().Vks);
        }

        [Fact]
        public async Task HeldCtrl_FailsTheRun()
        {
            // One Ctrl key-down event (INPUT_KEYBOARD, VK_CONTROL), as a hand on the keyboard gives.
            var input = new byte[Marshal.SizeOf<IntPtr>() == 8 ? 40 : 28];
            input[0] = 1;
            input[IntPtr.Size] = 0x11;
            Assert.Equal(1u, SendInput(1, input, input.Length));

            var result = await Run(EdiusTaskBuilder.Single(EdiusCommands.Undo, "Undo", false));
            Assert.Equal(RunOutcome.Failed, result.Outcome);
            Assert.Contains("held down", result.Message);
            Assert.Equal(0, result.KeystrokesSent);
        }

        [Fact]
        public async Task CommandWithoutShortcut_FailsBeforeAnyKey()
        {
            var plan = EdiusTaskBuilder.AutoCut(false, 3, false, 0, 0, 1, false, 25, false, 0);
            // FreezeFrameSetup has no default shortcut. The run fails before any key, even though
            // the earlier steps have shortcuts.
            plan.Add(AutomationStep.Command(EdiusCommands.FreezeFrameSetup));
            var result = await Run(plan);
            Assert.Equal(RunOutcome.Failed, result.Outcome);
            Assert.Contains(EdiusCommands.FreezeFrameSetup, result.Message);
            Assert.Empty(Events().Vks);
        }

        [Fact]
        public async Task BusyEngine_RefusesASecondRun_AndStopEndsTheFirst()
        {
            // Not awaited. 20 cuts of 50 frames with a 5 ms delay last long enough for the second
            // run to find the engine busy.
            var first = Run(EdiusTaskBuilder.AutoCut(false, 50, false, 0, 0, 20, false, 25, false, 0), repeatDelayMs: 5);
            var second = await Run(EdiusTaskBuilder.Single(EdiusCommands.Undo, "Undo", false));
            Assert.Equal(RunOutcome.Failed, second.Outcome);
            Assert.Contains("already running", second.Message);

            while (Events().Vks.Length == 0) await Task.Delay(10);
            _engine.Stop();
            var result = await first;
            Assert.Equal(RunOutcome.Stopped, result.Outcome);
            Assert.InRange(result.KeystrokesSent, 1, result.KeystrokesPlanned - 1);
            Assert.False(_engine.IsBusy);
        }
    }

    public class DetectTests
    {
        [Fact]
        public void Detect_FindsTheEditorProcess_AndNotOnceItHasEnded()
        {
            var editor = new EdiusIntegration();
            EditorStatus status;
            using (var process = new EditorProcess())
            {
                status = editor.Detect();
                Assert.True(status.IsRunning);
                Assert.Equal(process.Process.Id, status.ProcessId);
                Assert.Equal("EDIUS", status.ProcessName);
                Assert.NotNull(status.Note);
            }
            Assert.False(editor.Detect().IsRunning);
            string reason;
            // The status still holds the ended process's id, so the check must report that it
            // exited.
            Assert.False(editor.IsTargetForeground(status, out reason));
            Assert.Contains("exited", reason);
        }
    }
}
