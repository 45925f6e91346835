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
    }
}
