/*
 * Holds the user session's model source as a readable and writable property.
 */
namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IUserSessionModelSourceAccessor
    {
        AlfaModelSource UserModelSource { get;set;}
    }
}
