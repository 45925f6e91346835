/*
 * Stands up a one-request HTTP listener on a free loopback port, stores a TechnopediaConfig XML
 * object that points at it, and runs the ITPlan class's OnGetImportData through a code handler,
 * with an import set whose file already holds stale text. The listener thread records the path
 * with query and the Authorization header of the request it gets and answers with a fixed XML
 * body. The asserts then check that request against the config's api and authorization attributes
 * and that the stale file now holds exactly that body. The listener must be running before
 * Execute, and the finally block stops it and removes the temporary directory.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AlfaCore;
using PrideRen;
using Microsoft.Extensions.DependencyInjection;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The sample import handler ADIF_DataFromCode_Test, found as the engine finds an ADIF import
    /// handler: it asks the configured Technopedia service (here a local HTTP listener) for the
    /// extended software list as XML, with the configured authorization, and writes the answer
    /// as the import set's file.
    /// </summary>
    public class TechnopediaImportDataTests
    {
        [Fact]
        public void TheImportFileHoldsTheServicesAnswer()
        {
            // Written by the listener thread and read by the asserts after Execute has returned.
            string request = null, authorization = null;
            // Port 0 makes the OS pick a free port; the probe is stopped at once so that
            // HttpListener can use the same port in its prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string baseUrl = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            // GetContext serves a single request. The thread is a background thread so that it
            // cannot keep the process alive if no request arrives.
            new Thread(() =>
            {
                // The empty catch absorbs the exception GetContext throws when the finally block
                // stops the listener before any request has come in.
                try
                {
                    HttpListenerContext ctx = listener.GetContext();
                    request = ctx.Request.Url.PathAndQuery;
                    authorization = ctx.Request.Headers["Authorization"];
                    byte[] bytes = Encoding.UTF8.GetBytes("<software><product_name>Office</product_name></software>");
                    ctx.Response.ContentType = "application/xml";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            // The "N" format gives 32 hex digits without hyphens, so each run gets a directory of
            // its own.
            string dir = Path.Combine(Path.GetTempPath(), "tp" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                AlfaRunTimeEnv.InitAssemblyManager();
                AlfaModelSource ms = new AlfaModelSource(true)
                {
                    Alias = new AlfaMSAlias(),
                    ServiceProvider = new ServiceCollection().AddOptions().BuildServiceProvider()
                };
                // The handler reads its service address, API path and authorization from this
                // object. The asserted path "/api/software_extended/" follows from baseUrl ending
                // in "/" and api being "api/".
                ms.ViewManager.XmlObjects.Add(new AlfaXmlObject
                {
                    Name = "TechnopediaConfig",
                    XmlDef = "<TechnopediaConfig active=\"true\" service=\"" + baseUrl + "\" api=\"api/\" authorization=\"Token abc\" />"
                });
                ADIF_ImportScheme scheme = new ADIF_ImportScheme { Name = "Technopedia" };
                ADIF_XmlImportSet importSet = new ADIF_XmlImportSet(scheme) { ImportFile = "software.xml" };
                // Writing "old" first lets the last assert prove that the file was replaced, not
                // just that it exists.
                File.WriteAllText(Path.Combine(dir, "software.xml"), "old");

                AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("ADIF_ImportHandler", "OnGetImportData")
                {
                    AssemblyName = "ITPlan",
                    AssemblyClass = "ITPlanSolution.ADIF_DataFromCode_Test"
                };
                handler.InitCodeExecutor(ms.AssemblyManager);
                // The arguments are passed in the order the method takes them: the import, the
                // import set and the target directory.
                handler.Execute(ms.Context, "OnGetImportData", new object[] { new ADIF_Import(), importSet, dir });

                Assert.Equal("/api/software_extended/?format=xml", request);
                Assert.Equal("Token abc", authorization);
                Assert.Equal("<software><product_name>Office</product_name></software>", File.ReadAllText(Path.Combine(dir, "software.xml")));
            }
            finally
            {
                // The listener is stopped before the directory is deleted; this also releases a
                // listener thread that is still waiting in GetContext.
                listener.Stop();
                Directory.Delete(dir, true);
            }
        }
    }
}
