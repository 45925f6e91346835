/*
 * A response with an untyped error message and a list of SrvList rows, each a service name, invoke
 * count and last invoke time as strings.
 */
namespace Briritor.Extensions.webMethodsIS
{
    using System.Collections.Generic;

    public class SrvList
    {
        public string srvName { get; set; }
        public string noOfInvoke { get; set; }
        public string lastInvokeTime { get; set; }
    }

    public class ServiceListOutput
    {
        public object errorMessage { get; set; }
        public List<SrvList> srvList { get; set; }

    }
}
