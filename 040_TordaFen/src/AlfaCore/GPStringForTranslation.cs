namespace AlfaCore
{
    /// <summary>
    /// One text of a guide pages project to be translated, with the context it is found in
    /// (GPProject.GetStringsForTranslationWithContext). ContextType and ContextName are the two
    /// parts of the context the translation scanner records ("type:name").
    /// </summary>
    public class GPStringForTranslation
    {
        public GPStringForTranslation(string aContextType, string aContextName, string aText, VocEntryTechInfo anEntryTechInfo)
        {
            ContextType = aContextType;
            ContextName = aContextName;
            Text = aText;
            EntryTechInfo = anEntryTechInfo;
        }

        /// <summary>
        /// The project context and the path of the owning nodes, ending with the type of the node
        /// holding the text (e.g. "GPProject:Main.GPStartPage:Home.GPTopMenuItem").
        /// </summary>
        public string ContextType { get; private set; }

        /// <summary>
        /// The name of the node holding the text.
        /// </summary>
        public string ContextName { get; private set; }

        public string Text { get; private set; }

        /// <summary>
        /// What kind of guide pages text it is (header, link text, tooltip ...).
        /// </summary>
        public VocEntryTechInfo EntryTechInfo { get; private set; }
    }
}
