/*
 * Says which resource operation to call: resource, operation id, REST method, parameter filter and
 * resource info; paging is on by default.
 */
using AlfaCore;

namespace Briritor.Extensions.APIIntegration
{
    public class ResourceFilter
    {
        public bool Paging { get; set; } = true;
        public string Resource { get; set; }
        public AlfaDataSet ParamFilter { get; set; }
        public RestMethod RestMethod { get; set; }
        public string OperationId { get; set; }
        public GAIResource ResourceInfo { get; set; }
    }
}
