using QuanoLix;
using TorlafenCore;
using TorlafenCore.Scripting;
using TorlafenCore.Xml;
using PrideRen;

namespace ZendeLin
{
    [TorlafenClass("TorlafenDesignTemplate")]
    public class MarginsDesignTemplate
    {

        /// <summary>
        /// Shared reference string, also passed to this descriptor's base, so the template name and
        /// assembly must match it.
        /// </summary>
        public const string TemplateReference = "ZendeLin.MarginsDesignTemplate,ZendeLin";

        [TorlafenDMember("All", "All")]
        public int All;

        [TorlafenDMember("Left", "Left")]
        public int Left;

        [TorlafenDMember("Top", "Top")]
        public int Top;

        [TorlafenDMember("Right", "Right")]
        public int Right;

        [TorlafenDMember("Bottom", "Bottom")]
        public int Bottom;

    }

    public class MarginsDesignDescriptor : TorlafenObjDescriptor
    {

        public MarginsDesignDescriptor(ITorlafenPropertyGrid aGrid, MarginsDesign aStyle, TorlafenObjDescriptor aParent) :
            base(aGrid, aStyle, "Control Style Descriptor", MarginsDesignTemplate.TemplateReference, aParent)
        {
            // Every margin field is added but locked, so margins are shown read-only in this grid.
            bool b = false;
            SetMemberEnabled("All", b);
            SetMemberEnabled("Left", b);
            SetMemberEnabled("Top", b);
            SetMemberEnabled("Right", b);
            SetMemberEnabled("Bottom", b);
        }
    }
}
