/*
 * Serves AJAX POST requests by reading a provider id and a method id from custom headers and
 * mapping them through AjaxReflectionMap to a type name and a method name. It then creates that
 * ContentProvider type from the executing assembly by reflection and calls the named public method
 * on it. Before the call, the provider receives the page URL, screen size, window size and pixel
 * ratio from headers, and its sub-session's request-servicing flag is checked and then set.
 * Afterwards an optional FlushContent method writes a fresh response object. Exceptions are logged
 * and written to the response as an error object, and the finally block releases the sub-session
 * and flushes the response.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

using System.Web;
using System.Web.SessionState;

using QuanoLix;
using AlfaCore;
using PrideRen;
using TelbeVo;
using TelbeVo.AjaxReflection;

namespace SolnoLor.Common
{
    /// <summary>
    /// Summary description for AjaxHttpHandler
    /// </summary>
    public class AjaxHttpHandler : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Header names carrying the ids that GetReflectionInfoFromequestHeaders maps to a provider
        /// class and a method name.
        /// </summary>
        const string HeaderNameClass = "_ot";
        const string HeaderNameMethod = "_om";

        /// <summary>
        /// Returns true only for POST requests whose header keys include both names; the values are
        /// not looked at here, and are checked only in ProcessRequest after mapping.
        /// </summary>
        public static bool IsAlfaAjaxRequest(HttpRequest aRequest)
        {
            if (aRequest.HttpMethod == "POST")
            {
                var headerKeys = aRequest.Headers.AllKeys;
                bool hasCustomHeaders = headerKeys.Contains(HeaderNameClass) && headerKeys.Contains(HeaderNameMethod);
                return hasCustomHeaders;
            }
            return false;
        }

        public void ProcessRequest(HttpContext context)
        {
            LogHelper.WriteDebug(LogSubjects.WebApplication, "INV: AjaxHttpHandler.ProcessRequest()");
            // Declared outside the try so that the catch can clear its request flag and build the
            // error object from it, and the finally can release its sub-session; it stays null if
            // the failure comes before construction.
            ContentProvider anObj = null;
            try
            {
                HttpResponse response = context.Response;

                // UTF-8 for headers and body matches the charset in the content type, and the
                // cache settings stop browsers and proxies from reusing the XML reply.
                response.HeaderEncoding = Encoding.UTF8;
                response.ContentEncoding = Encoding.UTF8;

                response.AppendHeader("Content-type", "text/xml; charset=UTF-8");
                response.Cache.SetCacheability(HttpCacheability.NoCache);
                response.Cache.AppendCacheExtension("no-store, must-revalidate, private, max-stale=0, post-check=0, pre-check=0, no-cache=Set-Cookie,Set-Cookie2");


                var headers = context.Request.Headers;

                TelbeVo.MobileApplicationHelper.CheckMobileClient(headers, context.Request.UserAgent, new AlfaWebSessionState(context.Session));

                (string contentProviderName, string methodName) = GetReflectionInfoFromequestHeaders(headers);

                string anObjID = headers["_pageUrl"];
                string screenSizeStr = headers["_screenSize"];
                string windowSizeStr = headers["_windowSize"];

                // The mapping can yield null or blank names when a header is missing or unknown,
                // so the request fails here before any reflection is attempted.
                if (string.IsNullOrWhiteSpace(contentProviderName) || string.IsNullOrWhiteSpace(methodName))
                    throw new Exception(Tr.Translate("The HTTP header does not contain the required parameters. " + "This may be because the configuration of the Internet proxy is not correct."));

                Assembly exe = Assembly.GetExecutingAssembly();
                // Only the executing assembly is searched, so the mapped value must be the full
                // name of a type defined in this assembly.
                Type aType = exe.GetType(contentProviderName);
                if (aType == null)
                    throw new Exception(string.Format(Tr.Translate("Class '{0}' has not been found"), contentProviderName));

                IAlfaRequestContext aReqContext = new AlfaWebRequestContext(context);
                IAlfaSessionState aSession = new AlfaWebSessionState(context.Session);


                // CreateInstance with an empty member name calls a public or non-public
                // constructor taking (IAlfaRequestContext, IAlfaSessionState); if the type is not
                // a ContentProvider, the cast throws and control goes to the catch.
                anObj = (ContentProvider)aType.InvokeMember("", BindingFlags.Instance | BindingFlags.Public |
                                                                               BindingFlags.CreateInstance | BindingFlags.NonPublic,
                                                               null, null, new object[] { aReqContext, aSession });

                anObj.PageUrl = anObjID;
                anObj.ScreenSize = GetSizeFromClientString(screenSizeStr);
                anObj.WindowSize = GetSizeFromClientString(windowSizeStr);
                SetDevicePixelRatio(anObj, context.Request.Headers["_devicePixelRatio"]);
                // InitSubSession runs before SubSession is read below.
                anObj.InitSubSession();
                //resets flags if ongoing
                if (anObj.SubSession.RequestServicingState.IsOngoing)
                {
                    // A flag that is still set means an earlier request on this sub-session has
                    // not cleared it. In that case the model source is rebuilt, the user is logged
                    // out without a log entry, and this request ends with
                    // WEB_REQUEST_EXECUTION_ABORTED.
                    anObj.SubSession.RereadModelSource();
                    anObj.SubSession.LogoutUser(false);
                    throw new AlfaException(AlfaError.WEB_REQUEST_EXECUTION_ABORTED, Tr.Translate("Servicing of your request has been aborted due to the execution timeout."));
                }
                anObj.SubSession.RequestServicingState.SetOngoing();

                // GetMethod(name) finds public methods only, and it is invoked with null
                // arguments, so the target must take no parameters.
                MethodInfo methodInfo = anObj.GetType().GetMethod(methodName);
                if (methodInfo == null)
                {
                    throw new Exception((string.Format(Tr.Translate("Method '{0}' has not been found in the class '{1}'"), methodName, contentProviderName)));
                }

                object[] parameters = null;
                methodInfo.Invoke(anObj, parameters);

                // FlushContent is optional and is looked up by name; it receives a single
                // argument, a new object from WebXmlObject.CreateResponseObject.
                methodInfo = anObj.GetType().GetMethod("FlushContent");
                if (methodInfo != null)
                {
                    parameters = new object[1];
                    parameters[0] = WebXmlObject.CreateResponseObject();
                    methodInfo.Invoke(anObj, parameters);
                }
                // On this path the flag is cleared only after both the method and the flush have
                // returned; any failure clears it in the catch instead.
                if (anObj.SubSession?.RequestServicingState != null) anObj.SubSession.RequestServicingState.ResetOngoing();
              
            }
            catch (Exception e)
            {
                e = AlfaWebApplication.GetException(e);

                ErrorState err = new ErrorState(e);

                // The log entry combines the raw URL, the referrer, the ErrorState error and the
                // exception message, and is written at info level.
                string sMsg = String.Format("ProcessRequest {0},{1}referral {2}{3}", context.Request.RawUrl, Environment.NewLine, context.Request.UrlReferrer, Environment.NewLine);
                sMsg += String.Format("ErrorStateError {0},{1}Exception {2}{3}", err.Error, Environment.NewLine, e.Message, Environment.NewLine);

                LogHelper.WriteInfo(LogSubjects.System, sMsg);


                if (anObj != null)
                {
                    if (anObj.SubSession?.RequestServicingState != null) anObj.SubSession.RequestServicingState.ResetOngoing();
                }

                // anObj is passed to CreateErrorObject even when it is null, and the result is
                // saved straight to the response output, so the client still gets a body on
                // failure.
                var obj = ContentProvider.CreateErrorObject(e, anObj);
                obj.Save((context.Response.Output));
            }
            finally
            {
                // Runs on both the success and the error path, releasing the sub-session and then
                // sending the buffered output.
                if (anObj != null)
                    anObj.ReleaseSubSession();
                context.Response.Flush();
            }
        }

        /// <summary>
        /// Splits the value on ';' and reads the first two items. For example, "1366;768" gives
        /// 1366x768, while a single item or "abc;768" keeps the 1920x1080 default; any further
        /// items are ignored.
        /// </summary>
        private System.Drawing.Size GetSizeFromClientString(string screenSizeStr)
        {
            System.Drawing.Size res = new System.Drawing.Size(1920, 1080); // default value

            AlfaStrArray items = new AlfaStrArray(screenSizeStr, ';');
            if (items.Count >= 2)
            {
                int width, height;
                var bWidthOk = int.TryParse(items[0], out width);
                var bHeightOk = int.TryParse(items[1], out height);
                if (bWidthOk && bHeightOk)
                {
                    // it is Ok!
                    res = new System.Drawing.Size(width, height);
                }
            }
            return res;
        }

        /// <summary>
        /// Parses with en-US, so "1.5" reads as 1.5 whatever the thread culture is; an empty or
        /// unparsable value leaves DevicePixelRatio unchanged.
        /// </summary>
        private void SetDevicePixelRatio(ContentProvider anObj, string aStr)
        {
            if (String.IsNullOrEmpty(aStr))
                return;

            float res;
            var myNumberFormat = new System.Globalization.CultureInfo("en-US");
            if (float.TryParse(aStr, System.Globalization.NumberStyles.Float, myNumberFormat, out res))
                anObj.DevicePixelRatio = res;
        }
        /// <summary>
        /// Both header values pass through AjaxReflectionMap, so clients send ids rather than type
        /// or method names; blank results are rejected by the caller, not here.
        /// </summary>
        public static (string contentProviderName, string methodName) GetReflectionInfoFromequestHeaders(System.Collections.Specialized.NameValueCollection headers)
        {
            string className = headers[AjaxHttpHandler.HeaderNameClass];

            string contentProviderName = AjaxReflectionMap.GetProviderName(className);

            string methodId = headers[AjaxHttpHandler.HeaderNameMethod];

            string methodName = AjaxReflectionMap.GetMethodName(methodId);

            return (contentProviderName, methodName);
        }


        /// <summary>
        /// false tells ASP.NET not to reuse a handler instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }


    }
}
