using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest.v2;

namespace ITPlanSolution
{
    /// <summary>
    /// Client of the ARIS REST interface for one ARIS database connection (an ARISCONN instance):
    /// the named connection of the ARIS configuration (ArisApiConfig) with the database, tenant,
    /// method filter, versioning state and change list the instance sets, signed in at the
    /// connection's user-management token address (Service + Auth_Path) with its tenant, user,
    /// password and key. The token stands in Connection.Authorization until ReleaseConnection.
    /// </summary>
    public class ArisApiManager
    {
        readonly IAlfaContext cntx;
        readonly ArisApiConfig config;
        ArisApiConnection connection;

        /// <summary>A manager on the ARIS configuration stored in the repository.</summary>
        public ArisApiManager(IAlfaContext aCntx) : this(aCntx, ArisApiConfig.GetConfig(aCntx))
        {
        }

        public ArisApiManager(IAlfaContext aCntx, ArisApiConfig aConfig)
        {
            cntx = aCntx;
            config = aConfig;
        }

        /// <summary>The ARIS configuration the connections are taken from.</summary>
        public ArisApiConfig Config
        {
            get { return config; }
        }

        /// <summary>The connection of the last InitConnection; null before.</summary>
        public ArisApiConnection Connection
        {
            get { return connection; }
        }

        /// <summary>
        /// Takes the connection the ARISCONN instance names, with the instance's database settings,
        /// and signs in to ARIS. Throws when the instance names no configured connection or ARIS
        /// refuses the sign-in.
        /// </summary>
        public void InitConnection(AlfaReference aConnectionRef)
        {
            string name = cntx.GetStrValue(aConnectionRef, "Connection");
            ArisApiConnection configured = config != null ? config.FindConnection(name) : null;
            if (configured == null)
                throw new AlfaSolutionException(String.Format(SolTr.Translate("The ARIS connection '{0}' is not configured."), name));

            connection = new ArisApiConnection(configured);
            ArisApiDBInfo dbInfo = new ArisApiDBInfo
            {
                Database = cntx.GetStrValue(aConnectionRef, "Database"),
                Tenant = cntx.GetStrValue(aConnectionRef, "Tenant"),
                MethodFilter = cntx.GetStrValue(aConnectionRef, "MethodFilter"),
                VersioningState = ArisApiConnection.VState.ToValidState(cntx.GetStrValue(aConnectionRef, "VersioningState")),
                ChangeListNumber = cntx.GetIntValue(aConnectionRef, "ChangeListNumber")
            };
            connection.UpdateByDBINfo(dbInfo);

            Dictionary<string, string> form = new Dictionary<string, string>
            {
                { "tenant", connection.Auth_Tenant },
                { "name", connection.Auth_Name },
                { "password", connection.Auth_Password },
                { "key", connection.Auth_Key }
            };
            RestClientMethodInfo login = new RestClientMethodInfo { MethodType = RestMethodTypes.POST, FormData = form };
            string answer = CreateClient().MakeRequest(TokenAddress(), login, "", false, "", "", true);
            JObject token = JObject.Parse(answer);
            connection.Authorization = (string)token["token"] ?? "";
            if (connection.Authorization == "")
                throw new AlfaSolutionException(SolTr.Translate("ARIS has given no token."));
        }

        /// <summary>
        /// Signs out of ARIS (the token is deleted at the token address); nothing happens without a
        /// token, and a failing sign-out is only logged.
        /// </summary>
        public void ReleaseConnection()
        {
            if (connection == null || string.IsNullOrEmpty(connection.Authorization))
                return;
            try
            {
                RestClientMethodInfo logout = new RestClientMethodInfo { MethodType = RestMethodTypes.DELETE };
                CreateClient().MakeRequest(TokenAddress() + "/" + Uri.EscapeDataString(connection.Authorization), logout, "", false, "", "", false);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Exception, ex.Message, ex);
            }
            finally
            {
                connection.Authorization = "";
            }
        }

        AlfaHttpClient CreateClient()
        {
            return new AlfaHttpClient(connection.Proxy, connection.CertificatePath);
        }

        string TokenAddress()
        {
            return connection.Service.TrimEnd('/') + connection.Auth_Path;
        }
    }
}
