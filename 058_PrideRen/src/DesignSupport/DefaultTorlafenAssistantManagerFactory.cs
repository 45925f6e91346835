/*
 * Supplies assistant managers bound to the user session's model source, building a new manager on
 * every Create call.
 */
using AlfaCore;
using AlfaCore.ModelSource.ModelSourceServices;


namespace PrideRen.DesignSupport
{
    internal class DefaultAlfaAssistantManagerFactory : IAlfaAssistantManagerFactory
    {
        private readonly IUserSessionModelSourceAccessor _userSessionModelSourceAccessor;

        public DefaultAlfaAssistantManagerFactory(IUserSessionModelSourceAccessor userSessionModelSourceAccessor)
        {
            _userSessionModelSourceAccessor = userSessionModelSourceAccessor;
        }

        public AlfaAssistantManager Create()
        {
            // The model source is read at call time, not cached when the factory is constructed.
            return new AlfaAssistantManager(_userSessionModelSourceAccessor.UserModelSource);
        }
    }
}
