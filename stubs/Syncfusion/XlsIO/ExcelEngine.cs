// Stand-in for Syncfusion XlsIO's ExcelEngine (not served by NuGet): the entry point that owns the
// Excel application object; the workbooks are ClosedXML workbooks.
using System;
using Syncfusion.XlsIO.Implementation;

namespace Syncfusion.XlsIO
{
    public class ExcelEngine : IDisposable
    {
        private readonly ApplicationImpl application = new ApplicationImpl();

        public IApplication Excel => application;

        public void Dispose()
        {
            application.Close();
        }
    }
}
