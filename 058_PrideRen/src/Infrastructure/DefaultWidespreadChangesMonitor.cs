/*
 * Drains queued widespread changes and applies each one to live sessions or to the shared model
 * source. ExamineChanges takes items from the collection until it is empty and dispatches on their
 * type. Password changes and detached or deleted profiles clear matching sessions in the session
 * cache, and content-area changes reset that definition in the shared model source. A UI-themes
 * change rebuilds the theme manager from a temporary user model source and swaps it into the
 * shared one. A null item or an unknown type throws and stops the drain, leaving later items
 * queued.
 */
using QuanoLix;
using QuanoLix.Logging;
using AlfaCore;
using AlfaCore.Design;
using AlfaCore.Infrastructure;
using AlfaCore.Infrastructure.WidspreadChanges;
using AlfaCore.UIThemes;
using MibeNor.Factories;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PrideRen.Infrastructure
{
    internal class DefaultWidespreadChangesMonitor : IWidespreadChangesMonitor
    {
        private readonly ILogger _logger;
        private readonly IWidespreadChangesCollection _collection;
        private readonly ISessionsCache _sessionCache;
        private readonly IUserModelSourceFactory _userModelSourceFactory;
        private readonly ISharedModelSourceAccessor _sharedModelSourceAccessor;
        public DefaultWidespreadChangesMonitor(IBriritorLoggerFactory loggerFactory, IWidespreadChangesCollection collection, ISessionsCache sessionCache,
            IUserModelSourceFactory userModelSourceFactory, ISharedModelSourceAccessor sharedModelSourceAccessor)
        {
            _logger = loggerFactory.CreateLogger<DefaultWidespreadChangesMonitor>(LogSubjects.Debug);
            _collection = collection;
            _sessionCache = sessionCache;
            _userModelSourceFactory = userModelSourceFactory;
            _sharedModelSourceAccessor = sharedModelSourceAccessor;
        }

        public void ExamineChanges()
        {
            // Set after the first UI-themes change, so later ones in the same drain are removed
            // but not applied; for example, three queued theme changes lead to one rebuild.
            Boolean bUIThemeHandled = false;
            // TryTake removes each item before it is handled, so an item whose handler throws is
            // not taken again.
            while (_collection.TryTake(out WidspreadChangeBase change))
            {
                if (change == null)
                    throw new InvalidOperationException($"Invalid state of {nameof(IWidespreadChangesCollection)}: null {nameof(WidspreadChangeBase)} found.");
                if (change is WidespreadChangeUserPassword userPassChange)
                    HandleUserPasswordChange(userPassChange);
                else if (change is WidespreadChangeUserProfile profileChange)
                    HandleProfileChange(profileChange);
                else if (change is WideSpreadChangeUIThemes uiThemeChange)
                {
                    if (!bUIThemeHandled)
                    {
                        HandleUIThemesChange(uiThemeChange);
                        bUIThemeHandled = true;
                    }
                }
                else if (change is WidespreadChangeContentArea caChange)
                    HandleExpandContentAreaDefinitionChange(caChange);
                else throw new NotImplementedException($"Widespread change of type '{change.GetType().FullName}'is not known to {nameof(IWidespreadChangesMonitor)}.");
            }
        }
        private void HandleUIThemesChange(WideSpreadChangeUIThemes uiThemesChange)
        {
            // Recreating UI themes needs db connection, but db connection is per-request when RT is based on WA - so creating standalone connection
            var userModelSource = _userModelSourceFactory.CreateUserModelSourceAsync().Result;
            // The connection mode is read before the try, so the finally block knows whether to
            // end the session request even if building the themes throws.
            var savedExitSessionMode = userModelSource.Alias.UseRequestBasedConnection;
            try
            {
                var themeManager = new UIThemeManager();
                // If initialisation throws, the replacement below never runs and the shared model
                // source keeps its previous theme manager.
                themeManager.Initialize(userModelSource);

                var sharedModelSource = _sharedModelSourceAccessor.GetSharedModelSource(false).ModelSource;
                sharedModelSource.SourceManager.ReplaceThemeManager(themeManager);
            }
            finally
            {
                // The session request is ended only for a request-based connection, the same
                // condition used when user sessions are created.
                if (savedExitSessionMode)
                {
                    userModelSource.ExitSessionRequest();
                }
                // Shared model source still has references to update sources' TaskScheduler, so it is not GCed.
                userModelSource.Clear();
            }
        }

        private void HandleUserPasswordChange(WidespreadChangeUserPassword userPassChange)
        {
            _logger.LogWarning($"{nameof(HandleUserPasswordChange)} - user {userPassChange.UserName} changed the password.");
            // Clears the sessions found by this user name, passing along the session ID recorded
            // with the change.
            _sessionCache.ClearUserIDBasedSessions(userPassChange.UserName, userPassChange.SessionID);
        }
        private void HandleExpandContentAreaDefinitionChange(WidespreadChangeContentArea caChange)
        {
            _logger.LogWarning($"{nameof(HandleExpandContentAreaDefinitionChange)} - content area {caChange.ContentAreaDef?.Name} definition changed.");
            _sessionCache.ResetContentAreaDefinitionInSharedModelSource(caChange.ContentAreaDef);
        }
        private void HandleProfileChange(WidespreadChangeUserProfile profileChange)
        {
            // A user name means the profile was detached from that one user; an empty name means
            // the profile was deleted, and UserNames lists the users affected.
            if (!String.IsNullOrEmpty(profileChange.UserName))
            {
                _logger.LogWarning($"{nameof(HandleProfileChange)} - profile {profileChange.ProfileRef} was detached from user {profileChange.UserName}.");
                _sessionCache.ClearDetachedProfileBasedSessions(profileChange.ProfileRef, profileChange.UserName, profileChange.SessionID);
            }
            else
            {
                _logger.LogWarning($"{nameof(HandleProfileChange)} - profile {profileChange.ProfileRef} was deleted.");
                // For a deleted profile with no UserNames list, only the warning is logged; each
                // listed user is cleared the same way as a single detach.
                if (profileChange.UserNames is not null)
                {
                    foreach (var uName in profileChange.UserNames)
                    {
                        _sessionCache.ClearDetachedProfileBasedSessions(profileChange.ProfileRef, uName, profileChange.SessionID);
                    }
                }
            }
        }
    }
}
