/*
 * Builds a signed GET request that lists the tables of one storage account through the table
 * service, asking for JSON with full OData metadata. PrepareRequest sets the URI, adds headers and
 * signs, and adds no query parameters. It overrides the string to sign with a shorter layout than
 * StorageRestRequest uses: verb, Content-MD5, Content-Type, Date and the canonicalized resource,
 * with no canonicalized x-ms headers.
 */
using Briritor.Extensions.AzureIntegration.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace Briritor.Extensions.AzureIntegration.Data.Requests
{
    public class ListOfTablesRestRequest : StorageRestRequest
    {
        #region implementation BriritorRestRequest

        private IDictionary<string, string> _headers = new Dictionary<string, string>();

        public override HttpContent Content
        {
            get;
        }

        public override IDictionary<string, string> Headers
        {
            get
            {
                return _headers;
            }
        }

        public override HttpMethod Method
        {
            get
            {
                return HttpMethod.Get;
            }
        }


        private string _uri;

        public override string Uri
        {
            get
            {
                return _uri;
            }

            set
            {
                _uri = value;
            }
        }
        #endregion

        #region implementation StorageRestRequest

        private IDictionary<string, string> _parameters = new Dictionary<string, string>();

        public override IDictionary<string, string> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public override string UriPath
        {
            get
            {
                return "/Tables";
            }
        }
        #endregion

        public ListOfTablesRestRequest(string storageAccountName, string storageAccountKey) : base(storageAccountName, storageAccountKey)
        {

        }

        public override void PrepareRequest()
        {
            _uri = string.Format("https://{0}.table.core.windows.net/Tables", StorageAccountName);
            AddRequestHeaders();
            Sign();
        }

        private void AddRequestHeaders()
        {
            _headers.Add("Accept", "application/json;odata=fullmetadata");
            _headers.Add("x-ms-version", "2016-05-31");
            // The timestamp is read once and used for both x-ms-date and Date, so the two never
            // differ; Date is the one the string to sign in this class includes.
            string requestDate = DateTimeOffset.UtcNow.ToString("R");
            _headers.Add("x-ms-date", requestDate);
            _headers.Add("Date", requestDate);
            _headers.Add("DataServiceVersion", "3.0;NetFx");
        }

        /// <summary>
        /// A GET with no Content-MD5 or Content-Type gives GET, two empty lines, the date and then
        /// the canonicalized resource, each separated by a newline. With no parameters, the
        /// resource is a slash, the account name and the encoded /Tables path, because
        /// AddCanonicalizedParameters removes the newline that followed the path.
        /// </summary>
        protected override string GetStringToSign()
        {
            StringBuilder sb = new StringBuilder();

            // VERB
            sb.Append(Method.ToString());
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

            // CANONICALIZED RESOURCE
            sb.Append(GetCanonicalizedResource());

            return sb.ToString();
        }
    }
}
