/*
 * Implements IReportStorage with a ReadAll method whose body does nothing.
 */
using AlfaApplicationServerInterface.MMStorageServices;

namespace FenriDor.Providers
{
    public class ReportStorage_Database : IReportStorage
    {
        public void ReadAll()
        {
        }
    }
}
