/*
 * Template with two nested font styles, normal and mouse-over; both are laid out by
 * GSFontStyleTemplate, which is named as a "type,assembly" string.
 */
using QuanoLix;
using static QuanoLix.AlfaGuiScheme;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class GSDynamicFontStyleTemplate
    {
        [AlfaDMember("Font Style", "Style",        
        DesignTemplate = "ZendeLin.GSFontStyleTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
        public GSFontStyle style;

        [AlfaDMember("Mouse-Over Font Style", "MouseOverStyle",
        DesignTemplate = "ZendeLin.GSFontStyleTemplate,ZendeLin", EditInExpand = ExpandEditModes.ReadOnly)]
        public GSFontStyle mouseOverStyle;
    }
}
