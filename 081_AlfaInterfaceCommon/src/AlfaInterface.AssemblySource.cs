namespace AlfaInterfaceCommon
{
    public abstract partial class AlfaInterface
    {
        /// <summary>
        /// Set by the consoles that want the solution assemblies read from the database instead
        /// of from files beside the program (098 always, 044 unless -debug). Nothing reads it:
        /// the model source has no setting for it any more (AlfaModelSource.ReadAssembliesFromDatabase
        /// is read by no code), so the assemblies are found as the assembly manager finds them.
        /// </summary>
        protected bool bReadAssembliesFromDB = false;
    }
}
