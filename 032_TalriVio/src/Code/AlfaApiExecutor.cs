/*
 * Gives REST requests a per-connection model source, layered on the server's shared main model
 * source, and uses it to authenticate and check users. Init opens a database connection for the
 * connected alias and builds the working model source. ReadUserAsync refuses to run until Init has
 * succeeded. Bearer-token parsing is independent of that state: the Authorization header value is
 * handed to JwtHelpers. A single-permit semaphore makes ReadUserAsync and UpdateUserLastAccess
 * take turns on the shared working model source, and Dispose detaches and disposes its database
 * and the semaphore.
 */
namespace TalriVio.Code
{
    using TalriVio.Code.Authentication;
    using TalriVio.Code.Authentication.JwtHelpers;
    using QuanoLix;
    using AlfaCore;
    using AlfaCore.Rest.v2;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class AlfaApiExecutor : IDisposable
    {
        public const string RequestHeader = "Authorization";
        /// <summary>
        /// Comes from the server object; Init layers the working model source on top of it.
        /// </summary>
        private readonly AlfaModelSource _mainModelSource;
        public AlfaModelSource MainModelSource
        {
            get { return _mainModelSource; }
        }
        private string _mmGuid = "";
        public string MmGuid { get { return _mmGuid; } }
        /// <summary>
        /// Null until Init succeeds and again after Dispose; ReadUserInternal throws a system
        /// exception while it is null.
        /// </summary>
        private AlfaModelSource _workingAlfaModelSource;
        /// <summary>
        /// Set only as the last step of Init, so an open that throws leaves it false and
        /// ReadUserAsync keeps rejecting calls.
        /// </summary>
        private bool _initialized;
        private AlfaMSAlias _connectedAlias;
        /// <summary>
        /// Initial and maximum count of 1 make this a lock that can be held across awaits.
        /// </summary>
        private readonly SemaphoreSlim _msTaskLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only stores references; no connection is opened until Init runs.
        /// </summary>
        public AlfaApiExecutor(AlfaMSAlias connectedAlias, AlfaApiServerImp serverImp)
        {
            _connectedAlias = connectedAlias;
            _mainModelSource = serverImp.MainMs;
            _mmGuid = serverImp.MmGuid;
        }

        private string GetApplicationID()
        {
            // Resolved from the main model source's services and passed in when the database
            // object is created.
            return _mainModelSource.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.IApplicationUniqueIDProvider>().ApplicationUniqueID;
        }

        public void Init()
        {
            LogHelper.WriteDebug(LogSubjects.REST, "Entered AlfaApiExecutor");

            // A null alias passes the constructor and is only rejected here.
            if (_connectedAlias == null)
            {
                LogHelper.WriteError(LogSubjects.REST, "Init Api Bearear Modelsource failed connection alias not defined");
                throw new ArgumentNullException(nameof(_connectedAlias));
            }
            // Ticks are 100-nanosecond units; the finally block logs the elapsed count whether the
            // open succeeds or throws.
            var requestStart = DateTime.Now.Ticks;
            try
            {
                var db = AlfaDatabase.CreateDatabaseObject(_connectedAlias, GetApplicationID());
                db.IsDatabaseCompatibilityCheckRequired = false;
                // The timeout is nullable and counted in seconds, so a value of 30 becomes a
                // 30-second command timeout; when unset, the database keeps its default.
                if (_connectedAlias.ServerOptions.RESTExecutionTimeout != null)
                {
                    db.ReplaceCommandTimeout(TimeSpan.FromSeconds((double)_connectedAlias.ServerOptions.RESTExecutionTimeout.Value));
                }
                db.OpenBriritorConnection(false);

                // The secondary source wraps the main one but carries its own database connection.
                _workingAlfaModelSource = new AlfaSecondaryModelSource(_mainModelSource)
                {
                    DB = db
                };
                // Data and model cultures are both set to the default culture's base culture only
                // when a default culture exists; otherwise they are left as created.
                if (_workingAlfaModelSource.MultiCultureManager.DefaultCulture != null)
                {
                    _workingAlfaModelSource.SetDataCulture(_workingAlfaModelSource.MultiCultureManager.DefaultCulture.BaseCulture);
                    _workingAlfaModelSource.SetMMCulture(_workingAlfaModelSource.MultiCultureManager.DefaultCulture.BaseCulture);
                }

                _initialized = true;
            }
            finally
            {
                var dif = DateTime.Now.Ticks - requestStart;
                LogHelper.WriteInfo(LogSubjects.REST, $"Init Api Bearear Modelsource duration in ticks: {dif}");
            }
        }

        public JwtUser ReadTokenUser(HttpRequest request)
        {
            if (request.Headers.ContainsKey(RequestHeader))
            {
                // Only the first value of the header is examined.
                var authHeader = request.Headers.Authorization.First();
                // For "Bearer abc.def" the words are "Bearer" and "abc.def", and the scheme is
                // compared after lower-casing, so "BEARER" also matches. Text after a second space
                // is ignored, and a double space leaves an empty second word that the string
                // overload turns into null.
                string[] words = authHeader.Split(' ');
                if (words.Length > 1 && words[0].Trim().ToLower(CultureInfo.InvariantCulture).Equals("bearer", StringComparison.InvariantCulture))
                {
                    return ReadTokenUser(words[1]);
                }
            }
            return null;
        }

        public JwtUser ReadTokenUser(string token)
        {
            if (string.IsNullOrEmpty(token) || string.IsNullOrWhiteSpace(token))
            {
                return null;
            }
        
            // Any parsing exception is logged at debug level and becomes null, so an unreadable
            // token looks the same to callers as a missing one.
            try
            {
                var userFromTokenOrUsername = JwtHelpers.ReadJwtUserFromToken(token);
                if (userFromTokenOrUsername != null)
                {
                    return userFromTokenOrUsername;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.REST, $"Exception in ReadTokenUser", ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the user, the REST-restricted database user and a tracking name, or throws a
        /// RestException when the account may not use the API.
        /// </summary>
        public async Task<(AlfaUser user, AlfaDbRestrictedUser dbUser, string userTrackingName)> ReadUserAsync(
            string userName, AlfaUserAccounts account)
        {
            if (!_initialized)
            {
                throw new Exception(Tr.Translate("API interface is not initialized."));
            }

            var requestStart = DateTime.Now.Ticks;
            var userTrackingName = "";
            // Taken after the initialization check and released in the finally block, before the
            // duration is logged.
            await _msTaskLock.WaitAsync().ConfigureAwait(false);
            try
            {
                AlfaUser user = null;
                AlfaDbRestrictedUser dbUser = null;
                try
                {
                    (user, dbUser, userTrackingName) = ReadUserInternal(userName, account);
                }
                catch (AlfaDBException ex)
                {
                    LogHelper.WriteError(LogSubjects.REST, "ReadUser", ex);
                    // A refused connection gets a translated message; other database errors pass
                    // their own message through.
                    if (ex.Error == AlfaError.DB_CONREFUSED)
                    {
                        throw new RestException(AlfaError.REST_ERROR_INVALID_DB_CONNECTION,
                            "", Tr.Translate("The database connection failed."));
                    }
                    throw new RestException(AlfaError.REST_ERROR_INVALID_DB_CONNECTION, "", ex.Message);
                }
                catch (Exception ex)
                {
                    // Any other exception is logged, and the tuple is returned with null user and
                    // dbUser and an empty tracking name, skipping the access checks below.
                    LogHelper.WriteInfo(LogSubjects.REST, ex.ToString());
                    return (user, dbUser, userTrackingName);
                }

                // The checks run in this order, and the first one that fails decides the error
                // returned.
                if (user == null)
                {
                    LogHelper.WriteInfo(LogSubjects.REST, "User : " + userName + " not found");
                    throw new RestException(AlfaError.REST_ERROR_USER_NOT_FOUND, "",
                        Tr.Translate("The user does not exist."));
                }

                if (!user.HasApiAccess)
                {
                    LogHelper.WriteInfo(LogSubjects.REST, "User : " + userName + " has no API ACCESS");
                    throw new RestException(AlfaError.REST_ERROR_NOACCESS_USER_DENIED);
                }

                if (user.Type == UserType.System)
                {
                    LogHelper.WriteInfo(LogSubjects.REST, "User : " + userName + " ACCESS DENIED");
                    throw new RestException(AlfaError.API_InvalidUserType);
                }

                if (user.ChangePassword)
                {
                    LogHelper.WriteInfo(LogSubjects.REST, "User : " + userName + " ACCESS DENIED");
                    throw new RestException(AlfaError.REST_ERROR_NOACCESS_USER_DENIED);
                }

                if (user.DeletionRequested)
                {
                    LogHelper.WriteInfo(LogSubjects.REST, "User : " + userName + " ACCESS DENIED");
                    throw new RestException(AlfaError.REST_ERROR_NOACCESS_USER_DENIED);
                }

                // A limit of zero or less turns the lockout off; with a limit of 5, a user with 5
                // or more failed logins is denied.
                if (_connectedAlias.ServerOptions.MaxFailedLogins > 0 && user.FailedLoginCount >=
                    _connectedAlias.ServerOptions.MaxFailedLogins)
                {
                    LogHelper.WriteInfo(LogSubjects.REST, "User : " + userName + " ACCESS DENIED");
                    throw new RestException(AlfaError.REST_ERROR_NOACCESS_USER_DENIED);
                }

                return (user, dbUser, userTrackingName);
            }
            finally
            {
                _msTaskLock.Release();
                var dif = DateTime.Now.Ticks - requestStart;
                LogHelper.WriteInfo(LogSubjects.REST, $"ReadUser duration in ticks: {dif}");
            }
        }

        /// <summary>
        /// Standard accounts are read with a tracking name. System accounts are wrapped through
        /// CreateSystemUser and keep the empty tracking name. Any other account value leaves the
        /// user null and leads to the not-found exception.
        /// </summary>
        private (AlfaUser user, AlfaDbRestrictedUser dbUser, string userTrackingName) ReadUserInternal(
            string userName, AlfaUserAccounts account)
        {
            if (_workingAlfaModelSource == null)
            {
                throw new AlfaSystemException(AlfaError.Default);
            }
            string userTrackingName = "";
            AlfaUser user = null;
            if (account == AlfaUserAccounts.Standard)
            {
                user = _workingAlfaModelSource.UserManager.ReadUser(userName);
                if (user != null)
                {
                    userTrackingName = _workingAlfaModelSource.GetUserTrackingName(user);
                }
            }
            else if (account == AlfaUserAccounts.System)
            {
                var systemUser = _workingAlfaModelSource.UserManager.ReadSystemUser(userName);
                if (systemUser != null)
                {
                    user = AlfaUser.CreateSystemUser(systemUser);
                }
            }

            if (user == null)
            {
                throw new RestException(AlfaError.REST_ERROR_USER_NOT_FOUND, "User " + userName + " not found.");
            }

            // The database user is fetched with the REST restriction type and a null final
            // argument.
            var dbUser = AlfaDbExtManager.GetDbUser(_workingAlfaModelSource, user, AlfaDbRestrictedUserType.REST, null);
            return (user, dbUser, userTrackingName);
        }

        /// <summary>
        /// Declared async void, so callers get no task to await and cannot catch exceptions it
        /// throws.
        /// </summary>
        public async void UpdateUserLastAccess(AlfaUser user)
        {
            await _msTaskLock.WaitAsync();
            try
            {
                // Before Init or after Dispose the working source is null, and both updates are
                // skipped without error.
                _workingAlfaModelSource?.UserManager.UpdateUserLoginDetail(user, false, true);
                _workingAlfaModelSource?.UserManager.UpdateUserLoginDetail_LassAccess(user);
            }
            finally
            {
                _msTaskLock.Release();
            }
        }

        public void PerformLicenseValidation(AlfaUser alfaUser)
        {
            //Set AlfaProduct By ProductManagerZenviRex
            if (_workingAlfaModelSource?.UserManager?.ModelSource != null)
            {
                // The product is set only when the whole chain down to the user manager's model
                // source is present.
                _workingAlfaModelSource.UserManager.ModelSource.AlfaProduct = AlfaProducts.ProductManagerZenviRex;
            }

            // Registers the login with the runtime license manager against the working model
            // source.
            AlfaRunTimeEnv.LicenseManager.LoginUser(_workingAlfaModelSource, alfaUser);
        }

        protected virtual void Dispose(bool disposing)
        {
            LogHelper.WriteDebug(LogSubjects.REST, "Disposing AlfaApiExecutor");
            if (disposing)
            {
                // The database is detached from the model source before being disposed, so the
                // source no longer refers to a closed connection.
                if (_workingAlfaModelSource != null && _workingAlfaModelSource.IsDatabaseAttached)
                {
                    var db = _workingAlfaModelSource.DB;
                    _workingAlfaModelSource.DB = null;
                    db.Dispose();
                }
                // Cleared so that later ReadUserInternal calls throw and UpdateUserLastAccess does
                // nothing.
                _workingAlfaModelSource = null;
                _msTaskLock?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Called after the managed cleanup, so any finalizer is skipped.
            GC.SuppressFinalize(this);
        }
    }
}
