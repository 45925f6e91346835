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

        /// <summary>True when an entry of the given type and name is in the array.</summary>
        public bool Contains(AlfaViewEntry.Types aType, string aName)
        {
            return IndexOf(aType, aName) != -1;
        }

        /// <summary>Removes the first entry of the given type and name; false when there is none.</summary>
        public bool Remove(AlfaViewEntry.Types aType, string aName)
        {
            int index = IndexOf(aType, aName);
            if (index == -1)
                return false;
            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// The prefix followed by the first number from 1 that no entry of the given type has as
        /// its name ("Page1", "Page2" ...).
        /// </summary>
        public string GetUniqueName(AlfaViewEntry.Types aType, string aPrefix)
        {
            int i = 1;
            while (Contains(aType, aPrefix + i))
                i++;
            return aPrefix + i;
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
