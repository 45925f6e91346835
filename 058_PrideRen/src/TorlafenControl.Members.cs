using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// A control is a node of the presentation tree: the view and the pages it sits on are its
    /// parents, and its presentation objects and child controls are its children. Its members
    /// (ActivatorAction among them) stand in TorlafenControl.cs.
    /// </summary>
    public partial class AlfaControl : IPresentationObject, IAlfaStyle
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
    }
}
