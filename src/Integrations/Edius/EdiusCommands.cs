// EDIUS Shortcut Action registry.
using System.Collections.Generic;

namespace FXAutoCutPro.Integrations.Edius;

using FXAutoCutPro.Core;

/// <summary>
/// Id constants plus the catalog of the editor's commands. The dotted prefix only namespaces an id.
/// Its group is set separately in All, and "nav.selectNextClip" sits in Navigation. Renaming an id
/// string changes what Find matches.
/// </summary>
public static class EdiusCommands
{
    /// <summary>
    /// Ids must stay unique across all groups, because Find returns the first entry with a matching
    /// id.
    /// </summary>
    public const string NextFrame = "nav.nextFrame";
    public const string PrevFrame = "nav.prevFrame";
    public const string Next10Frames = "nav.next10Frames";
    public const string Prev10Frames = "nav.prev10Frames";
    /// <summary>
    /// The editor also accepts Ctrl+Right and Ctrl+Left for these by default, as their notes say.
    /// Only S and A are listed as shortcuts.
    /// </summary>
    public const string NextEditPoint = "nav.nextEditPoint";
    public const string PrevEditPoint = "nav.prevEditPoint";
    public const string TimelineStart = "nav.start";
    public const string TimelineEnd = "nav.end";
    public const string SelectNextClip = "nav.selectNextClip";
    public const string SelectPrevClip = "nav.selectPrevClip";

    public const string AddCutSelected = "edit.addCutSelected";
    public const string AddCutAll = "edit.addCutAll";
    public const string TrimIn = "edit.trimIn";
    public const string TrimOut = "edit.trimOut";
    public const string RippleTrimIn = "edit.rippleTrimIn";
    public const string RippleTrimOut = "edit.rippleTrimOut";
    public const string Delete = "edit.delete";
    public const string RippleDelete = "edit.rippleDelete";
    public const string Undo = "edit.undo";
    public const string Redo = "edit.redo";

    /// <summary>
    /// Transition1s–Transition5s map to Alt+1 through Alt+5. The digit equals the length in
    /// seconds.
    /// </summary>
    public const string DefaultTransition = "fx.defaultTransition";
    public const string Transition1s = "fx.transition1s";
    public const string Transition2s = "fx.transition2s";
    public const string Transition3s = "fx.transition3s";
    public const string Transition4s = "fx.transition4s";
    public const string Transition5s = "fx.transition5s";

    public const string SpeedDialog = "clip.speed";
    /// <summary>
    /// The three freeze-frame commands have an empty default shortcut. Their notes tell the user to
    /// assign one in the editor first.
    /// </summary>
    public const string FreezeFrameSetup = "clip.freezeSetup";
    public const string FreezeFrameAfterCursor = "clip.freezeAfter";
    public const string FreezeFrameBeforeCursor = "clip.freezeBefore";
    public const string CreateStillImage = "clip.stillImage";

    public const string PlayStop = "play.playStop";
    public const string Rewind = "play.rewind";
    public const string FastForward = "play.fastForward";

    public const string NewProject = "project.new";
    public const string OpenProject = "project.open";

    public const string ToggleWindows = "layout.toggleWindows";
    public const string LayoutNormal = "layout.normal";
    /// <summary>
    /// Effect palette and Information also have no factory shortcut.
    /// </summary>
    public const string ShowEffectPalette = "layout.effectPalette";
    public const string ShowInformation = "layout.information";
    public const string NormalMode = "layout.normalMode";
    public const string MultiCamMode = "layout.multicamMode";

    public const string PrintToFile = "export.printToFile";
    /// <summary>
    /// Batch export has no factory shortcut, unlike PrintToFile (F11).
    /// </summary>
    public const string BatchExport = "export.batch";

    /// <summary>
    /// Linear scan over the catalog. It returns null for an unknown id.
    /// </summary>
    public static CommandDefinition? Find(string id)
    {
        foreach (var c in All) if (c.Id == id) return c;
        return null;
    }

    /// <summary>
    /// Built once at type initialization. Each entry lists id, display name, group, default
    /// shortcut, a flag, menu location and note. Shortcuts join modifiers and key with "+", as in
    /// "Shift+Alt+L". Every entry with an empty shortcut passes false for the flag and carries an
    /// assign-first note. Menu locations come either as "Category: Name" or as "Menu &gt; Submenu
    /// &gt; Item".
    /// </summary>
    public static IReadOnlyList<CommandDefinition> All { get; } = new List<CommandDefinition>
    {
        // Navigation
        new(NextFrame, "Next Frame", CommandGroup.Navigation, "Right", true, "Preview: 1 frame forward", ""),
        new(PrevFrame, "Previous Frame", CommandGroup.Navigation, "Left", true, "Preview: 1 frame back", ""),
        new(Next10Frames, "Forward 10 Frames", CommandGroup.Navigation, "Shift+Right", true, "Preview: 10 frames forward", ""),
        new(Prev10Frames, "Back 10 Frames", CommandGroup.Navigation, "Shift+Left", true, "Preview: 10 frames back", ""),
        new(NextEditPoint, "Next Edit Point", CommandGroup.Navigation, "S", true, "Timeline: Next Edit Point",
            "Ctrl+Right also works by default."),
        new(PrevEditPoint, "Previous Edit Point", CommandGroup.Navigation, "A", true, "Timeline: Previous Edit Point",
            "Ctrl+Left also works by default."),
        new(TimelineStart, "Move to Timeline Start", CommandGroup.Navigation, "Home", true, "Timeline: Move to Start", ""),
        new(TimelineEnd, "Move to Timeline End", CommandGroup.Navigation, "End", true, "Timeline: Move Cursor to End of Timeline", ""),
        new(SelectNextClip, "Select Next Clip", CommandGroup.Navigation, "Alt+PageUp", true, "Clip - Select: Select a Clip to Forward", ""),
        new(SelectPrevClip, "Select Previous Clip", CommandGroup.Navigation, "Alt+PageDown", true, "Clip - Select: Select a Clip to Back", ""),

        // Editing
        new(AddCutSelected, "Add Cut Point (Selected Tracks)", CommandGroup.Editing, "C", true, "Clip: Add Cut Point (Selected Tracks)", ""),
        new(AddCutAll, "Add Cut Point (All Tracks)", CommandGroup.Editing, "Shift+C", true, "Clip: Add Cut Point (All Tracks)", ""),
        new(TrimIn, "Trim (In Point)", CommandGroup.Editing, "N", true, "Trim: Trim (In Point)", ""),
        new(TrimOut, "Trim (Out Point)", CommandGroup.Editing, "M", true, "Trim: Trim (Out Point)", ""),
        new(RippleTrimIn, "Ripple Trim (In Point)", CommandGroup.Editing, "Alt+N", true, "Trim: Ripple Trim (In Point)", ""),
        new(RippleTrimOut, "Ripple Trim (Out Point)", CommandGroup.Editing, "Alt+M", true, "Trim: Ripple Trim (Out Point)", ""),
        new(Delete, "Delete Selected Clip", CommandGroup.Editing, "Delete", true, "Clip - Delete: Delete", ""),
        new(RippleDelete, "Ripple Delete Selected Clip", CommandGroup.Editing, "Alt+Delete", true, "Clip - Delete: Ripple Delete", ""),
        new(Undo, "Undo", CommandGroup.Editing, "Ctrl+Z", true, "Edit: Undo", ""),
        new(Redo, "Redo", CommandGroup.Editing, "Ctrl+Y", true, "Edit: Redo", ""),

        // Transitions
        new(DefaultTransition, "Set Default Transition", CommandGroup.Transition, "Ctrl+P", true,
            "Clip: Set Default Transition", "Uses the transition marked as default in the EDIUS Effect palette."),
        new(Transition1s, "Set Transition (1 sec)", CommandGroup.Transition, "Alt+1", true, "Clip: Set Transition (1 sec)", ""),
        new(Transition2s, "Set Transition (2 sec)", CommandGroup.Transition, "Alt+2", true, "Clip: Set Transition (2 sec)", ""),
        new(Transition3s, "Set Transition (3 sec)", CommandGroup.Transition, "Alt+3", true, "Clip: Set Transition (3 sec)", ""),
        new(Transition4s, "Set Transition (4 sec)", CommandGroup.Transition, "Alt+4", true, "Clip: Set Transition (4 sec)", ""),
        new(Transition5s, "Set Transition (5 sec)", CommandGroup.Transition, "Alt+5", true, "Clip: Set Transition (5 sec)", ""),

        // Clip
        new(SpeedDialog, "Speed Settings Dialog", CommandGroup.Clip, "Alt+E", true, "Clip > Time Effect > Speed", ""),
        new(FreezeFrameSetup, "Freeze Frame (Setup)", CommandGroup.Clip, "", false,
            "Clip > Time Effect > Freeze Frame > Setup", "No factory shortcut. Assign one in EDIUS first."),
        new(FreezeFrameAfterCursor, "Freeze Frame (After Cursor)", CommandGroup.Clip, "", false,
            "Clip > Time Effect > Freeze Frame > After Cursor", "No factory shortcut. Assign one in EDIUS first."),
        new(FreezeFrameBeforeCursor, "Freeze Frame (Before Cursor)", CommandGroup.Clip, "", false,
            "Clip > Time Effect > Freeze Frame > Before Cursor", "No factory shortcut. Assign one in EDIUS first."),
        new(CreateStillImage, "Create a Still Image", CommandGroup.Clip, "Ctrl+T", true, "Timeline: Create a Still Image", ""),

        // Playback
        new(PlayStop, "Play / Stop", CommandGroup.Playback, "Space", false, "Preview: Play/Stop", ""),
        new(Rewind, "Rewind (Shuttle Back)", CommandGroup.Playback, "J", false, "Preview: Rewind", ""),
        new(FastForward, "Fast Forward (Shuttle Forward)", CommandGroup.Playback, "L", false, "Preview: Fast Forward", ""),

        // Project
        new(NewProject, "New Project", CommandGroup.Project, "Ctrl+N", false, "File > New > Project", ""),
        new(OpenProject, "Open Project", CommandGroup.Project, "Ctrl+O", false, "File > Open Project", ""),

        // Layout
        new(ToggleWindows, "Show / Hide All Windows", CommandGroup.Layout, "H", true, "View: Toggle Window Display", ""),
        new(LayoutNormal, "Window Layout: Normal", CommandGroup.Layout, "Shift+Alt+L", true, "View: Window Layout Normal", ""),
        new(ShowEffectPalette, "Show Effect Palette", CommandGroup.Layout, "", false,
            "View > Palette > Effect", "No factory shortcut. Assign one in EDIUS first."),
        new(ShowInformation, "Show Information Palette", CommandGroup.Layout, "", false,
            "View > Palette > Information", "No factory shortcut. Assign one in EDIUS first."),
        new(NormalMode, "Normal Mode", CommandGroup.Layout, "F5", true, "Mode: Normal Mode", ""),
        new(MultiCamMode, "Multicam Mode", CommandGroup.Layout, "F8", false, "Mode: Multicam Mode", ""),

        // Export
        new(PrintToFile, "Export: Print to File", CommandGroup.Export, "F11", true, "File > Export > Print to File", ""),
        new(BatchExport, "Export: Batch Export", CommandGroup.Export, "", false,
            "File > Export > Batch Export", "No factory shortcut. Assign one in EDIUS first."),
    };
}
