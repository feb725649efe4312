/*
 * Categories for commands, with fixed numeric values 0 to 7.
 */
namespace FXAutoCutPro.Core
{
    public enum CommandGroup
    {
        Navigation = 0,
        Editing = 1,
        Transition = 2,
        Clip = 3,
        Playback = 4,
        Project = 5,
        Layout = 6,
        Export = 7
    }
}
