using System;
using System.Linq;
using FXAutoCutPro.Core;
using FXAutoCutPro.Integrations.Edius;
using Xunit;

namespace FXAutoCutPro.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Only command steps count; labels are ignored. A repeated step reads as id, "x", then the
        /// count, e.g. "nav.nextFramex3".
        /// </summary>
        private static string Commands(AutomationPlan plan) => string.Join(" ", plan.Steps
            .Where(s => s.Kind == StepKind.Command)
            .Select(s => s.Repeat > 1 ? s.CommandId + "x" + s.Repeat : s.CommandId));

        [Fact]
        public void RandomPlan_OneSeedGivesOnePlan_PiecesWithinMinimumAndMaximum()
        {
            // 0.4 s and 1.2 s at 25 fps: 10 to 30 frames.
            var a = EdiusTaskBuilder.AutoCut(true, 2, true, 0.4, 1.2, 50, false, 25, false, 7);
            // Same seed 7 as above, so both plans must come out identical.
            var b = EdiusTaskBuilder.AutoCut(true, 2, true, 0.4, 1.2, 50, false, 25, false, 7);
            Assert.Equal(Commands(a), Commands(b));
            // Each NextFrame step is one piece's length in frames, and there is one per cut (50).
            var pieces = a.Steps.Where(s => s.CommandId == EdiusCommands.NextFrame).Select(s => s.Repeat).ToList();
            Assert.Equal(50, pieces.Count);
            Assert.All(pieces, n => Assert.InRange(n, 10, 30));
            // More than one length shows the lengths are drawn, not fixed at a bound.
            Assert.True(pieces.Distinct().Count() > 1);

            var t1 = EdiusTaskBuilder.AutoTransition(20, "Random", 3);
            Assert.Equal(Commands(t1), Commands(EdiusTaskBuilder.AutoTransition(20, "Random", 3)));
            Assert.True(t1.DistinctCommandIds.Count() > 2);
        }

        [Fact]
        public void TenFrameJumps_SplitWholeTensFromSingleFrames_BothWays()
        {
            Assert.Equal(23, EdiusTaskBuilder.ToFrames(23.4, false, 25));
            // 0.5 s at 29.97 fps is 14.985 frames, which gives 15.
            Assert.Equal(15, EdiusTaskBuilder.ToFrames(0.5, true, 29.97));

            var cut = EdiusTaskBuilder.AutoCut(false, 23, false, 0, 0, 1, true, 25, true, 0);
            // 23 frames is two ten-frame jumps plus three single frames.
            Assert.Equal("nav.next10Framesx2 nav.nextFramex3 edit.addCutAll", Commands(cut));

            var trim = EdiusTaskBuilder.JerkRemove(true, 20, 1, false, true, 25);
            // 20 frames back is exactly two ten-frame jumps, with no single frames.
            Assert.Equal("nav.nextEditPoint nav.prev10Framesx2 edit.trimOut", Commands(trim));
        }

        [Fact]
        public void Plans_HaveTitleUnitsAndLabelSteps()
        {
            var plan = EdiusTaskBuilder.JerkRemove(false, 5, 3, true, false, 25);

            Assert.Equal("Clip In/Out Cut", plan.Title);
            Assert.Equal(3, plan.Units);
            var labels = plan.Steps.Where(s => s.Kind == StepKind.Progress).Select(s => s.Label).ToList();
            // Each clip has its label, then a "#unit" marker; three clips make 3 units.
            Assert.Equal(new[] { "Clip 1 of 3", "#unit", "Clip 2 of 3", "#unit", "Clip 3 of 3", "#unit" }, labels);
            Assert.NotEmpty(plan.SettingsSummary);
            Assert.NotEmpty(plan.Preconditions);
            Assert.Equal("Clip Out Cut", EdiusTaskBuilder.JerkRemove(true, 5, 3, true, false, 25).Title);
            Assert.False(EdiusTaskBuilder.Single(EdiusCommands.Undo, "Undo", false).RequiresConfirmation);
        }

        [Fact]
        public void ValuesThatCantMakeAPlan_ThrowArgumentException()
        {
            // 0.01 s at 25 fps rounds to no frame at all.
            Assert.Throws<ArgumentException>(() => EdiusTaskBuilder.AutoCut(true, 0.01, false, 0, 0, 5, false, 25, false, 0));
            // A maximum of 10 below a minimum of 30 is refused, and the message must name Maximum.
            var ex = Assert.Throws<ArgumentException>(() => EdiusTaskBuilder.AutoCut(false, 2, true, 30, 10, 5, false, 25, false, 0));
            Assert.Contains("Maximum", ex.Message);
            Assert.Throws<ArgumentException>(() => EdiusTaskBuilder.AutoTransition(5, "7s", 0));
        }

        [Fact]
        public void KeyChord_AcceptsAliasesAndModifiers_RefusesOtherText()
        {
            KeyChord chord;
            Assert.True(KeyChord.TryParse(" control + shift + pgdn ", out chord));
            Assert.Equal("Ctrl+Shift+PageDown", chord.ToString());
            Assert.True(chord.IsExtended);
            Assert.True(KeyChord.TryParse("alt+return", out chord));
            Assert.Equal("Alt+Enter", chord.ToString());
            Assert.False(chord.IsExtended);

            // A lone modifier, an unknown key and Win are all refused.
            foreach (var bad in new[] { "", "Ctrl+", "Win+A", "Ctrl+Foo", "Shift+Ctrl", "+" })
                Assert.False(KeyChord.TryParse(bad, out chord), bad);
            Assert.Null(KeyChord.FromVirtualKey(255, false, false, false));
        }
    }
}
