/*
 * Holds the administrative model source as a plain settable property.
 */
namespace AlfaCore.ModelSource.ModelSourceServices
{
    public class AdministrativeModelSourceAccessorImpl : IAdministrativeModelSourceAccessor
    {
        public AlfaModelSource AdministrativeModelSource { get; set; }
    }
}
