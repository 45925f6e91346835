/*
 * AdapterServiceStatistics wraps a list of ADAPTERRUNTIMESTATS entries, each pairing a service
 * name with a connection name.
 */
using System.Collections.Generic;

namespace Briritor.Extensions.webMethodsIS
{
    public class AdapterServiceStatistics
    {
        public List<ADAPTERRUNTIMESTATS> AdptSrvList { get; set; }
    }

    public class ADAPTERRUNTIMESTATS
    {
        public string serviceName { get; set; }
        public string ConnectionName { get; set; }
    }
}
