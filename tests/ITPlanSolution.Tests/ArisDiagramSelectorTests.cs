/*
 * Runs a small HTTP server on a loopback port that logs each request and answers ARIS-style calls:
 * a token for the sign-in POST, one EPC model for the model search, and an empty JSON object for
 * anything else. The ARIS configuration points at that server. The diagram selector view handler
 * is loaded by name and run through OnEnterView and then OnGetPresentationData on a list whose
 * context instance holds the search text. The test checks the listed row and the logged requests.
 * The listener is stopped in a finally block, which also ends the server thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen;
using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The ARIS diagram selector's model search (opened directly, without a class mapping), found
    /// by name as the engine finds a view handler: on the connection chosen in the selector it
    /// signs in to ARIS (here a local HTTP listener), asks for the models whose name holds the search text with the session token, lists them
    /// with name, description and type, and signs out.
    /// </summary>
    public class ArisDiagramSelectorTests
    {
        [Fact]
        public void TheSearchListsTheModelsArisFindsByName()
        {
            // The server thread writes this log and the test thread reads it, so both sides lock
            // on it.
            List<string> requests = new List<string>();
            // Binding to port 0 lets the OS choose a free port; the port is read and the probe
            // stopped so that the HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string baseUrl = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Thread server = new Thread(() =>
            {
                // One request is served at a time, on this thread.
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once the listener is stopped, and the catch then ends the
                    // thread.
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    // The path and query are URL-decoded, so the assertions can match plain text
                    // such as spaces and *cash*.
                    string request = ctx.Request.HttpMethod + " " + WebUtility.UrlDecode(ctx.Request.Url.PathAndQuery);
                    lock (requests) requests.Add(request);
                    // This default empty object answers every other request, including the
                    // sign-out DELETE.
                    string body = "{}";
                    // The token POST returns session token T1; the models GET returns one MODEL
                    // item with AT_NAME and AT_DESC attributes and the type name EPC.
                    if (request.StartsWith("POST /umc/api/tokens"))
                        body = "{\"token\":\"T1\"}";
                    else if (request.StartsWith("GET /abs/api/models/"))
                        body = "{\"item_count\":1,\"items\":[{\"kind\":\"MODEL\",\"guid\":\"g1\",\"apiname\":\"MT_EEPC\",\"typename\":\"EPC\",\"attributes\":["
                            + "{\"apiname\":\"AT_NAME\",\"value\":\"Order to cash\"},{\"apiname\":\"AT_DESC\",\"value\":\"Sales process\"}]}]}";
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true };
            server.Start();
            try
            {
                AlfaRunTimeEnv.InitAssemblyManager();
                AlfaModelSource ms = new AlfaModelSource(true)
                {
                    Alias = new AlfaMSAlias(),
                    ServiceProvider = new ServiceCollection().AddOptions().BuildServiceProvider()
                };
                // Using baseUrl as the service sends every ARIS call the handler makes to the
                // local listener.
                ms.ViewManager.XmlObjects.Add(new AlfaXmlObject
                {
                    Name = "ArisApiConfig",
                    XmlDef = "<ArisApiConfig active=\"true\"><ArisApiConnection name=\"Prod\" service=\"" + baseUrl + "\" "
                        + "aris_db=\"United Motor Group\" /></ArisApiConfig>"
                });
                AlfaClass dbConnClass = new AlfaClass("ARIS_DBConnection", 2001);
                dbConnClass.AddProperty(new AlfaProperty("Connection", AlfaValueType.String, false));
                dbConnClass.CreateGlobalProperties();
                AlfaClass linkClass = new AlfaClass("ArisDiagramLink", 2002);
                linkClass.CreateGlobalProperties();
                AlfaClass searchClass = new AlfaClass("ArisDiagramSearch", 2003);
                searchClass.AddProperty(new AlfaProperty("SearchString", AlfaValueType.String, false));
                searchClass.CreateGlobalProperties();
                ms.Classes.Add(dbConnClass);
                ms.Classes.Add(linkClass);
                ms.Classes.Add(searchClass);
                AlfaInstance dbConn = ms.CreateTmpInstance(dbConnClass);
                dbConn.PutValue("Connection", "Prod");
                AlfaInstance search = ms.CreateTmpInstance(searchClass);
                // This search text must reappear in the model query as the AT_NAME=*cash* filter.
                search.PutValue("SearchString", "cash");

                AlfaView view = new AlfaView(ms, new AlfaViewDef(), "1");
                // The selector's cmbConnection context value points at the DB connection, whose
                // Connection Prod names the configured ARIS connection.
                view.PutCntxValue("cmbConnection", new AlfaRefValue(dbConn.Reference));
                AlfaPresentationDataSet list = new AlfaPresentationDataSet(view, new AlfaControl(view, new AlfaControlDef(), "1.1"))
                {
                    // The search instance supplies the SearchString the handler reads.
                    ContextInstance = search
                };

                AlfaCodeHandler_AutoMethods handler = new AlfaCodeHandler_AutoMethods("ViewHandler", "OnEnterView,OnGetPresentationData")
                {
                    AssemblyName = "ITPlan",
                    AssemblyClass = "ITPlanSolution.Aris_DiagramSelector"
                };
                handler.InitCodeExecutor(ms.AssemblyManager);
                // OnEnterView runs on the view first; OnGetPresentationData then runs on the list
                // bound to that same view.
                handler.Execute(ms.Context, "OnEnterView", new object[] { view });
                handler.Execute(ms.Context, "OnGetPresentationData", new object[] { list });

                // A null CaptionBarException means the search raised no error for the list to
                // show.
                Assert.Null(list.CaptionBarException);
                Assert.NotNull(list.DataSet);
                Assert.Equal(1, list.DataSet.Count);
                // The NAME, DESCR and TYPE columns come from the AT_NAME attribute, the AT_DESC
                // attribute and the typename of the model item.
                Assert.Equal("Order to cash", list.DataSet.GetString(0, "NAME"));
                Assert.Equal("Sales process", list.DataSet.GetString(0, "DESCR"));
                Assert.Equal("EPC", list.DataSet.GetString(0, "TYPE"));
                lock (requests)
                {
                    // The search GET must target the database from aris_db and carry both the
                    // session token T1 and the name filter.
                    Assert.Contains(requests, r => r.StartsWith("GET /abs/api/models/United Motor Group?") && r.Contains("umcsession=T1") && r.Contains("AT_NAME=*cash*"));
                    // Signing out deletes the same token that sign-in returned.
                    Assert.Contains(requests, r => r == "DELETE /umc/api/tokens/T1");
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
