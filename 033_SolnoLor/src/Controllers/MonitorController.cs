/*
 * Reports whether the web application, its database and, if configured, the application server are
 * reachable, as a Name/State/Reason object. Get creates a monitoring model source and checks the
 * endpoint permission on the alias first, then on the user. Only when both allow it does it probe
 * the server by opening and closing a connection. A failure after the model source exists becomes
 * an Error result. A failure while creating it that is neither a login nor a REST exception yields
 * a bare 503.
 */
using System;
using System.Text;
using System.Web;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest;
using AlfaCore.Rest.v2;
using SolnoLor.Code;
using CyriZa.Rest;
using System.Web.Http.Results;

namespace SolnoLor.Controllers {
    /// <summary>
    /// Person and detail ids of a user
    /// </summary>
    public class UserIds {
        public int PersonId;
        public int DetailId;
    }

    /// <summary>
    /// Monitor a running Briritor WebApplication
    /// </summary>
    [System.Web.Http.Authorize]
    public class MonitorController : ApiControllerBase {
        /// <summary>
        /// Get the state of the web application, its database and the application server
        /// </summary>
        /// <returns>the monitor result</returns>
        [System.Web.Http.HttpGet]
        [AuthHeader]
        public System.Web.Http.IHttpActionResult Get() {
            MonitorResult res = new MonitorResult();

            RestModelSource ms = null;
            try {
                ms = CreateModelSource(RestEndPoints.Monitoring);

                // These two lines are written up front for the healthy case. The permission
                // branches clear them, while a server failure keeps them and appends its own line.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(Tr.Translate("Briritor Web Application is running"));
                sb.AppendLine(Tr.Translate("Database is running"));
                res.Name = "Briritor WebApplication";
                res.State = "OK";

                // A denied permission does not throw, so the result still goes out through
                // ResponseOkResult, with State set to Error.
                if (!ms.Alias.RestAPIPermissions.HasAccess(RestEndPointMethods.MonitoringAPI)) {
                    res.State = "Error";
                    sb.Clear();
                    sb.AppendLine(Tr.Translate("No access to MonitoringAPI REST API endpoint."));
                }
                else if (!ms.User.RestUsage.HasAccess(RestEndPointMethods.MonitoringAPI)) {
                    res.State = "Error";
                    sb.Clear();
                    sb.AppendLine(Tr.Translate("No access to MonitoringAPI REST API endpoint."));
                }
                else {
                    // With no server alias configured, the server check is skipped and the result
                    // stays OK with two lines.
                    if (AlfaWebApplication.ServerAlias != null) {
                        try {
                            ms.OpenServerConnection(AlfaWebApplication.ServerAlias);
                            ms.CloseServerConnection();
                            sb.AppendLine(Tr.Translate("Briritor Application Server is running"));
                        }
                        catch(Exception ex) {
                            res.State = "Error";
                            sb.AppendLine(string.Format(Tr.Translate("Briritor Application Server error: {0}"), ex.Message));
                        }
                    }
                }
                res.Reason = sb.ToString();
            }
            catch (Exception ex) {
                res.Name = "Briritor WebApplication";
                res.State = "Error";

                AlfaLoginException layer = ex as AlfaLoginException;
                if (layer != null) {
                    res.Reason = layer.Message;
                }
                else {
                    RestException rest = ex as RestException;
                    if (rest != null) {
                        res.Reason = rest.Message;
                    }
                    else if (ms != null) {
                        res.Reason = ex.Message;
                    }
                    else {
                        //just return the status without reason
                        return new StatusCodeResult(HttpStatusCode.ServiceUnavailable, Request);
                    }
                }
            }
            finally {
                // This sits in finally, so it also runs after the early 503 return.
                if (ms != null) ms.Clear();
            }

            return ResponseOkResult(res);
        }
    }

    ///<summary>Monitor result object</summary>
    class MonitorResult {
        public string Name = "";
        public string State = "";
        public string Reason = "";
    }
}
