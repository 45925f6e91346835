/*
 * Runs the Cumulocity import handler against a local HTTP service. The service answers group
 * queries with one group and every other query with one device. The host configuration has one
 * connection with two data connections, and the import set selects only Tenant1.Pumps. The
 * OnGetImportData job writes the import file into a new temp folder. The test then checks the
 * file's contents, the inventory request's filters and the sign-in header that the service
 * recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AlfaCore;
using Briritor.Extensions.CumulocityDataGetter.Invoker;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 022: the Cumulocity data getter, found as the engine finds the import handler of the
    /// extension Cumulocity, reads a tenant's inventory and writes the import file.
    /// </summary>
    public class CumulocityTests
    {
        /// <summary>
        /// Both answers report totalPages 1, so each answer is the only page of its query.
        /// </summary>
        private const string Groups = "{\"managedObjects\":[{\"id\":\"7\",\"name\":\"Plant A\"}],\"statistics\":{\"totalPages\":1}}";
        /// <summary>
        /// The device names group 7 as its asset parent and has hardware and position fragments;
        /// the test looks for each of these in the written file.
        /// </summary>
        private const string Devices = "{\"managedObjects\":[{\"id\":\"42\",\"name\":\"Pump 1\",\"type\":\"c8y_Device\",\"owner\":\"admin\","
            + "\"assetParents\":{\"references\":[{\"managedObject\":{\"id\":\"7\",\"name\":\"Plant A\"}}]},"
            + "\"c8y_Hardware\":{\"model\":\"P-100\",\"revision\":\"2\",\"serialNumber\":\"SN9\"},\"c8y_Position\":{\"lat\":\"48.1\"}}],"
            + "\"statistics\":{\"totalPages\":1}}";

        [Fact]
        public void ImportHandlerWritesTheInventoryOfTheSelectedDataConnection()
        {
            // A request whose query contains c8y_IsDeviceGroup gets the group answer; every other
            // request gets the device answer.
            using (var service = new LocalHttpService(r => (200, r.Url.Query.Contains("c8y_IsDeviceGroup") ? Groups : Devices)))
            {
                var host = new ExtensionHost();
                host.DefineExtension(AlfaExtensions.Cumulocity, typeof(CumulocityInvoker).Assembly);
                host.AddXmlObject("CumulocityConfig",
                    "<CumulocityConfig><CumulocityConnection Name=\"Tenant1\" Url=\"" + service.BaseUrl + "\" Tenant=\"t1\" UserName=\"reader\" Password=\"pw\">"
                    + "<DataConnectivityInfo><DataConnection Name=\"Pumps\"><Inventory><Filter Type=\"type\"><Value>c8y_Device</Value></Filter>"
                    + "<Filter Type=\"group\"><Value>Plant A</Value></Filter></Inventory></DataConnection>"
                    + "<DataConnection Name=\"Other\"/></DataConnectivityInfo></CumulocityConnection></CumulocityConfig>");

                AlfaExecutable handler = host.Extensions.CreateCodeHandler<AlfaExecutable>(AlfaExtensions.Cumulocity, "ADIF_ImportHandler", "");

                var scheme = new ADIF_ImportScheme { Name = "Cumulocity import", Assistant = "Cumulocity" };
                // ExecutionInstructions names the connection and then the data connection,
                // separated by a dot: Tenant1 and Pumps here, so Other is not used.
                var importSet = new ADIF_XmlImportSet(scheme) { Assistant = "Cumulocity", ExecutionInstructions = "Tenant1.Pumps", ImportFile = "c8y.xml" };
                scheme.Items.Add(importSet);
                // A new GUID keeps the folder unique, and the trailing separator is needed because
                // the file is later read as dir plus the file name.
                string dir = Path.Combine(Path.GetTempPath(), "c8y" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(dir);
                try
                {
                    ExtensionHost.CallJob(handler, "ADIF_ImportHandler", "OnGetImportData", new ADIF_Import(), importSet, dir);

                    string xml = File.ReadAllText(dir + "c8y.xml");
                    Assert.Contains("<id>42</id>", xml);
                    Assert.Contains("<model>P-100</model>", xml);
                    Assert.Contains("<AssetParent>", xml);
                    Assert.Contains("<ManagedObjectGroup>", xml);
                    // The position fragment's lat key shows up as a name element in the written
                    // file.
                    Assert.Contains("<name>lat</name>", xml);
                }
                finally
                {
                    Directory.Delete(dir, true);
                }

                // the group name of the filter is sent as the group's id, only the selected data
                // connection is read, and the tenant's user signs in
                string inventoryRequest = service.RequestUrls.Single(u => !u.Contains("c8y_IsDeviceGroup"));
                Assert.Contains("type eq 'c8y_Device'", inventoryRequest);
                // Plant A reaches the query as 7, the id the group answer gives for that name.
                Assert.Contains("bygroupid(7)", inventoryRequest);
                // The credentials are the tenant, a slash and the user, then a colon and the
                // password, so t1/reader:pw is Base64 encoded after Basic.
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("t1/reader:pw")), service.Authorizations[0]);
            }
        }
    }
}
