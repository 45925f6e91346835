namespace TordaFen.ModelSource.ModelSourceServices
{
    /// <summary>
    /// Settable holder for the administrative model source; it stays null until assigned.
    /// </summary>
    public class AdministrativeModelSourceAccessorImpl : IAdministrativeModelSourceAccessor
    {
        public TorlafenModelSource AdministrativeModelSource { get; set; }
    }
}
