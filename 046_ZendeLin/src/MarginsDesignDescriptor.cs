/*
 * Pairs a five-field margins template with a descriptor that wraps a MarginsDesign object. The
 * descriptor disables every margin member as soon as it is built, so the grid shows the values but
 * does not let them be changed.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class MarginsDesignTemplate
    {

        /// <summary>
        /// Same "type,assembly" format that the other descriptors build with reflection, here fixed
        /// as a constant.
        /// </summary>
        public const string TemplateReference = "ZendeLin.MarginsDesignTemplate,ZendeLin";

        [AlfaDMember("All", "All")]
        public int All;

        [AlfaDMember("Left", "Left")]
        public int Left;

        [AlfaDMember("Top", "Top")]
        public int Top;

        [AlfaDMember("Right", "Right")]
        public int Right;

        [AlfaDMember("Bottom", "Bottom")]
        public int Bottom;

    }

    public class MarginsDesignDescriptor : AlfaObjDescriptor
    {

        public MarginsDesignDescriptor(IAlfaPropertyGrid aGrid, MarginsDesign aStyle, AlfaObjDescriptor aParent) :
            base(aGrid, aStyle, "Control Style Descriptor", MarginsDesignTemplate.TemplateReference, aParent)
        {
            // One false flag disables All, Left, Top, Right and Bottom alike.
            bool b = false;
            SetMemberEnabled("All", b);
            SetMemberEnabled("Left", b);
            SetMemberEnabled("Top", b);
            SetMemberEnabled("Right", b);
            SetMemberEnabled("Bottom", b);
        }
    }
}
