using TorlafenCore;
using TorlafenCore.Design;
using TorlafenCore.Design.ExpandModule;

namespace PrideRen.Expand
{
    /// <summary>
    /// Builds the designer view definition for a model source and a designer type.
    /// </summary>
    public interface IExpandDesignerFactory
    {
        ExpandDesignerViewDef CreateViewDef(TorlafenModelSource ms, Designers designerType);
    }
}
