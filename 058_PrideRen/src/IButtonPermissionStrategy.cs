/*
 * Strategy that decides from a ButtonFactoryContext whether the button operation named by
 * OperationType is allowed.
 */
using QuanoLix;

namespace PrideRen
{
    public interface IButtonPermissionStrategy
    {
        bool IsAllowed(ButtonFactoryContext context);
        ButtonOperation OperationType { get; }
    }
}
