/*
 * Calls ServiceNowReportsFetch.GetReports against a local service that answers every request with
 * status 500 and an empty body, for a scheme with one active entry importing incidents.csv. It
 * checks that exactly one request was made and that no incidents.csv was written to the temp
 * directory.
 */
using System.IO;
using AlfaCore;
using Briritor.Extensions.ServiceNowDataGetter;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 026: a report request that ServiceNow answers with an error saves no CSV file for the
    /// import, instead of an empty one read as if the fetch had succeeded.
    /// </summary>
    public class ServiceNowReportsFetchTests
    {
        [Fact]
        public void AFailedReportCallSavesNoFile()
        {
            // A random directory ending in a separator, since the file is checked as this path
            // plus its name; finally deletes it with its contents.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            try
            {
                using (var service = new LocalHttpService(r => (500, "")))
                {
                    var access = new ServiceAccessInfo { service = service.BaseUrl, apipath = "api/now", username = "u", password = "p", AutomaticSwitchToBasic = true };
                    var client = new ServiceNowHttpClient(access);
                    client.CreateHttpClient(null);
                    var scheme = new ADIF_ImportScheme();
                    scheme.Items.Add(new ADIF_ImportEntry(scheme) { ImportTable = "incidents.csv", ExecutionInstructions = "Incidents (Prod)", IsActive = true });
                    var fetch = new ServiceNowReportsFetch(new ServiceNowExtensionConfig(), null, dir, client) { ImportScheme = scheme };

                    fetch.GetReports(new ServiceNowDataConnection { DataConnectionName = "Prod", MaxRecordCount = 10, Timeout = 30 }, new EntryInfo { Name = "Incidents", ID = "r1" });

                    // One request shows the report was asked for once; the absent file shows the
                    // failed answer was not saved.
                    Assert.Single(service.RequestUrls);
                    Assert.False(File.Exists(dir + "incidents.csv"));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
