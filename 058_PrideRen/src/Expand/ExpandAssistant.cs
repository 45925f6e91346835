using TorlafenCore.Design;
using QuanoLix;
using TorlafenCore;

namespace PrideRen.Expand
{
    public class ExpandAssistant: IExpandDesigner
    {
        /// <summary>
        /// Both properties have getters only and are never assigned, so they stay at their default
        /// values.
        /// </summary>
        public TorlafenModelSource MS { get; }
        public TorlafenCore.Design.ExpandModule.Designers DesignerType { get; }
    }
}
