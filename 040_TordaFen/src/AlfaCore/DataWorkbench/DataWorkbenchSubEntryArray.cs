/*
 * Plain data holders: a list type, and an entry that records a level, its own, parent and
 * visible-parent references with their class stereotype names, the parent property name and
 * whether it is shown. References default to AlfaReference.Empty, strings to empty text and
 * Visualize to true.
 */
using System.Collections.Generic;
using QuanoLix;

namespace AlfaCore.DataWorkbench
{
    public class DataWorkbenchSubEntryArray : List<DataWorkbenchSubEntry>
    {

    }

    public class DataWorkbenchSubEntry
    {
        public int Level { get; set; }
        public AlfaReference ParentReference { get; set; } = AlfaReference.Empty;
        public AlfaReference VisibleParentReference { get; set; } = AlfaReference.Empty; // povie, ktory z parnetov je zobrazeny, ak existuje neviditelny parent
        public AlfaReference Reference { get; set; } = AlfaReference.Empty;
        public bool Visualize { get; set; } = true;

        public string ClassStereotypeName { get; set; } = "";
        public string ParentClassStereotypeName { get; set; } = "";
        public string VisibleParentClassStereotypeName { get; set; } = "";

        public string ParentPropertyName { get; set; } = "";
    }
}
