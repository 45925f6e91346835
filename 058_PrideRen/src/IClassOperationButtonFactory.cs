/*
 * Builds the AlfaButton for the button operation named by OperationType, using a context.
 */
using QuanoLix;

namespace PrideRen
{
    public interface IClassOperationButtonFactory
    {
        AlfaButton Create(ButtonFactoryContext context);
        ButtonOperation OperationType { get; }
    }
}
