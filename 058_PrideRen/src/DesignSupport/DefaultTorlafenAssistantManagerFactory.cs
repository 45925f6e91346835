using TorlafenCore;
using TorlafenCore.ModelSource.ModelSourceServices;


namespace PrideRen.DesignSupport
{
    /// <summary>
    /// Each Create call builds a new manager over the model source of the current user session, not
    /// the administrative one.
    /// </summary>
    internal class DefaultTorlafenAssistantManagerFactory : ITorlafenAssistantManagerFactory
    {
        private readonly IUserSessionModelSourceAccessor _userSessionModelSourceAccessor;

        public DefaultTorlafenAssistantManagerFactory(IUserSessionModelSourceAccessor userSessionModelSourceAccessor)
        {
            _userSessionModelSourceAccessor = userSessionModelSourceAccessor;
        }

        public TorlafenAssistantManager Create()
        {
            return new TorlafenAssistantManager(_userSessionModelSourceAccessor.UserModelSource);
        }
    }
}
