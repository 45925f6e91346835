/*
 * Serves publication requests through a content provider created per request by
 * InternalBrowserContentProviderFactory. A PubSourceContentProvider that should render output gets
 * an on-load script, and its rendered HTML goes both to the response and to a temporary file whose
 * path is handed back to the provider. One that should not render generates its internal output
 * instead. Any other provider is treated as a publication generator, and its outcome is reported
 * as a plain-text status. Alfa Ajax requests skip all of this and are answered by AjaxHttpHandler.
 */
using SolnoLor.Common;
using QuanoLix;
using AlfaCore;
using TelbeVo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;

namespace SolnoLor {
    using System.Net.Http;
    public partial class PubSource : SolnoLor.Application {
        protected override void AddHeaderScripts() {
            IAlfaRequestContext context = new AlfaWebRequestContext(this.Context);
            IAlfaSessionState sessionState = new AlfaWebSessionState(this.Session);
            // The provider is created here, during header script setup, and kept in _provider for
            // Render.
            this._provider = InternalBrowserContentProviderFactory.CreateContentProvider(context, sessionState);
            PubSourceContentProvider provider = this._provider as PubSourceContentProvider;
            if (provider != null) {
                if (provider.ShouldRenderOutput) {
                    try {
                        string onLoadScript = provider.CreateOnLoadScript();
                        this.AddOnLoadCustomScript(onLoadScript, provider.InitialSubsessionId);
                    }
                    catch (Exception ex) {
                        // A script failure is kept in Errors and replaced by a small error page
                        // showing the message and stack trace, which Render then writes in place
                        // of the base page.
                        this.Errors.Add(ex);
                        _errorPage = new GenericControl("html");
                        GenericControl body = _errorPage.CreateControl("body");
                        GenericControl div = body.CreateControl("div");
                        div.InnerText = ex.Message + "(" + ex.StackTrace + ")";
                        div.CreateContent();
                    }
                }
                else {
                    provider.GenerateInternalOutput(); 
                }
            }
            else {
                GeneratePublicationImage();
            }
        }

        private void GeneratePublicationImage() {
            var resp = this.Response;
            try {
                // A provider that is not a PublicationGeneratorContentProvider, or a null
                // provider, throws here and is reported through SetPublicationException.
                var publicationProvider = (PublicationGeneratorContentProvider)this._provider;
                publicationProvider.HandlePublicationRequest();

                SetPublicationSuccess(resp);
            }
            catch (Exception ex) {
                SetPublicationException(resp, ex);
            }
        }

        private static void SetPublicationSuccess(HttpResponse resp) {
            resp.StatusCode = 201;
            resp.StatusDescription = "Created";
            resp.ContentType = "text/plain";
            resp.Write("OK");
        }

        /// <summary>
        /// Failure is answered with status 206 and the exception message as plain text, while
        /// success uses 201 and 'OK'.
        /// </summary>
        private static void SetPublicationException(HttpResponse resp, Exception ex) {
            resp.StatusCode = 206;
            resp.StatusDescription = "Error";
            resp.ContentType = "text/plain";
            resp.Write(ex.Message);
        }

        /// <summary>
        /// Writes nothing when the provider is not a rendering PubSourceContentProvider, so only
        /// text written directly to the Response goes out.
        /// </summary>
        protected override void Render(HtmlTextWriter writer) {
            PubSourceContentProvider provider = this._provider as PubSourceContentProvider;
            if (provider != null && provider.ShouldRenderOutput) {
                // The temporary path is joined directly with a new GUID and '.html', with no
                // separator added.
                string filePath = new StringBuilder(AlfaCore.AlfaRunTimeEnv.TmpPhysicalPath).Append(QuanoLix.AlfaGuid.New()).Append(".html").ToString();
                using (StringWriter sw = new StringWriter()) {
                    string html;
                    using (HtmlTextWriter ahtmlwrite = new HtmlTextWriter(sw)) {
                        if (this._errorPage == null) {
                            base.Render(ahtmlwrite);
                        }
                        else {
                            this._errorPage.RenderHtml(ahtmlwrite);
                        }
                        ahtmlwrite.Flush();
                    }

                    html = sw.ToString();
                    using (StreamWriter fileStreamWriter = new StreamWriter(filePath)) {
                        // The same HTML is written to the file and to the page writer at once, and
                        // both writes are awaited before the file is closed.
                        Task.WaitAll(fileStreamWriter.WriteAsync(html), writer.WriteAsync(html));
                    }
                }

                // The provider receives the file path only after the file has been fully written.
                provider.SetRenderedPageFilePath(filePath);
            }
        }

        private List<Exception> Errors = new List<Exception>();
        private SolnoLor.Common.ContentProvider _provider = null;
        private GenericControl _errorPage = null;

        protected override void Page_Load(object sender, EventArgs e) {                     
            // Alfa Ajax requests bypass the Application page load entirely.
            if (AjaxHttpHandler.IsAlfaAjaxRequest(this.Request)) {
                AjaxHttpHandler handler = new AjaxHttpHandler();
                handler.ProcessRequest(this.Context);
                try {
                    // Ends the response after the Ajax handler so no page output follows;
                    // exceptions from End are ignored.
                    this.Response.End();
                }
                catch { }
            }
            else{
                base.Page_Load(sender, e);
            }
        }
    }
}
