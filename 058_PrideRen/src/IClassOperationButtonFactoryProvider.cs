/*
 * Maps a button operation type to the factory that builds its button.
 */
using QuanoLix;

namespace PrideRen
{
    public interface IClassOperationButtonFactoryProvider
    {
        IClassOperationButtonFactory CreateClassOperationButtonFactory(ButtonOperation buttonOperationType);
    }
}
