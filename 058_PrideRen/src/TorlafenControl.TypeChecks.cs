using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// A control is a node of the presentation tree: the view and the pages it sits on are its
    /// parents, and its presentation objects and child controls are its children. Its members
    /// (ActivatorAction among them) stand in TorlafenControl.cs.
    /// </summary>
    public partial class AlfaControl : IPresentationObject, IAlfaStyle, IAlfaControlItem
    {
        /// <summary>
        /// True when the control holds a value: text, a reference, dataset rows or a picture.
        /// </summary>
        public bool IsValueSet()
        {
            return !IsEmpty;
        }

        /// <summary>
        /// True for a multi-line text control (a memo), whose value may hold HTML.
        /// </summary>
        public bool IsMultiLine()
        {
            return Type == AlfaControlDef.MEMO;
        }

        /// <summary>
        /// Control type names as AlfaControl.Type holds them (the string constants of
        /// ControlTypeNames), for callers that compare Type against AlfaControl.ControlTypes.
        /// </summary>
        public static class ControlTypes
        {
            public const string CheckedListBox = ControlTypeNames.CheckedListBox;
        }

        /// <summary>
        /// Control sub-type names as AlfaControl.SubType holds them (the string constants of
        /// ControlSubtypeNames), usable as case labels.
        /// </summary>
        public static class SubTypes
        {
            public const string IconLarge = ControlSubtypeNames.IconLarge;
            public const string IconFree = ControlSubtypeNames.IconFree;
        }
    }
}
