/*
 * Implements IReportStorage with a ReadAll method whose body does nothing.
 */
using AlfaApplicationServerInterface.MMStorageServices;

namespace FenriDor.Providers
{
    public class ReportStorage_ResourceFile : IReportStorage
    {
        public void ReadAll()
        {
        }
    }
}
