/*
 * Holds HTTP helpers used by the translation services. TimedWebClient is an HttpClient whose
 * constructor takes a timeout in seconds. GoogleJsonData, Data and Translation mirror a
 * data.translations[].translatedText reply for JSON deserialization. Each static helper of
 * AlfaTranslationServicesHttpClient builds the final URL, creates a fresh client for the given
 * proxy inside a using block, clears its headers and adds the caller's headers, raises the timeout
 * if one is given, then delegates to an inherited request method. MakeGetRequest fills a GET
 * RestClientMethodInfo and goes through MakeRequest.
 */
using AlfaCore.Rest.v2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using MibeNor;
using Newtonsoft.Json;


namespace AlfaCore
{
    public class TimedWebClient : HttpClient
    {
        // Timeout in milliseconds, default = 20,000 msec = 20 sec
        private const int defaultTimeout = 20000;
        public TimedWebClient()
        {
            this.Timeout = TimeSpan.FromMilliseconds(defaultTimeout);
        }
        public TimedWebClient(int timeout)
        {
            // The timeout is in seconds: 15 gives 15,000 ms, while 0 or a negative value falls
            // back to the 20-second default.
            if (timeout <= 0)
            {
                this.Timeout = TimeSpan.FromMilliseconds(defaultTimeout);
            }
            else
            {
                this.Timeout = TimeSpan.FromMilliseconds(timeout * 1000);
            }
        }
    }
    public class GoogleJsonData
    {
        public Data Data { get; set; }
    }
    public class Data
    {
        public List<Translation> Translations { get; set; }
    }
    public class Translation
    {
        public string TranslatedText { get; set; }
    }
    public class AlfaTranslationServicesHttpClient : AlfaHttpClient, IDisposable
    {
        public AlfaTranslationServicesHttpClient(AlfaHttpProxy aProxy, string certificatePath = "") : base(aProxy, certificatePath)
        {
        }
        public static string MakeRequest(AlfaHttpProxy proxy, RestClientMethodInfo reqInfo, string reqContent, int serviceTimeout, string reqParams = "", bool bUnzip = false, Dictionary<string, string> headers = null, string headerToReturn = "")
        {
            string url = reqInfo.Url;
            if (!string.IsNullOrWhiteSpace(reqParams))
            {
                // reqParams is appended as a query string after "?", so it must not start with "?"
                // itself. For example, a Url ending in /translate with "q=hi" becomes
                // /translate?q=hi.
                url += "?" + reqParams;
            }
            string res = "";
            using (AlfaTranslationServicesHttpClient httpClient = new AlfaTranslationServicesHttpClient(proxy))
            {
                // Headers are cleared first, then each pair from headers is added in the
                // dictionary's enumeration order.
                httpClient.ClearHeader();

                if (headers != null)
                {
                    for (int i = 0; i < headers.Count; i++)
                    {
                        var header = headers.ElementAt(i);
                        httpClient.AddHeader(header.Key, header.Value);
                    }
                }

                // Only values above 30 replace the client's timeout. A value of 30 or less,
                // including 0, keeps the value set when the client was built.
                if (serviceTimeout > 30)
                {
                    httpClient.Timeout = serviceTimeout;
                }
                res = httpClient.MakeRequest(url, reqInfo, reqContent, bUnzip, headerToReturn, DEFAULT_USERAGENT, true);
            }
            return res;
        }

        public static Object MakeRequestForData(AlfaHttpProxy proxy, RestClientMethodInfo reqInfo, string reqContent, int serviceTimeout, string reqParams = "", bool bUnzip = false, Dictionary<string, string> headers = null)
        {
            string url = reqInfo.Url;
            if (!string.IsNullOrWhiteSpace(reqParams))
            {
                url += "?" + reqParams;
            }
            Object res = null;
            using (AlfaTranslationServicesHttpClient httpClient = new AlfaTranslationServicesHttpClient(proxy))
            {
                httpClient.ClearHeader();

                if (headers != null)
                {
                    for (int i = 0; i < headers.Count; i++)
                    {
                        var header = headers.ElementAt(i);
                        httpClient.AddHeader(header.Key, header.Value);
                    }
                }

                if (serviceTimeout > 30)
                {
                    httpClient.Timeout = serviceTimeout;
                }
                // Unlike MakeRequest, this passes the individual RestClientMethodInfo fields,
                // including the method name as text, and returns whatever object the base method
                // yields.
                res = httpClient.MakeRequestForData(url, reqInfo.MethodType.ToString(), reqInfo.Service, reqContent, reqInfo.ContentType, reqInfo.Authorization, reqInfo.AcceptEncoding, reqInfo.UploadFiles, DEFAULT_USERAGENT);
            }
            return res;
        }

        public static string MakeGetRequest(string url, AlfaHttpProxy aProxy, int aTimeout, string accept = "application/json", string acceptEncoding = "application/json; charset=UTF-8")
        {
            RestClientMethodInfo reqInfo = new RestClientMethodInfo
            {
                Accept = accept,
                MethodType = RestMethodTypes.GET
            };

            var parts = url.Split('/');
            string service = "";
            if (parts.Length > 2)
            {
                service = parts[0] + "/" + parts[1] + "/" + parts[2];
            }

            reqInfo.Service = service;
            reqInfo.Url = url;
            reqInfo.AcceptEncoding = acceptEncoding;
            // Goes through MakeRequest with no body or query string, so an aTimeout of 30 or less
            // keeps the client's default.
            return MakeRequest(aProxy, reqInfo, "", aTimeout, "", true);
        }

        /// <summary>
        /// Runs at the end of each using block in the static helpers; it forwards to Dispose(bool)
        /// and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Need to be able to call recursively to satisfy the pattern,
            // but for now there's nothing to do here.
        }
    }
}
