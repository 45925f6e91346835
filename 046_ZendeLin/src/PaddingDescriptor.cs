using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{
    [TorlafenClass("TorlafenDesignTemplate")]
    public class PaddingTemplate
    {
        /// <summary>
        /// RescanAfterChange is set on each side because changing All can alter what the other
        /// sides display.
        /// </summary>
        [TorlafenDMember("All", nameof(TorlafenPadding.All), RescanAfterChange = true)]
        public int all;
        [TorlafenDMember("Bottom", nameof(TorlafenPadding.Bottom), RescanAfterChange = true)]
        public int bottom;
        [TorlafenDMember("Left", nameof(TorlafenPadding.Left), RescanAfterChange = true)]
        public int left;
        [TorlafenDMember("Right", nameof(TorlafenPadding.Right), RescanAfterChange = true)]
        public int right;
        [TorlafenDMember("Top", nameof(TorlafenPadding.Top), RescanAfterChange = true)]
        public int top;
    }

    public class PaddingDescriptor : TorlafenObjDescriptor
    {
        public PaddingDescriptor(ITorlafenPropertyGrid aGrid, TorlafenPadding aStyle,
            TorlafenObjDescriptor aParent)
            : base(aGrid, aStyle, "Control Style Descriptor",
                  "ZendeLin.PaddingTemplate,ZendeLin", aParent)
        {
            // All five padding members are disabled together, so the padding is shown in the grid
            // but cannot be edited through this descriptor.
            bool bShowMode = false;

            SetMemberEnabled(nameof(TorlafenPadding.All), bShowMode);
            SetMemberEnabled(nameof(TorlafenPadding.Left), bShowMode);
            SetMemberEnabled(nameof(TorlafenPadding.Right), bShowMode);
            SetMemberEnabled(nameof(TorlafenPadding.Top), bShowMode);
            SetMemberEnabled(nameof(TorlafenPadding.Bottom), bShowMode);
        }
    }
}
