/*
 * Declares a factory that builds an expand designer view definition from a model source and
 * designer type.
 */
using AlfaCore;
using AlfaCore.Design;
using static AlfaCore.Design.ExpandModule;

namespace PrideRen.Expand
{
    public interface IExpandDesignerFactory
    {
        ExpandDesignerViewDef CreateViewDef(AlfaModelSource ms, Designers designerType);
    }
}
