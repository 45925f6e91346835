using System;
using QuanoLix;

namespace ZendeLin
{
    /// <summary>
    /// An entry of an object cockpit. The cockpit keeps its entries in its AlfaViewEntryArray; an
    /// entry dropped onto a cockpit is wrapped in this type so that the designers can tell cockpit
    /// entries from the plain view entries (they test this type ahead of AlfaViewEntry).
    /// </summary>
    public class AlfaObjectCockpitViewEntry : AlfaViewEntry
    {
        public AlfaObjectCockpitViewEntry()
        {
        }

        /// <summary>
        /// Copies the source entry (as AlfaViewEntry copies it, through its XML).
        /// </summary>
        public AlfaObjectCockpitViewEntry(AlfaViewEntry srcEntry) : base(srcEntry)
        {
        }
    }
}
