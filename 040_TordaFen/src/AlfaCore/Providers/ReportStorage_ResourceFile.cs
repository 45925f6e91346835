/*
 * Report storage that MMStorageServiceConfigurator registers when the configured
 * ReportStorageTypes value is Resource.
 */
using AlfaApplicationServerInterface.MMStorageServices;

namespace AlfaCore.Providers
{
    public class ReportStorage_ResourceFile: IReportStorage
    {
        public void ReadAll()
        {
            
        }
    }
}
