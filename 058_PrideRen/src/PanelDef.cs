using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Definition of a Panel control built in code (side panels, dialogs). Besides the common
    /// control settings it says whether its children are stacked and whether it gets horizontal
    /// padding.
    /// </summary>
    public class PanelDef : AlfaControlDef
    {
        public PanelDef()
        {
            Type = "Panel";
        }

        /// <summary>
        /// True: the children are stacked. False: they are never stacked. Null (the default):
        /// the layout of the view decides.
        /// </summary>
        public bool? StackedLayout { get; set; }

        /// <summary>
        /// A stacked panel gets horizontal padding when this is set (panels docked left or right
        /// always get it).
        /// </summary>
        public bool HorizontalPadding { get; set; }

        /// <summary>
        /// True when the definition is a PanelDef whose StackedLayout is set to true.
        /// </summary>
        public static bool IsStackedLayoutFlagSet(AlfaControlDef aDef)
        {
            return aDef is PanelDef panelDef && panelDef.StackedLayout == true;
        }

        /// <summary>
        /// True when the definition is a PanelDef whose StackedLayout is set to false, i.e.
        /// stacking is ruled out explicitly; false for other definitions and for an unset flag.
        /// </summary>
        public static bool IsStackedLayoutFlagNotSet(AlfaControlDef aDef)
        {
            return aDef is PanelDef panelDef && panelDef.StackedLayout == false;
        }
    }
}
