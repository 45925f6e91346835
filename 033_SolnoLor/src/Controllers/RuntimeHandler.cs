/*
 * Rejects every request routed to it by throwing AlfaLoginException with ALFALICENSE_UNDEFINED,
 * and asks for read-only session access.
 */
using System.Web;
using System.Web.SessionState;
using QuanoLix;
using AlfaCore;

namespace SolnoLor.Controllers
{
    public class RuntimeHandler : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        /// <summary>
        /// Returns false, so a new handler instance is used for each request.
        /// </summary>
        bool IHttpHandler.IsReusable
        {
            get
            {
                return false;
            }
        }

        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            throw new AlfaLoginException(AlfaError.ALFALICENSE_UNDEFINED);
        }

    }
}
