/*
 * Defines the property-grid layout for the root of the global filter parameters: a default prefix
 * and a custom prefix, held in an abstract template class that is never instantiated. Its
 * descriptor binds a `GlobalFilterParameters` object to that layout.
 */
using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using AlfaCore.GlobalFilterParams;
using PrideRen;

namespace ZendeLin
{
    [AlfaClassAttribute("AlfaDesignTemplate")]
    public abstract class GlobalFilterParamRootDescriptors
    {
        [AlfaDMember("Default Prefix", "defaultPrefix", Description = "", EditInExpand = ExpandEditModes.ReadOnly)]
        public string defaultPrefix;
        
        [AlfaDMember("Custom Prefix", "customPrefix", Description = "", EditInExpand = ExpandEditModes.ReadOnly)]
        public string customPrefix;

        protected GlobalFilterParamRootDescriptors() { }
    }

    public class GlobalFilterParamRoot_Descriptor : AlfaObjDescriptor
    {
        public GlobalFilterParamRoot_Descriptor(IAlfaPropertyGrid aGrid, GlobalFilterParameters aTempLevel1) :
            base(aGrid, aTempLevel1, "Global Filter Parameter base", typeof(GlobalFilterParamRootDescriptors).FullName + ',' + typeof(GlobalFilterParamRootDescriptors).Namespace) { }

        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (string.Equals(md.Name, "customPrefix", StringComparison.OrdinalIgnoreCase))
            {
                string val = (string)aVal;
            }

            // The grid is refreshed on every member change before the base class stores the value.
            grid.Refresh();
            return base.ChangeMember(md, aVal);
        }
    }

}
