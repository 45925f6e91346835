using System.Collections.Generic;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.AWSDataGetter
{
    /// <summary>
    /// Everything one service action call needs: the action and its service, the parameters, the
    /// credentials and account of the data connection, the region (empty for the calls that have
    /// none), the proxy and certificate, and the retry settings used on throttling.
    /// </summary>
    public class ServiceActionExecutionContext
    {
        public string ServiceAction { get; set; }
        public string ServiceName { get; set; }
        public IDictionary<string, object> Parameters { get; set; }

        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string AccountNo { get; set; }
        public string Region { get; set; }

        public string ServerCertPath { get; set; }
        public ProxyDetail Proxy { get; set; }

        /// <summary>
        /// At most MaxRetries further attempts are made on throttling, each waiting longer, but
        /// never more than MaxWaitTime seconds.
        /// </summary>
        public bool ShouldRetry { get; set; }
        public int MaxRetries { get; set; }
        public int MaxWaitTime { get; set; }
    }
}
