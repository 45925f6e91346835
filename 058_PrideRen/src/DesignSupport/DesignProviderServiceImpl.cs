/*
 * Recognises design requests by decrypting and parsing the query string. A request that carries
 * the design-page flag, a user name and a context token logs the designer in. The token is then
 * checked by deleting its matching row from the design temporary class, so each token works only
 * once. CreateDesignPresentationEvent uses the same query values to choose the first event of that
 * design session.
 */
using AlfaCore;
using AlfaCore.Extensions;

using PrideRen.Infrastructure;

using MibeNor.Model.Request;

using System.Linq;
using System.Threading.Tasks;
using PrideRen;
using Microsoft.Extensions.Primitives;

namespace PrideRen.DesignSupport
{
    internal class DesignProviderServiceImpl : IDesignProviderService
    {
        private readonly AlfaUrlManager _urlManager;
        private readonly ILoginLogoutProcessor _loginLogoutProcessor;

        public DesignProviderServiceImpl(AlfaUrlManager urlManager, ILoginLogoutProcessor loginLogoutProcessor)
        {
            _urlManager = urlManager;
            _loginLogoutProcessor = loginLogoutProcessor;
        }
        public PresentationEvent CreateDesignPresentationEvent(BrowserRequestEvent ev, AlfaPresentationManager pm)
        {
            var fromUrl = ev.QueryString;
            var dict = _urlManager.DecryptAndParseQueryString(fromUrl);
            // If the run-application value is missing or empty, the event is rebuilt from the
            // request's return URL; otherwise the default navigation event is used.
            var pe =
                !dict.TryGetValue(DesignContextDefinitions.Runtime_ApplicationParamName, out var withMetadataApp) || string.IsNullOrEmpty(withMetadataApp.ToString()) ?
                    pm.CreatePresentationEventFromUrl(ev.ReturnUrl) :
                    pm.CreateDefaultNavigationEvent();

            if (dict.TryGetValue(nameof(PresentationEventType.Design_CustomizeObjectView), out var cov)
                && string.Empty != cov.ToString())
            {
                pe.Tag = DesignContextDefinitions.InitialDesignContentAreaRequest;
            }
            return pe;
        }

        public async Task<IUserSessionStateAccessor> TryHandleDesignAccessAsync(BrowserRequestEvent ev)
        {
            var fromUrl = ev.QueryString;
            if (string.IsNullOrEmpty(fromUrl))
            {
                return null;
            }
            // Only the first value of each key is kept.
            var dict = _urlManager.DecryptAndParseQueryString(fromUrl)?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.First());
            if (dict == null)
            {
                return null;
            }
            if (!dict.ContainsKey(DesignContextDefinitions.IsDesignPageParamName))
            {
                return null;
            }
            if (!dict.TryGetValue(DesignContextDefinitions.ParamUserName, out var userName)
                ||
                !dict.TryGetValue(DesignContextDefinitions.ParamContextArgs, out var contextStr))
            {
                return null;
            }

            dict.TryGetValue(DesignContextDefinitions.UserprofileParamName, out var userProfile);

            // The profile is optional and is passed as null when absent.
            IUserSessionStateAccessor sessionAccessor = await _loginLogoutProcessor.LoginExpandDesignerAsync(ev, userName, userProfile);
            if (sessionAccessor == null)
            {
                return null;
            }
            var doClean = false;
            // Session state is acquired and the thread's culture is set to the user's before the
            // token is checked.
            var session = (await sessionAccessor.AcquireUserSessionStateAsync(true)).SetUserCultureForThread();
            try
            {
                // A token that matches no row throws instead of returning null, so the caller gets
                // an error rather than being treated as a plain non-design request.
                if (!IsDesignContextValid(session.UserModelSource, contextStr))
                {
                    throw new AlfaException(QuanoLix.AlfaError.INVALID_PARAM_VALUE_ERROR);
                }
            }
            catch (System.Exception)
            {
                doClean = true;
                throw;
            }
            finally
            {
                // Logout runs only when validation threw, while releasing the session state runs
                // on every path; the exception is rethrown after both.
                if (doClean)
                {
                    await _loginLogoutProcessor.LogoutUserAsync(session, ev.BrowserSpecificID);
                }
                await sessionAccessor.ReleaseUserSessionStateAsync();
            }
            return sessionAccessor;
        }

        private bool IsDesignContextValid(AlfaModelSource userMs, string contextToken)
        {
            // Deleting instead of selecting uses up the token: a second request with the same
            // token deletes nothing and fails. The token is escaped before it is put into the
            // WHERE text.
            var sql = new AlfaDeleteSql(DesignContextDefinitions.DesignTMPClassName) { DeleteRelations = false, Where = $"{DesignContextDefinitions.ContextTokenClassPropName} = '{contextToken.EscapeSqlString()}'" };
            return userMs.ExecuteCommandSqlDirect(sql) > 0;
        }
    }
}
