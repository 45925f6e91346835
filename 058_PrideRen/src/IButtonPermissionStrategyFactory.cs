/*
 * Returns the permission strategy to use for a given button operation type.
 */
using QuanoLix;

namespace PrideRen
{
    public interface IButtonPermissionStrategyFactory
    {
        IButtonPermissionStrategy CreateButtonPermissionStrategy(ButtonOperation buttonOperationType);
    }
}
