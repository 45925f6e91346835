using QuanoLix;
using PrideRen;

namespace AlfaCore.Events
{
    /// <summary>
    /// Property sheet base of the AEMF event templates: the grid shows the members of the design
    /// template named by aTemplType (an EventDesignTemplate) on the given event template.
    /// </summary>
    public class EventDesignDescriptor : AlfaObjDescriptor
    {
        public EventDesignDescriptor(IAlfaPropertyGrid aGrid, object anObj, string aName, string aTemplType, bool bShowEventsInDesignLight)
            : this(aGrid, anObj, aName, aTemplType, bShowEventsInDesignLight, null)
        {
        }

        /// <summary>
        /// With a null anInfo the event template itself, when it carries design-light info,
        /// decides what design-light users may change.
        /// </summary>
        public EventDesignDescriptor(IAlfaPropertyGrid aGrid, object anObj, string aName, string aTemplType, bool bShowEventsInDesignLight, IAlfaDesignLightInfo anInfo)
            : base(aGrid, anObj, aName, aTemplType, bShowEventsInDesignLight, anInfo ?? anObj as IAlfaDesignLightInfo)
        {
        }
    }
}
