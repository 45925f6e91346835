/*
 * Adjusts a ButtonConfig in place for a context; OperationClassName names the class operation it
 * applies to.
 */
using QuanoLix;

namespace PrideRen
{
    public interface IClassOperationButtonConfigCustomizer
    {
        void Customize(ButtonFactoryContext context, ButtonConfig buttonConfig);
        string OperationClassName { get; }
    }
}
