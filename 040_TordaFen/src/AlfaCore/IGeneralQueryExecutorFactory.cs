/*
 * Factory for general query executors; the restricted object argument is optional and defaults to
 * null.
 */
namespace AlfaCore
{
    public interface IGeneralQueryExecutorFactory
    {
        public IGeneralQueryExecutor CreateGeneralQueryExecutor(AlfaDbRestrictedUserType objType, IAlfaDbRestrictedObject obj = null);
    }
}
