using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ZendeLin
{
    /// <summary>
    /// Property descriptor for one entry of an object cockpit. The grid shows the members of
    /// AlfaObjectCockpitViewEntryTemplate (view, row and column span, zoom factor).
    /// </summary>
    public class AlfaObjectCockpitViewEntryDescriptor : AlfaObjDescriptor
    {
        private AlfaObjectViewDef ovDef;
        private AlfaObjectCockpitDef cockpitDef;

        /// <summary>
        /// aDef is the object view (content area) and aCockpitDef the cockpit that hold the entry.
        /// </summary>
        public AlfaObjectCockpitViewEntryDescriptor(IAlfaPropertyGrid aGrid, AlfaObjectViewDef aDef, AlfaObjectCockpitDef aCockpitDef, AlfaObjectCockpitViewEntry anEntry)
            : base(aGrid, anEntry, "Briritor Cockpit View Entry", "ZendeLin.AlfaObjectCockpitViewEntryTemplate,ZendeLin")
        {
            ovDef = aDef;
            cockpitDef = aCockpitDef;
        }
    }
}
