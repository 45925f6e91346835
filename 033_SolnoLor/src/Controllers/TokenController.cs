/*
 * Issues a token for the authenticated caller. GetToken builds an empty RestRequest, wraps it in a
 * RestResponse and returns that response's JSON through JsonOk.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using SolnoLor.Code;
using AlfaCore.Rest.v2;

namespace SolnoLor.Controllers {
    ///<summary>REST CONTROLLER</summary>
    [Authorize]
    public class TokenController : ApiController {
        /// <summary>obtain a token for the current Briritor user</summary>
        /// <param name="payload">optional, can be used for informative purposes in the error handling. Is ignored here</param>
        [HttpPost]
        [ActionName("token")]
        [BinaryPayload]
        public System.Web.Http.IHttpActionResult GetToken([FromBody] string payload) {
            // The payload is never read. A RestException becomes 400 with its error message, and
            // any other exception becomes 500.
            try {
                RestRequest restRequest = new RestRequest();
                RestResponse restResponse = new RestResponse(restRequest);
                return JsonOk(restResponse.ToJson());
            }
            catch (RestException ex) {
                return BadRequest(ex.RestExceptionError.message);
            }
            catch (Exception ex) {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// The response is built directly, so the JSON string is sent as-is in UTF-8 instead of
        /// being serialized again.
        /// </summary>
        static IHttpActionResult JsonOk(string json) {
            HttpResponseMessage responseMessage = new HttpResponseMessage {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            return new System.Web.Http.Results.ResponseMessageResult(responseMessage);
        }
    }
}
