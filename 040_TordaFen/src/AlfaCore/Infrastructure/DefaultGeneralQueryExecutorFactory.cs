/*
 * Builds a general query executor for a restricted object and binds it to the current user
 * session's model source. The model source comes from the injected session accessor.
 */
using AlfaCore.ModelSource.ModelSourceServices;

namespace AlfaCore.Infrastructure
{
	internal class DefaultGeneralQueryExecutorFactory : IGeneralQueryExecutorFactory
	{
		private readonly IUserSessionModelSourceAccessor _userSessionModelSourceAccessor;
		public DefaultGeneralQueryExecutorFactory(IUserSessionModelSourceAccessor userSessionModelSourceAccessor)
		{
			_userSessionModelSourceAccessor = userSessionModelSourceAccessor;
		}

		public IGeneralQueryExecutor CreateGeneralQueryExecutor(AlfaDbRestrictedUserType objType, IAlfaDbRestrictedObject obj)
		{
			// The user model source is read again on every call, not cached.
			return new GeneralQueryExecutor(_userSessionModelSourceAccessor.UserModelSource, objType, obj);
		}
	}
}
