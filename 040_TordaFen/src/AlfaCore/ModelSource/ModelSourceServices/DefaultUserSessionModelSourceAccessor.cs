/*
 * Holds the user session model source as a plain settable property.
 */
namespace AlfaCore.ModelSource.ModelSourceServices
{
    internal class DefaultUserSessionModelSourceAccessor : IUserSessionModelSourceAccessor
    {
        public AlfaModelSource UserModelSource { get ; set ; }
    }
}
