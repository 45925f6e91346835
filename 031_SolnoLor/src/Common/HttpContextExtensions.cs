/*
 * Stores the current user and restricted user per request in HttpContext.Items, where
 * ApiControllerBase.CreateModelSource reads them back. The getters cast directly, so a missing
 * entry yields null and an entry of another type throws InvalidCastException.
 */
using System.Web;
using AlfaCore;

namespace SolnoLor.Common
{
    public static partial class HttpContextExtensions
    {
        public static AlfaUser GetUser(this HttpContext context)
        {
            return (AlfaUser)context.Items["AlfaUser"];
        }

        public static void SetUser(this HttpContext context, AlfaUser alfaUser)
        {
            context.Items["AlfaUser"] = alfaUser;
        }

        public static AlfaDbRestrictedUser GetDbRestrictedUser(this HttpContext context)
        {
            return (AlfaDbRestrictedUser)context.Items["AlfaDbRestrictedUser"];
        }

        public static void SetDbRestrictedUserr(this HttpContext context, AlfaDbRestrictedUser alfaUser)
        {
            context.Items["AlfaDbRestrictedUser"] = alfaUser;
        }
    }
}
