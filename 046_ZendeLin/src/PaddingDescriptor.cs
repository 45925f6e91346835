/*
 * Maps the padding values All, Bottom, Left, Right and Top to grid rows, each of which rescans the
 * grid after a change. It also builds a child descriptor for a padding object under a parent
 * descriptor.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class PaddingTemplate
    {
        [AlfaDMember("All", nameof(AlfaPadding.All), RescanAfterChange = true)]
        public int all;
        [AlfaDMember("Bottom", nameof(AlfaPadding.Bottom), RescanAfterChange = true)]
        public int bottom;
        [AlfaDMember("Left", nameof(AlfaPadding.Left), RescanAfterChange = true)]
        public int left;
        [AlfaDMember("Right", nameof(AlfaPadding.Right), RescanAfterChange = true)]
        public int right;
        [AlfaDMember("Top", nameof(AlfaPadding.Top), RescanAfterChange = true)]
        public int top;
    }

    public class PaddingDescriptor : AlfaObjDescriptor
    {
        public PaddingDescriptor(IAlfaPropertyGrid aGrid, AlfaPadding aStyle,
            AlfaObjDescriptor aParent)
            : base(aGrid, aStyle, "Control Style Descriptor",
                  "ZendeLin.PaddingTemplate,ZendeLin", aParent)
        {
            // The flag is false and each of the five members receives it, so all padding rows are
            // created disabled and are shown without being editable in this grid.
            bool bShowMode = false;

            SetMemberEnabled(nameof(AlfaPadding.All), bShowMode);
            SetMemberEnabled(nameof(AlfaPadding.Left), bShowMode);
            SetMemberEnabled(nameof(AlfaPadding.Right), bShowMode);
            SetMemberEnabled(nameof(AlfaPadding.Top), bShowMode);
            SetMemberEnabled(nameof(AlfaPadding.Bottom), bShowMode);
        }
    }
}
