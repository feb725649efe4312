// Turns each tool page's values into a plan of EDIUS commands.
using System;
using System.Globalization;

namespace FXAutoCutPro.Integrations.Edius;

using FXAutoCutPro.Core;

/// <summary>
/// Every plan gets a label step and a "#unit" step per cut, clip or transition, so the run bar
/// shows where it is. Values that can't make a plan throw ArgumentException with a message the
/// pages show as it is.
/// </summary>
public static class EdiusTaskBuilder
{
    /// <summary>
    /// Seconds times fps rounded to whole frames, or the value itself rounded as frames.
    /// </summary>
    public static int ToFrames(double value, bool unitSeconds, double fps)
        => (int)Math.Round(unitSeconds ? value * fps : value, MidpointRounding.AwayFromZero);

    public static AutomationPlan AutoCut(bool unitSeconds, double interval, bool random, double min, double max,
        int count, bool allTracks, double fps, bool useTenFrameJumps, int seed)
    {
        var plan = new AutomationPlan("Auto Cut") { Units = count };
        int fixedFrames = 0, lo = 0, hi = 0;
        if (random)
        {
            lo = ToFrames(min, unitSeconds, fps);
            hi = ToFrames(max, unitSeconds, fps);
            if (lo < 1) throw new ArgumentException("The Minimum piece is under one frame. Enter a larger Minimum.");
            if (lo > hi) throw new ArgumentException("The Minimum (" + lo + " frames) is above the Maximum (" + hi + " frames). Enter a Maximum at least as long as the Minimum.");
            plan.SettingsSummary.Add("Interval: random, " + lo + "–" + hi + " frames per piece");
        }
        else
        {
            fixedFrames = ToFrames(interval, unitSeconds, fps);
            if (fixedFrames < 1) throw new ArgumentException("Each piece is under one frame. Enter a longer interval.");
            plan.SettingsSummary.Add("Interval: every " + fixedFrames + " frames (" + Seconds(fixedFrames, fps) + " s)");
        }
        plan.SettingsSummary.Add("Cuts: " + count + " · " + (allTracks ? "all tracks" : "selected tracks"));
        plan.SettingsSummary.Add("Frame rate: " + fps.ToString("0.###", CultureInfo.InvariantCulture) + " fps" + (useTenFrameJumps ? " · 10-frame jumps" : ""));
        plan.Preconditions.Add("Place the EDIUS timeline cursor where the first piece starts.");
        plan.Preconditions.Add(allTracks ? "Every track is cut." : "Select the tracks to cut in EDIUS.");

        var rng = new Random(seed);
        var cut = allTracks ? EdiusCommands.AddCutAll : EdiusCommands.AddCutSelected;
        for (var i = 1; i <= count; i++)
        {
            plan.Add(AutomationStep.Progress("Cut " + i + " of " + count));
            Move(plan, random ? rng.Next(lo, hi + 1) : fixedFrames, true, useTenFrameJumps);
            plan.Add(AutomationStep.Command(cut));
            plan.Add(AutomationStep.Progress("#unit"));
        }
        return plan;
    }

    /// <summary>
    /// The cursor starts on the In point of the first clip. Ripple Trim leaves the cursor on the
    /// next clip's start; plain Trim leaves a gap, so a Next Edit Point crosses it.
    /// </summary>
    public static AutomationPlan JerkRemove(bool outOnly, int frames, int clipCount, bool ripple, bool useTenFrameJumps, double fps)
    {
        if (frames < 1) throw new ArgumentException("Enter at least one frame to remove.");
        var plan = new AutomationPlan(outOnly ? "Clip Out Cut" : "Clip In/Out Cut") { Units = clipCount };
        plan.SettingsSummary.Add("Removes " + frames + " frames (" + Seconds(frames, fps) + " s) from " + (outOnly ? "the end" : "the start and the end") + " of each clip");
        plan.SettingsSummary.Add("Clips: " + clipCount + " · " + (ripple ? "ripple trim, following clips move left" : "trim, gaps are left"));
        plan.Preconditions.Add("Place the EDIUS cursor exactly on the In point of the first clip.");
        plan.Preconditions.Add("Select only that clip's track.");
        plan.Preconditions.Add("Every clip must be longer than " + (outOnly ? frames : frames * 2) + " frames.");

        var trimIn = ripple ? EdiusCommands.RippleTrimIn : EdiusCommands.TrimIn;
        var trimOut = ripple ? EdiusCommands.RippleTrimOut : EdiusCommands.TrimOut;
        for (var i = 1; i <= clipCount; i++)
        {
            plan.Add(AutomationStep.Progress("Clip " + i + " of " + clipCount));
            if (!outOnly)
            {
                Move(plan, frames, true, useTenFrameJumps);
                plan.Add(AutomationStep.Command(trimIn));
            }
            plan.Add(AutomationStep.Command(EdiusCommands.NextEditPoint));
            Move(plan, frames, false, useTenFrameJumps);
            plan.Add(AutomationStep.Command(trimOut));
            if (!ripple && i < clipCount) plan.Add(AutomationStep.Command(EdiusCommands.NextEditPoint));
            plan.Add(AutomationStep.Progress("#unit"));
        }
        return plan;
    }

    /// <summary>
    /// duration is the label TransitionPage stores: "Default", "1s" to "5s" or "Random".
    /// </summary>
    public static AutomationPlan AutoTransition(int count, string duration, int seed)
    {
        string fixedId = duration switch
        {
            "Default" => EdiusCommands.DefaultTransition,
            "1s" => EdiusCommands.Transition1s,
            "2s" => EdiusCommands.Transition2s,
            "3s" => EdiusCommands.Transition3s,
            "4s" => EdiusCommands.Transition4s,
            "5s" => EdiusCommands.Transition5s,
            "Random" => null,
            _ => throw new ArgumentException("Unknown transition length '" + duration + "'. Choose Default, 1 s to 5 s or Random."),
        };
        var plan = new AutomationPlan("Auto Transition") { Units = count };
        plan.SettingsSummary.Add("Edit points: " + count);
        plan.SettingsSummary.Add("Length: " + (duration == "Default" ? "the EDIUS default" : duration == "Random" ? "random, 1–5 s each" : duration));
        plan.Preconditions.Add("Place the EDIUS timeline cursor before the first edit point.");
        plan.Preconditions.Add("Mark the transition to use as Default in the EDIUS Effect palette.");

        var rng = new Random(seed);
        string[] bySeconds = [EdiusCommands.Transition1s, EdiusCommands.Transition2s, EdiusCommands.Transition3s, EdiusCommands.Transition4s, EdiusCommands.Transition5s];
        for (var i = 1; i <= count; i++)
        {
            plan.Add(AutomationStep.Progress("Transition " + i + " of " + count));
            plan.Add(AutomationStep.Command(EdiusCommands.NextEditPoint));
            plan.Add(AutomationStep.Command(fixedId ?? bySeconds[rng.Next(bySeconds.Length)]));
            plan.Add(AutomationStep.Progress("#unit"));
        }
        return plan;
    }

    public static AutomationPlan Single(string commandId, string name, bool confirm)
    {
        var plan = new AutomationPlan(name) { Units = 1, RequiresConfirmation = confirm };
        plan.Add(AutomationStep.Progress(name));
        plan.Add(AutomationStep.Command(commandId));
        plan.Add(AutomationStep.Progress("#unit"));
        return plan;
    }

    /// <summary>
    /// With ten-frame jumps, one 10-frame command per whole ten and single frames for the rest:
    /// 23 frames forward is Forward 10 Frames ×2, then Next Frame ×3.
    /// </summary>
    private static void Move(AutomationPlan plan, int frames, bool forward, bool useTenFrameJumps)
    {
        var tens = useTenFrameJumps ? frames / 10 : 0;
        var ones = frames - tens * 10;
        if (tens > 0) plan.Add(AutomationStep.Command(forward ? EdiusCommands.Next10Frames : EdiusCommands.Prev10Frames, tens));
        if (ones > 0) plan.Add(AutomationStep.Command(forward ? EdiusCommands.NextFrame : EdiusCommands.PrevFrame, ones));
    }

    private static string Seconds(int frames, double fps) => (frames / fps).ToString("0.00", CultureInfo.InvariantCulture);
}
