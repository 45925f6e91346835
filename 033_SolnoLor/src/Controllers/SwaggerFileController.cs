/*
 * Serves a Swagger or OpenAPI 3 spec file read from disk, after replacing placeholder tags with
 * the request's host and port and the virtual path root. The file path comes from the
 * alfaGroup/alfaSection configuration section, falling back to a fixed file name in the
 * application base directory. For OAS3 the text is patched further by string splicing, not JSON
 * parsing, so the result depends on the exact text layout of the file. Every outcome goes through
 * JsonResult as an application/json body with an explicit status code.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Configuration;
using System.IO;
using System.Collections.Specialized;
using QuanoLix;

namespace SolnoLor.Controllers {
    /// <summary>Returns the swagger json spec file content</summary>
    public class SwaggerFileController : ApiController {
        /// <summary>Get the swagger.json file</summary>
        /// <param name="oas3">true to return the OpenAPI 3 spec file</param>
        [System.Web.Http.HttpGet]
        [System.Web.Http.ActionName("get")]
        public System.Web.Http.IHttpActionResult Get(bool oas3 = false) {
            NameValueCollection nm = (NameValueCollection)ConfigurationManager.GetSection("alfaGroup/alfaSection");
            string virtualPathRoot = Configuration.VirtualPathRoot;
            string jsonSwagger = "";
            try {
                string swaggerSpecFileName = "";
                if (oas3) {
                    // An empty or absent setting falls back to the default file name beside the
                    // application binaries.
                    swaggerSpecFileName = nm["SwaggerSpecFileNameOAS3"];
                    if (string.IsNullOrEmpty(swaggerSpecFileName))
                        swaggerSpecFileName = AppDomain.CurrentDomain.BaseDirectory + "SolnoLor_SwaggerSpec_OAS3.json";
                }
                else {
                    swaggerSpecFileName = nm["SwaggerSpecFileName"];
                    if (string.IsNullOrEmpty(swaggerSpecFileName))
                        swaggerSpecFileName = AppDomain.CurrentDomain.BaseDirectory + "SolnoLor_SwaggerSpec.json";
                }

                FileInfo file = new FileInfo(swaggerSpecFileName);
                // A missing file is answered with 404 and a small JSON message instead of an
                // exception.
                if (!file.Exists) {
                    jsonSwagger = "{ \"Message\": \"File Not Found.\" }";
                    return JsonResult(jsonSwagger, HttpStatusCode.NotFound);
                }

                StreamReader sr = new StreamReader(swaggerSpecFileName);
                jsonSwagger = sr.ReadToEnd();
                sr.Close();

                const string hostTag = "<TODO_INSERT_HOST>";
                const string basepathTag = "<TODO_INSERT_BASEPATH>";
                const string requestFormat = "<TODO_application/x-www-form-urlencoded>";
                string host = Request.RequestUri.Host;
                int port = Request.RequestUri.Port;
                string basepath = virtualPathRoot;
                // Example: a request to host srv on port 8080 turns every host tag into srv:8080;
                // the port is always written, even 80 or 443.
                jsonSwagger = jsonSwagger.Replace(hostTag, host + ":" + port.ToString());
                // Only the exact text "version": "v1", with one space after the colon, is
                // rewritten.
                jsonSwagger = jsonSwagger.Replace("\"version\": \"v1\"", "\"version\": \"v2\"");
                jsonSwagger = jsonSwagger.Replace(basepathTag, basepath);

                if (!oas3) {
                    jsonSwagger = jsonSwagger.Replace(requestFormat, "application/x-www-form-urlencoded");
                }
                else {
                    //format request format properties
                    bool bInserted = false;
                    // The checks require a positive index, so a tag at offset zero is treated the
                    // same as not found.
                    int offset = jsonSwagger.IndexOf(requestFormat);
                    if (offset > 0) {
                        // "type":"object", is spliced in directly before the first "required key
                        // after the first request format tag, placing it inside that schema; all
                        // tags then get only their text replaced.
                        int endpos = jsonSwagger.IndexOf("\"required", offset);
                        if (endpos > 0) {
                            string part1 = jsonSwagger.Substring(0, endpos);
                            string part2 = jsonSwagger.Substring(endpos);
                            jsonSwagger = part1 + "\"type\":\"object\"," + part2;
                            jsonSwagger = jsonSwagger.Replace(requestFormat, "application/x-www-form-urlencoded");
                            bInserted = true;
                        }
                    }

                    if (!bInserted)
                        jsonSwagger = jsonSwagger.Replace(requestFormat, "application/x-www-form-urlencoded");

                    bInserted = false;
                    const string validationSchemes = "\"securitySchemes\"";
                    offset = jsonSwagger.IndexOf(validationSchemes);
                    if (offset > 0) {
                        // Everything from the first "bearerAuth" after "securitySchemes" to the
                        // end of the text is dropped and replaced by a fixed bearer scheme plus
                        // three closing braces. The file must end with that scheme for the output
                        // to stay valid JSON.
                        int endpos = jsonSwagger.IndexOf("\"bearerAuth\"", offset);
                        if (endpos > 0) {
                            string part1 = jsonSwagger.Substring(0, endpos);
                            string part2 = jsonSwagger.Substring(endpos);
                            string bearerAuth = "\"bearerAuth\": {\"type\": \"http\",\"scheme\": \"bearer\",\"description\": \"Enter your token (without bearer prefix).\"}";
                            jsonSwagger = part1 + bearerAuth;
                            jsonSwagger += "}}}";
                            bInserted = true;
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Any read or patching error is logged with its message and answered with 500 and
                // a generic JSON message.
                LogHelper.WriteError(LogSubjects.REST, "REST call Exception: unable to read the spec file: " + ex.Message, ex);
                jsonSwagger = "{ \"Message\": \"Unable to read the spec file.\" }";
                return JsonResult(jsonSwagger, HttpStatusCode.InternalServerError);
            }

            return JsonResult(jsonSwagger, HttpStatusCode.OK);
        }

        /// <summary>Creates a JSON response with the given status code</summary>
        /// <param name="json">the JSON content</param>
        /// <param name="code">the HTTP status code</param>
        static IHttpActionResult JsonResult(string json, HttpStatusCode code = HttpStatusCode.OK) {
            // The response is built directly, so the spec text is sent unchanged as UTF-8 JSON
            // instead of being serialized again as a string.
            HttpResponseMessage responseMessage = new HttpResponseMessage {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            responseMessage.StatusCode = code;

            return new System.Web.Http.Results.ResponseMessageResult(responseMessage);
        }
    }
}
