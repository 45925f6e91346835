/*
 * Sends ServiceNow requests over one HttpClient that the owner builds with CreateHttpClient and
 * may rebuild when IsNewClientRequired asks for a longer timeout. CreateHttpClient must run before
 * any other method, since the rest use the client field and would fail while it is null.
 * GetServiceNowOathToken fills the bearer token that GET requests send. Basic authentication
 * replaces it only when no token is held and AutomaticSwitchToBasic is set, while the SOAP POST
 * always uses Basic. Every call blocks on .Result and returns the raw response, leaving status
 * checks and disposal to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Briritor.Extensions.Helpers;
using AlfaCore;
using AlfaCore.Net;
using System.Data;
using QuanoLix;
using System.Xml.Linq;


namespace Briritor.Extensions.ServiceNowDataGetter
{
    public class ServiceNowHttpClient
    {
        private HttpClient _httpclient;
        private ServiceAccessInfo _anSvcAccessInfo;
        /// <summary>
        /// Base64 of "username:password" in UTF-8, computed once in the constructor; user a with
        /// password b gives "a:b", sent as YTpi.
        /// </summary>
        private string sLoginBytes = string.Empty;
        /// <summary>
        /// Empty until GetServiceNowOathToken succeeds; a later failed token request leaves any
        /// earlier token in place.
        /// </summary>
        private string _accessToken = string.Empty;

        public ServiceNowHttpClient(ServiceAccessInfo anSvcAccessInfo)
        {
            // The copy carries only the listed fields, so useElevatedRights and ProxyConnection
            // stay unset here, and later changes to the caller's object do not reach this client.
            this._anSvcAccessInfo = new ServiceAccessInfo
            {
                service = anSvcAccessInfo.service,
                apipath = anSvcAccessInfo.apipath,
                oauthpath = anSvcAccessInfo.oauthpath,
                username = anSvcAccessInfo.username,
                password = anSvcAccessInfo.password,
                client_id = anSvcAccessInfo.client_id,
                client_secret = anSvcAccessInfo.client_secret,
                Proxy = anSvcAccessInfo.Proxy,
                AutomaticSwitchToBasic = anSvcAccessInfo.AutomaticSwitchToBasic,
            };

            // Precomputed value for the Basic header. UTF-8 keeps non-ASCII characters of the
            // user name or password intact.
            this.sLoginBytes = Convert.ToBase64String(new UTF8Encoding().GetBytes(anSvcAccessInfo.username + ":" + anSvcAccessInfo.password));
        }

        public void CreateHttpClient(AdditionalProxyInfo anAddProxyInfo)
        {
            // Disposes any earlier client before building its replacement.
            this._httpclient?.Dispose();

            WebProxy oWebProxy = new WebProxy();
            // Proxy choice: no info leaves an empty WebProxy; a non-blank User gives a
            // credentialed proxy for Url with an empty bypass list; otherwise a non-blank Url
            // gives a proxy without credentials; a blank User and Url leave the empty WebProxy.
            if (anAddProxyInfo != null)
            {
                if (!string.IsNullOrWhiteSpace(anAddProxyInfo?.User))
                {
                    NetworkCredential netCrt = new NetworkCredential(anAddProxyInfo?.User, anAddProxyInfo?.Password, anAddProxyInfo?.Domain);
                    oWebProxy = new WebProxy(anAddProxyInfo?.Url, anAddProxyInfo.ByPassOnLocal, new string[] { }, netCrt);
                }
                else if (!string.IsNullOrWhiteSpace(anAddProxyInfo?.Url))
                {
                    oWebProxy = new WebProxy(anAddProxyInfo.Url, anAddProxyInfo.ByPassOnLocal);
                }
            }
            this._httpclient = HttpClientUtils.CreateProxyHttpClientWithCertPath(oWebProxy, string.Empty);

            // service must be an absolute URI or the Uri constructor throws; it is the base that
            // relative paths such as oauthpath resolve against.
            this._httpclient.BaseAddress = new Uri(this._anSvcAccessInfo.service);
            // Default headers are reset and Accept set to XML; GET requests add their own Accept
            // value per request.
            this._httpclient.DefaultRequestHeaders.Clear();
            this._httpclient.DefaultRequestHeaders.Accept.Clear();
            this._httpclient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
        }

        /// <summary>
        /// Same as the other overload plus a request timeout in seconds; HttpClient rejects a zero
        /// or negative timeout, so iTimeOut must be positive here.
        /// </summary>
        public void CreateHttpClient(AdditionalProxyInfo anAddProxyInfo, int iTimeOut)
        {
            this._httpclient?.Dispose();

            WebProxy oWebProxy = new WebProxy();
            if (anAddProxyInfo != null)
            {
                if (!string.IsNullOrWhiteSpace(anAddProxyInfo?.User))
                {
                    NetworkCredential netCrt = new NetworkCredential(anAddProxyInfo?.User, anAddProxyInfo?.Password, anAddProxyInfo?.Domain);
                    oWebProxy = new WebProxy(anAddProxyInfo?.Url, anAddProxyInfo.ByPassOnLocal, new string[] { }, netCrt);
                }
                else if (!string.IsNullOrWhiteSpace(anAddProxyInfo?.Url))
                {
                    oWebProxy = new WebProxy(anAddProxyInfo.Url, anAddProxyInfo.ByPassOnLocal);
                }
            }

            this._httpclient = HttpClientUtils.CreateProxyHttpClientWithCertPath(oWebProxy, string.Empty);

            this._httpclient.Timeout = TimeSpan.FromSeconds(iTimeOut);
            this._httpclient.BaseAddress = new Uri(this._anSvcAccessInfo.service);
            this._httpclient.DefaultRequestHeaders.Clear();
            this._httpclient.DefaultRequestHeaders.Accept.Clear();
            this._httpclient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
        }


        /// <summary>
        /// Returns an empty string on success and a logged error message otherwise, so callers test
        /// the result for blank rather than catch exceptions.
        /// </summary>
        public string GetServiceNowOathToken()
        {
            string sErrMsg = string.Empty;

            try
            {
                // Password grant: client id and secret together with the user's name and password,
                // posted as a form to oauthpath relative to the base address.
                var formContent = new FormUrlEncodedContent(new[]{

                   new KeyValuePair<string, string>("grant_type", "password"),
                   new KeyValuePair<string, string>("client_id",  this._anSvcAccessInfo.client_id ),
                   new KeyValuePair<string, string>("client_secret",  this._anSvcAccessInfo.client_secret),
                   new KeyValuePair<string, string>("username", this._anSvcAccessInfo.username ),
                   new KeyValuePair<string, string>("password",  this._anSvcAccessInfo.password) });

                formContent.Headers.Remove("Content-Type");
                formContent.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                HttpResponseMessage oOauthResponse = this._httpclient.PostAsync(this._anSvcAccessInfo.oauthpath, formContent).Result;
                string sOauthResponseContent = oOauthResponse.Content.ReadAsStringAsync().Result;


                FileHelper.WriteLogs($"Complete Response from Server : \n {oOauthResponse} \n {oOauthResponse.ReasonPhrase}", eEntryType: AlfaLogEntryType.NONE);

                // Only a success status sets the token, taken from the JSON body parsed into
                // OauthResponse.
                if (oOauthResponse.IsSuccessStatusCode)
                {
                    OauthResponse oOauthDetails = JsonConvert.DeserializeObject<OauthResponse>(sOauthResponseContent);
                    this._accessToken = oOauthDetails.AccessToken;
                }
                else
                {
                    // A failed status only produces a message, chosen by whether Basic fallback is
                    // enabled; the stored token is not cleared.
                    if (_anSvcAccessInfo.AutomaticSwitchToBasic)
                    {
                        sErrMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWAUTHFAILED_RETRYBASIC);
                    }
                    else
                    {
                        sErrMsg = Briritor.Extensions.Helpers.ExtensionsTr.Tr(BriritorServiceNowConstants.SNOWAUTHFAILED_OAUTHFAILED);
                    }
                }
            }
            catch (Exception ex) when (ex.HasInnerExceptionOfType(typeof(System.Security.Authentication.AuthenticationException)))
            {
                // Filters are tried in order: authentication failures and JSON reader errors each
                // add their own suffix to the formatted service message, and any other exception
                // adds the combined text of all exceptions.
                sErrMsg = string.Format(BriritorServiceNowConstants.SNOWAUTHFAILED_MESSAGE, _anSvcAccessInfo.service) + BriritorServiceNowConstants.SNOWCLIENTERROR_CERTIFICATERROR;
            }
            catch (Exception ex) when (ex.HasInnerExceptionOfType(typeof(Newtonsoft.Json.JsonReaderException)))
            {
                sErrMsg = string.Format(BriritorServiceNowConstants.SNOWAUTHFAILED_MESSAGE, _anSvcAccessInfo.service) + BriritorServiceNowConstants.SNOWCLIENTERROR_JSONFORMATERROR;
            }
            catch (Exception ex)
            {
                sErrMsg = string.Format(BriritorServiceNowConstants.SNOWAUTHFAILED_MESSAGE, _anSvcAccessInfo.service) + ex.GetCombinedMessageFromAllExceptions();
            }

            if (!string.IsNullOrWhiteSpace(sErrMsg))
            {
                FileHelper.WriteLogs(sErrMsg, null, AlfaLogEntryType.ERROR);
            }
            return sErrMsg;
        }

        /// <summary>
        /// The URL is plain concatenation of service, apipath when bUseApiPath is true, and
        /// anQueryPramUrl, so the parts must carry their own slashes; "S/" + "api/" + "x" gives
        /// "S/api/x". The result is absolute, so BaseAddress plays no part.
        /// </summary>
        public HttpResponseMessage GetHttpResponse(string anQueryPramUrl, bool bAppJson = true, bool bUseApiPath = false)
        {
            var sPath = bUseApiPath ? _anSvcAccessInfo.apipath : string.Empty;

            HttpRequestMessage req = new HttpRequestMessage {
                Method = HttpMethod.Get,
                RequestUri = new Uri(this._anSvcAccessInfo.service + sPath + anQueryPramUrl)
            };
            FileHelper.WriteToLogHelper(req.RequestUri.ToString(), LogSubjects.REST, LogHelperType.Info);
            if (!bAppJson)
            {
                req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
            }
            else
            {
                req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            }

            // Bearer token wins; Basic is sent only when no token is held and
            // AutomaticSwitchToBasic is set; with neither, the request carries no Authorization
            // header.
            if (!string.IsNullOrWhiteSpace(_accessToken))
            {
                req.Headers.Add("Authorization", "Bearer " + _accessToken);
            }
            else if (_anSvcAccessInfo.AutomaticSwitchToBasic)
            {
                req.Headers.Authorization = new AuthenticationHeaderValue("Basic", this.sLoginBytes);
            }

            // Blocks until the response arrives and returns it without checking the status code.
            return _httpclient.SendAsync(req).Result;
        }

        /// <summary>
        /// SOAP insertMultiple call: anQueryPramUrl must be a full absolute URL on its own, and the
        /// SOAPAction header is built from sSnowServiceName.
        /// </summary>
        public HttpResponseMessage GetHttpResponse(string sSnowServiceName, string anQueryPramUrl, string soapEnvelope, Encoding oEncoding)
        {
            HttpRequestMessage req = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(anQueryPramUrl)
            };

            FileHelper.WriteToLogHelper(req.RequestUri.ToString(), LogSubjects.REST, LogHelperType.Info);

            HttpContent content = new StringContent(soapEnvelope, oEncoding);
            req.Headers.Add("SOAPAction", $"http://www.service-now.com/{sSnowServiceName}/insertMultiple");
            req.Headers.Authorization = new AuthenticationHeaderValue("Basic", this.sLoginBytes);
            req.Content = content;
            // Replaces the content type StringContent set from oEncoding with a fixed text/xml
            // utf-8 value.
            req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("text/xml; charset=utf-8");

            // ResponseHeadersRead returns once headers arrive and the body is read later from the
            // stream, so the caller must read and dispose the response.
            return _httpclient.SendAsync(req, HttpCompletionOption.ResponseHeadersRead).Result;
        }

        /// <summary>
        /// Tells the caller whether to rebuild with a longer timeout; a client built with 60
        /// seconds gives true for 120, and false for 30 or 0, since 0 or less asks for nothing.
        /// </summary>
        public bool IsNewClientRequired(int iTimeOut)
        {
            int iClientTimesOut = (int)_httpclient.Timeout.TotalSeconds;

            if ((iTimeOut > 0) && (iClientTimesOut < iTimeOut))
            {
                return true;
            }
            return false;
        }
    }
}
