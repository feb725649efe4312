namespace FXAutoCutPro.Core
{
    /// <summary>
    /// One editor command as EdiusCommands lists it. DefaultShortcut is the factory key in
    /// KeyChord text, or "" when the editor has none.
    /// </summary>
    public sealed class CommandDefinition
    {
        public CommandDefinition(string id, string name, CommandGroup group, string defaultShortcut,
            bool verifiedDefault, string editorMenuPath, string note)
        {
            Id = id;
            Name = name;
            Group = group;
            DefaultShortcut = defaultShortcut;
            VerifiedDefault = verifiedDefault;
            EditorMenuPath = editorMenuPath;
            Note = note;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public CommandGroup Group { get; private set; }
        public string DefaultShortcut { get; private set; }
        /// <summary>
        /// False where the factory default could not be confirmed for every editor version.
        /// </summary>
        public bool VerifiedDefault { get; private set; }
        public string EditorMenuPath { get; private set; }
        public string Note { get; private set; }
    }
}
