/*
 * Abstract base for storage-service REST requests signed with the account's shared key. Subclasses
 * supply the method, headers, query parameters and UriPath, then call Sign once everything that
 * must be covered is in place. Sign builds the string to sign from fixed standard-header slots,
 * the canonicalized x-ms headers and the canonicalized resource, hashes it with the decoded
 * account key and adds a SharedKey Authorization header. Each step is virtual, so a subclass such
 * as the table request can use a different layout.
 */
using Briritor.Extensions.AzureIntegration.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    public abstract class StorageRestRequest : AzureRestRequest
    {
        public string StorageAccountName
        {
            get;
        }

        public string StorageAccountKey
        {
            get;
            set;
        }

        public StorageRestRequest(string accountName, string accountKey)
        {
            StorageAccountName = accountName;
            StorageAccountKey = accountKey;
        }

        public abstract string UriPath
        {
            get;
        }

        /// <summary>
        /// Sign adds the Authorization header itself, so it must run last and only once.
        /// StorageAccountKey must be valid base64 or Convert.FromBase64String throws a
        /// FormatException, and the header reads SharedKey, the account name, a colon and the
        /// base64 hash.
        /// </summary>
        protected virtual void Sign()
        {
            string stringToSign = GetStringToSign();
            byte[] key = Convert.FromBase64String(StorageAccountKey);
            byte[] hash = CryptoHelper.ComputeSHA256HashWithKey(stringToSign, key);
            string signature = Convert.ToBase64String(hash);
            string authorizationHeader = "SharedKey " + StorageAccountName + ":" + signature;
            Headers.Add("Authorization", authorizationHeader);
        }

        /// <summary>
        /// Each standard header fills one slot, left empty when the header is absent, so the
        /// positions never shift; a GET with none of them starts with GET followed by twelve
        /// newlines, then the x-ms lines and the resource.
        /// </summary>
        protected virtual string GetStringToSign()
        {
            StringBuilder sb = new StringBuilder();

            // VERB
            sb.Append(Method.ToString());
            sb.Append("\n");

            // CONTENT-ENCODING
            if (Headers.Keys.Contains("Content-Encoding"))
            {
                sb.Append(Headers["Content-Encoding"]);
            }
            sb.Append("\n");

            // CONTENT-LANGUAGE
            if (Headers.Keys.Contains("Content-Language"))
            {
                sb.Append(Headers["Content-Language"]);
            }
            sb.Append("\n");

            // CONTENT-LENGTH
            if (Headers.Keys.Contains("Content-Length"))
            {
                sb.Append(Headers["Content-Length"]);
            }
            sb.Append("\n");

            // CONTENT-MD5
            if (Headers.Keys.Contains("Content-MD5"))
            {
                sb.Append(Headers["Content-MD5"]);
            }
            sb.Append("\n");

            // CONTENT-TYPE
            if (Headers.Keys.Contains("Content-Type"))
            {
                sb.Append(Headers["Content-Type"]);
            }
            sb.Append("\n");

            // DATE
            if (Headers.Keys.Contains("Date"))
            {
                sb.Append(Headers["Date"]);
            }
            sb.Append("\n");

            // IF-MODIFIED-SINCE
            if (Headers.Keys.Contains("If-Modified-Since"))
            {
                sb.Append(Headers["If-Modified-Since"]);
            }
            sb.Append("\n");

            // IF-MATCH
            if (Headers.Keys.Contains("If-Match"))
            {
                sb.Append(Headers["If-Match"]);
            }
            sb.Append("\n");

            // IF-NONE-MATCH
            if (Headers.Keys.Contains("If-None-Match"))
            {
                sb.Append(Headers["If-None-Match"]);
            }
            sb.Append("\n");

            // IF-UNMODIFIED-SINCE
            if (Headers.Keys.Contains("If-Unmodified-Since"))
            {
                sb.Append(Headers["If-Unmodified-Since"]);
            }
            sb.Append("\n");

            // RANGE
            if (Headers.Keys.Contains("Range"))
            {
                sb.Append(Headers["Range"]);
            }
            sb.Append("\n");

            // CANONICALIZED HEADERS
            sb.Append(GetCanonicalizedHeaders());

            // CANONICALIZED RESOURCE
            sb.Append(GetCanonicalizedResource());

            return sb.ToString();
        }

        /// <summary>
        /// Picks each header whose lowercased name contains x-ms, sorts the names, and writes each
        /// as lowercase name, colon, value and newline; with x-ms-version and x-ms-date set, the
        /// x-ms-date line comes first.
        /// </summary>
        protected virtual string GetCanonicalizedHeaders()
        {
            StringBuilder sb = new StringBuilder();
            List<string> xMsHeadersKeys = this.Headers.Keys.Where(k => k.ToLower().Contains("x-ms")).ToList();
            xMsHeadersKeys.Sort();
            foreach (string header in xMsHeadersKeys)
            {
                sb.Append(string.Format("{0}:{1}", header.ToLower(), Headers[header]));
                sb.Append("\n");
            }
            return sb.ToString();
        }

        protected virtual string GetCanonicalizedResource()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("/");
            sb.Append(StorageAccountName);
            sb.Append(CryptoHelper.UriEncode(this.UriPath, false));
            sb.Append("\n");

            AddCanonicalizedParameters(sb);

            return sb.ToString();
        }

        /// <summary>
        /// Writes each sorted parameter as lowercase, URL-decoded name, colon and decoded value
        /// plus a newline, then removes the last character: the final parameter's newline or, with
        /// no parameters, the newline after the path.
        /// </summary>
        protected void AddCanonicalizedParameters(StringBuilder canonicalizedResource)
        {
            List<string> parametersKey = new List<string>(this.Parameters.Keys);
            parametersKey.Sort();
            foreach (string key in parametersKey)
            {
                string paramValue = GetCanonicalizedParameterValue(Parameters[key]);
                canonicalizedResource.Append(string.Format("{0}:{1}", WebUtility.UrlDecode(key.ToLower()), WebUtility.UrlDecode(paramValue)));
                canonicalizedResource.Append("\n");
            }
            //remove the last empty line \n
            canonicalizedResource.Remove(canonicalizedResource.Length - 1, 1);
        }

        /// <summary>
        /// A value with commas is split, sorted and rejoined, so b,a becomes a,b; other values pass
        /// through unchanged. The value must not be null, since Contains is called on it.
        /// </summary>
        protected string GetCanonicalizedParameterValue(string paramValue)
        {
            //if comma is present, the parameters must be sorted in lexicographical order
            if (paramValue.Contains(","))
            {
                List<string> paramList = paramValue.Split(',').ToList();
                paramList.Sort();
                return string.Join(",", paramList);
            }
            else
            {
                return paramValue;
            }
        }
    }
}
