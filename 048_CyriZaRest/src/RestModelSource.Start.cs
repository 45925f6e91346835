using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.Infrastructure;
using AlfaCore.Rest;
using AlfaCore.Rest.v2;
using Microsoft.Extensions.DependencyInjection;

namespace CyriZa.Rest
{
    /// <summary>
    /// The start of a REST call's model source: one secondary source of the web host's main source
    /// per call, connected as the caller's restricted database user, with the caller as its user,
    /// and the end point it was opened for, whose methods each call checks.
    /// </summary>
    public sealed partial class RestModelSource : AlfaSecondaryModelSource
    {
        public RestModelSource(AlfaModelSource aMainSource) : base(aMainSource)
        {
        }

        /// <summary>
        /// The end point (API, Monitoring, Internal...) the call came in through.
        /// </summary>
        public RestEndPoints EndPoint { get; private set; } = RestEndPoints.API;

        /// <summary>
        /// Opens the model source of one REST call. The request user, where given and other than
        /// the signed-in one, is the user the meta-model's security is checked for; profile, mandate
        /// and culture are set where the request names them (127 is the invariant culture: none).
        /// </summary>
        public static RestModelSource CreateModelSource(AlfaModelSource aMainSource, RestEndPoints anEndPoint, string aUserName, string aRequestUserName,
            string aProfile, string aMandate, AlfaUser anUser, AlfaDbRestrictedUser aDbUser, int aCulture)
        {
            if (anUser == null)
                throw new RestException(AlfaError.REST_ERROR_USER_NOT_FOUND, "", aUserName);

            var ms = new RestModelSource(aMainSource)
            {
                EndPoint = anEndPoint,
                CheckDbCompatibility = false,
                CheckProductVersion = false
            };
            ms.Alias = aMainSource.Alias.Clone();
            if (aDbUser != null)
            {
                ms.Alias.DatabaseUserName = aDbUser.DBUserName;
                ms.Alias.DatabaseUserPassword = aDbUser.DBUserPassword;
            }
            ms.Start();
            string applicationID = aMainSource.ServiceProvider.GetRequiredService<IApplicationUniqueIDProvider>().ApplicationUniqueID;
            ms.DB = ms.CreateDbConnection(applicationID);

            AlfaUser user = anUser;
            if (!string.IsNullOrWhiteSpace(aRequestUserName) && !aRequestUserName.Equals(anUser.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                user = ms.UserManager.ReadUser(aRequestUserName);
                if (user == null)
                {
                    ms.Clear();
                    throw new RestException(AlfaError.REST_ERROR_USER_NOT_FOUND, "", aRequestUserName);
                }
            }
            ms.User = user;

            if (!string.IsNullOrWhiteSpace(aProfile))
                user.SetCurrentProfile(ms.UserManager.ReadProfile(aProfile), ms);
            if (!string.IsNullOrWhiteSpace(aMandate))
                ms.MandateManager.SetCurrentMandate(user, aMandate);
            if (aCulture != AlfaMultiCultureManager.Invariant)
                ms.SetDataCulture(aCulture);
            return ms;
        }

        /// <summary>
        /// Refuses the call unless both the alias and the user allow the method.
        /// </summary>
        public void CheckRestMethodAccess(RestEndPointMethods aMethod, AlfaError anError)
        {
            if (!Alias.RestAPIPermissions.HasAccess(aMethod) || user == null || !user.RestUsage.HasAccess(aMethod))
                throw new RestException(anError);
        }
    }
}
