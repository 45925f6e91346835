/*
 * Holds the administrative model source as a readable and writable property.
 */
namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IAdministrativeModelSourceAccessor
    {
        AlfaModelSource AdministrativeModelSource { get;set;}
    }
}
