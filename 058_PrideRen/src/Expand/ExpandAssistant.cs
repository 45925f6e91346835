/*
 * Satisfies IExpandDesigner through two get-only properties, exposing a model source and a
 * designer type.
 */
using AlfaCore.Design;
using QuanoLix;
using AlfaCore;

namespace PrideRen.Expand
{
    public class ExpandAssistant: IExpandDesigner
    {
        public AlfaModelSource MS { get; }
        public AlfaCore.Design.ExpandModule.Designers DesignerType { get; }
    }
}
