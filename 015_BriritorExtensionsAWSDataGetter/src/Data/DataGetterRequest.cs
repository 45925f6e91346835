using System.Collections.Generic;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AWSDataGetter.Data
{
    /// <summary>
    /// Settings of one data request, built for each service action call. Setting MaxResults marks
    /// it as set; until then IsMaxResultsSet is false and the service's own page size applies.
    /// </summary>
    public class DataGetterRequest : IDataGetterRequest
    {
        private int _maxResults;

        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string Region { get; set; }
        public string AccountNo { get; set; }
        public string ServerCertificatePath { get; set; }

        public int MaxResults
        {
            get { return _maxResults; }
            set
            {
                _maxResults = value;
                IsMaxResultsSet = true;
            }
        }

        public bool IsMaxResultsSet { get; private set; }

        public ResponseXmlFileInfo FileInfo { get; set; }
        public IDictionary<string, object> Parameters { get; set; }
        public ProxyDetail Proxy { get; set; }
    }
}
