using System;
using System.Collections.Generic;

namespace QuanoLix
{
    public partial class AlfaViewEntryArray
    {
        /// <summary>
        /// Creates a workspace entry with the given name, appends it and returns it.
        /// </summary>
        public AlfaViewEntry AddWorkspace(string aName)
        {
            return AddEntry(aName, AlfaViewEntry.Types.Workspace);
        }

        /// <summary>
        /// Creates a graphic view entry with the given name, appends it and returns it.
        /// </summary>
        public AlfaViewEntry AddGraphicView(string aName)
        {
            return AddEntry(aName, AlfaViewEntry.Types.GraphicView);
        }

        /// <summary>
        /// Appends the entry unless an entry of its type and name is already in the array.
        /// </summary>
        public void Adjoin(AlfaViewEntry anEntry)
        {
            if (IndexOf(anEntry.Type, anEntry.Name) < 0)
                Add(anEntry);
        }

        /// <summary>
        /// Appends each entry that is not in the array yet (by type and name).
        /// </summary>
        public void Adjoin(IEnumerable<AlfaViewEntry> anEntries)
        {
            foreach (AlfaViewEntry entry in anEntries)
                Adjoin(entry);
        }
    }
}
