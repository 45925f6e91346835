/*
 * Bundles what a REST client needs for one call: the request, the unmarshaller for its response
 * file, proxy settings, certificate path and the directory for temporary response files.
 */
using Briritor.Extensions.CommandCentralDataImport.Interfaces;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.CommandCentralDataImport.Data
{
    public class ExecutionContext
    {
        public ICommandCentralRestRequest Request { get; set; }
        public IJsonUnmarshaller Unmarshaller { get; set; }
        public ProxyDetail ProxyDetail { get; set; }
        public string ServerCertificatePath { get; set; }
        public string TempResponseDirPath { get; set; }
    }
}
