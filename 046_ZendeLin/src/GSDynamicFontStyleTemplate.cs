using QuanoLix;
using QuanoLix.TorlafenGuiScheme;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Design template that pairs a normal and a mouse-over font style, both edited through
    /// GSFontStyleTemplate.
    /// </summary>
    [TorlafenClass("TorlafenDesignTemplate")]
    public class GSDynamicFontStyleTemplate
    {
        /// <summary>
        /// The DesignTemplate string is resolved by name, so renaming GSFontStyleTemplate or its
        /// assembly breaks this editor.
        /// </summary>
        [TorlafenDMember("Font Style", "Style",        
        DesignTemplate = "ZendeLin.GSFontStyleTemplate,ZendeLin", EditInExpand = ExpandEditModes.No)]
        public GSFontStyle style;

        [TorlafenDMember("Mouse-Over Font Style", "MouseOverStyle",
        DesignTemplate = "ZendeLin.GSFontStyleTemplate,ZendeLin", EditInExpand = ExpandEditModes.No)]
        public GSFontStyle mouseOverStyle;
    }
}
