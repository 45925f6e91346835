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
        /// The entries a collection editor offers for reordering: those the designers show (hidden
        /// entries get no designer node), in their order.
        /// </summary>
        public AlfaViewEntryArray GetForReorder()
        {
            return new AlfaViewEntryArray(FindAll(e => e.Visibility != Visibility.Hidden));
        }

        /// <summary>
        /// Puts the entries of aReordered, in their new order, into the places those entries held;
        /// the entries that were not offered for reordering keep their places.
        /// </summary>
        public void SetFromReorder(AlfaViewEntryArray aReordered)
        {
            List<int> places = new List<int>();
            for (int i = 0; i < Count; i++)
            {
                if (aReordered.Contains(this[i]))
                    places.Add(i);
            }
            for (int k = 0; k < places.Count && k < aReordered.Count; k++)
                this[places[k]] = aReordered[k];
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
