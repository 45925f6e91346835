/*
 * Collects the outcome of a run of API calls: error flags and message, the resulting DataSet, an
 * OAuth2 token, the raw HTTP responses and counters for post, patch, delete and file operations.
 * The methods read Responses to build HttpStatus summaries, and only CheckOAuthError changes the
 * error fields. Response bodies are read by blocking on ReadAsStringAsync().Result, so each of
 * these calls waits for the content.
 */
using Microsoft.OpenApi.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Briritor.Extensions.APIIntegration
{
    public class APIResponseInfo
    {
        /// <summary>
        /// Responses starts as an empty list so the methods can enumerate it at once; Data and
        /// ResponseParameters stay null until assigned.
        /// </summary>
        public APIResponseInfo()
        {
            this.Responses = new List<ResponseInfo>();
        }

        public bool HasError;
        public bool HasInternalError;
        public bool HasExternalError;
        public bool HasOAuthError;
        public string ErrorMessage;

        public System.Data.DataSet Data;
        public OAuth2Token OAuth2Token;
        public List<ResponseInfo> Responses;
        public int PostCount;
        public int PatchCount;
        public int DeleteCount;
        public int FileCount = -1;
        public List<Parameter> ResponseParameters;

        /// <summary>
        /// Picks the message by precedence: an internal error returns ErrorMessage; an external
        /// error returns the body of the first response in the list, or ErrorMessage when there is
        /// none; with neither flag set ErrorMessage is returned anyway and may be null.
        /// </summary>
        public string GetFirstErrorMessage()
        {
            if (this.HasInternalError)
            {
                return this.ErrorMessage;
            }

            if (this.HasExternalError)
            {
                if (this.Responses != null && this.Responses.Count > 0)
                    return Responses[0].Response.Content.ReadAsStringAsync().Result;
                else
                    return this.ErrorMessage;
            }

            return this.ErrorMessage;
        }

        /// <summary>
        /// Builds one HttpStatus per response, in list order, with the requested URL, the URI the
        /// response message was sent to, the status code and the body text.
        /// </summary>
        public List<HttpStatus> GetHttpStatus()
        {
            List<HttpStatus> list = new List<HttpStatus>();
            foreach (ResponseInfo response in Responses)
            {
                var httpStatus = new HttpStatus();
                httpStatus.RequestUrl = response.RequestUrl;
                httpStatus.ResponseRequestUrl = response.Response.RequestMessage.RequestUri.OriginalString;
                httpStatus.HttpStatusCode = response.Response.StatusCode;
                httpStatus.ResponseContent = response.Response.Content.ReadAsStringAsync().Result;
                list.Add(httpStatus);
            }
            return list;
        }

        /// <summary>
        /// Finds the first response whose code is in HttpStatus.AuthErrorCodes (203, 403 or 401).
        /// On a match it sets HasError and HasOAuthError and stores the body as ErrorMessage; with
        /// no match or a null list it returns null and leaves the flags as they were.
        /// </summary>
        public HttpStatus CheckOAuthError()
        {
            if (this.Responses == null)
            {
                return null;
            }
            ResponseInfo responseInfo = this.Responses.FirstOrDefault(res => HttpStatus.AuthErrorCodes.Contains(res.Response.StatusCode));

            if (responseInfo == null)
            {
                return null;
            }
            var httpStatus = new HttpStatus();
            httpStatus.RequestUrl = responseInfo.RequestUrl;
            httpStatus.ResponseRequestUrl = responseInfo.Response.RequestMessage.RequestUri.OriginalString;
            httpStatus.HttpStatusCode = responseInfo.Response.StatusCode;
            httpStatus.ResponseContent = responseInfo.Response.Content.ReadAsStringAsync().Result;

            this.HasError = true;
            this.ErrorMessage = httpStatus.ResponseContent;
            this.HasOAuthError = true;
            return httpStatus;
        }

        /// <summary>
        /// Like CheckOAuthError but matches only status 203 and changes no error fields.
        /// </summary>
        public HttpStatus CheckError()
        {
            if (this.Responses == null)
            {
                return null;
            }
            ResponseInfo responseInfo = this.Responses.FirstOrDefault(res => res.Response.StatusCode == System.Net.HttpStatusCode.NonAuthoritativeInformation);

            if (responseInfo == null)
            {
                return null;
            }
            var httpStatus = new HttpStatus();
            httpStatus.RequestUrl = responseInfo.RequestUrl;
            httpStatus.ResponseRequestUrl = responseInfo.Response.RequestMessage.RequestUri.OriginalString;
            httpStatus.HttpStatusCode = responseInfo.Response.StatusCode;
            httpStatus.ResponseContent = responseInfo.Response.Content.ReadAsStringAsync().Result;

            return httpStatus;
        }

        /// <summary>
        /// Empties Responses and the tables of Data; flags, message, token and counters keep their
        /// values.
        /// </summary>
        public void Clear()
        {
            this.Responses.Clear();
            this.Data.Tables.Clear();
        }
    }
}
