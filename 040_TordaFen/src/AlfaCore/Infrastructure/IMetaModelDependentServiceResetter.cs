/*
 * Contract for resetting a service that depends on the metamodel.
 */
namespace AlfaCore.Infrastructure
{
    public interface IMetaModelDependentServiceResetter
    {
        void Reset();
    }
}
