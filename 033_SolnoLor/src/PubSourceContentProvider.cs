/*
 * Renders a view, presentation object or legend without requiring login, either as markup returned
 * inside a script or as SVG stored in export data. Both entry points replace the request arguments
 * with an empty request, load the export context data and check its validation header;
 * CreateOnLoadScript then always calls CreateContent, and GenerateInternalOutput calls it only
 * when export data is present. CreateContent builds snapshot content through a user login, or
 * publication content from the object to export, after InitializePrerequisites sets up a
 * subsession and applies the data and model cultures. Publication controls are stripped of focus
 * markers, and views are restored to their saved state afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using QuanoLix;
using QuanoLix.Browser;
using QuanoLix.Utilities;
using QuanoLix.Cryptography;
using ObveVo;
using SolnoLor.Common;
using AlfaCore;
using TelbeVo;
using PrideRen;
using PrideRen.Html;
namespace SolnoLor
{
    public class PubSourceContentProvider : ApplicationContentProvider
	{
		/// <summary>
		/// GetContentOutputStream returns this buffer during initial loads. It is set only inside
		/// CreateOnLoadScript and reset to null after the markup has been read.
		/// </summary>
		private MemoryStream _contentOutputStream;

        public string InitialSubsessionId { get; private set; }

        private bool _isInitialLoad = false;
        private AlfaWebExportContextData ctxData = null;
        private PublicationProviderUrlResolver _urlResolver = null;

        public PubSourceContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState)
        {
            // The resolver starts with the files already downloaded in this session.
            // CreateOnLoadScript hands it to the export context data as its URL resolver.
            _urlResolver = new PublicationProviderUrlResolver(FileExportHandler.GetDownloadedFiles(session));
		}

        public static PubSourceContentProvider CreateInitialLoadContentprovider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
        {

            PubSourceContentProvider res = new PubSourceContentProvider(aContext, aSessionState);
            // Only providers made here get a subsession id and the initial-load flag. The id names
            // the subsession and the client-side variable built in CreateOnLoadScript.
            res.InitialSubsessionId = AlfaGuid.New();
            res._isInitialLoad = true;
            return res;
        }

        public void SetRenderedPageFilePath(string aPath)
        {
            _urlResolver.SetPublicationPageSourceFile(aPath);
        }

        public override int CreateMastheadAndGetContentOffset(GenericControl aRoot)
        {
            // Always reports an offset of 20 and adds nothing to aRoot.
            return 20;
        }

        protected override void CreateServiceElementsContentForExternalAccess()
        {
        }

        public override bool LoginRequired(AppBookMark bm)
        {
            return false;
        }

        public bool ShouldRenderOutput
        {
            // Loads the export context data once and caches it. Output should be rendered only
            // when there is no export data, the case in which GenerateInternalOutput exports
            // nothing.
            get { return (ctxData ?? (ctxData = InternalBrowserContentProviderFactory.GetWebExportContextData(context))).ExportData == null; }
        }

        protected override Stream GetContentOutputStream()
        {
            return _isInitialLoad ? _contentOutputStream : base.GetContentOutputStream();
        }
        public void GenerateInternalOutput()
        {
            EmulateRequest();
            if (ctxData == null)
                ctxData = InternalBrowserContentProviderFactory.GetWebExportContextData(context);
            AlfaInternalWebBrowser.CheckAccessValidationHeader(context.Headers, ctxData.RequestValidationToken);
            // With export data present, the object to export is cast to business graphics, and its
            // SVG consumer collects the markup and image files while CreateContent runs. Both are
            // stored as self-contained markup, the expected status code is set, and any error from
            // ending the response is ignored.
            if (ctxData.ExportData != null)
            {
                AlfaPresentationBusinessGraphics aps = (AlfaPresentationBusinessGraphics)ctxData.ObjectToExport;
                var consumer = new SvgMarkupConsumer(context);
                aps.SvgExportConsumer = consumer;
                CreateContent();
                var data = ctxData.ExportData;
                data.Content = new SelfContainedMarkup()
                {
                    MarkupContent = consumer.SvgOutput,
                    ReferencedResourceFiles = consumer.AdditionalFiles.ToList()
                };
                context.ResponseStatusCode = data.ExpectedStatusCode;
                try
                {
                    context.ResponseEnd();
                }
                catch { }
            }
        }
        private void EmulateRequest()
        {
            var emulatedRequest = new WebXmlObject();
            // The entry points call this first because InitializePrerequisites later writes the
            // url attribute onto the new empty alfarequest element that replaces args.
            string str = ContentProvider.XmlProlog + "<alfarequest></alfarequest>";
            emulatedRequest.LoadXml(str);
            args = emulatedRequest.DocumentElement;
        }
        private class SvgMarkupConsumer : AlfaPresentationBusinessGraphics.ISvgExportConsumer
        {
            private readonly IAlfaRequestContext _requestContext;

            public IEnumerable<string> AdditionalFiles => _additionalFilesCache.Values;

            public string SvgOutput { get; private set; }

            private Dictionary<string, string> _additionalFilesCache = new Dictionary<string, string>();

            internal SvgMarkupConsumer(IAlfaRequestContext aContext)
            {
                _requestContext = aContext;
            }

            /// <summary>
            /// Each referenced image is copied once to a temporary file named with a new base-36 id
            /// plus the original extension, and the href becomes that bare file name. A later image
            /// with the same href reuses the cached copy, so two images pointing at one .png share
            /// a single file. A failed copy is only logged: the href stays unchanged, nothing is
            /// cached, and the next use of that href tries again.
            /// </summary>
            public void SvgImageCreated(AlfaPresentationBusinessGraphics.SvgImageSourceCreatedData aData)
            {
                string hrefValue = aData.HrefValue;
                if (hrefValue.IsEmptyOrNull())
                    return;

                string copiedFilePath;
                if (_additionalFilesCache.TryGetValue(hrefValue, out copiedFilePath))
                {
                    aData.HrefValue = Path.GetFileName(copiedFilePath);
                    aData.ReplaceHrefValueOnReturn = true;
                    return;
                }

                string originalFilePath = _requestContext.MapPath(hrefValue);
                string filename = Base36Utility.CreateBase36Guid() + Path.GetExtension(originalFilePath);
                string tmpFilePath = AlfaRunTimeEnv.GetTmpPhysFileName(filename);
                try
                {
                    File.Copy(originalFilePath, tmpFilePath, true);
                    _additionalFilesCache.Add(hrefValue, tmpFilePath);
                    aData.HrefValue = filename;
                    aData.ReplaceHrefValueOnReturn = true;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Server, $"Error while copying file from {originalFilePath} to {tmpFilePath}: {ex.Message}", ex, false);

                }
            }

            public void SvgMarkupReady(string anOutput)
            {
                this.SvgOutput = anOutput;
            }
        }

        public string CreateOnLoadScript()
        {
            EmulateRequest();
            DevicePixelRatio = 1.0f;

            if (ctxData == null)
                ctxData = InternalBrowserContentProviderFactory.GetWebExportContextData(context);
            try
            {
                // The validation check sits inside the try, so a failed check is also recorded on
                // the context data before it is rethrown.
                AlfaInternalWebBrowser.CheckAccessValidationHeader(context.Headers, ctxData.RequestValidationToken);
                IInternalBrowserUrlResolverSource urlResolverSource = ctxData;
                if (urlResolverSource != null)
                {
                    urlResolverSource.InternalBrowserUrlResolver = _urlResolver;
                }
                CreateContent();
                var resultObject = WebXmlObject.CreateResponseObject();
                string markupText;
                // While the buffer is assigned and this is an initial load, GetContentOutputStream
                // returns it. The buffer is rewound and read back as UTF-8 to get the markup text,
                // then nulled because the using block has disposed of it.
                using (_contentOutputStream = new MemoryStream())
                {
                    FlushContent(resultObject);
                    _contentOutputStream.Seek(0, SeekOrigin.Begin);
                    using (var reader = new StreamReader(_contentOutputStream, Encoding.UTF8))
                    {
                        markupText = reader.ReadToEnd();
                    }
                }
                _contentOutputStream = null;
                string varName = "__c" + InitialSubsessionId;
                // The script parses the markup as XML into a variable made of __c followed by the
                // subsession id and passes it to the client event manager. It then stops the
                // session countdown, hides page scrolling and registers the document images.
                // JavaScriptStringEncode with true adds the surrounding quotes.
                var res = new StringBuilder()
                    .Append("var ").Append(varName).Append("=(new DOMParser()).parseFromString(").Append(HttpUtility.JavaScriptStringEncode(markupText, true)).AppendLine(", 'application/xml');")
                    .AppendLine()
                    .Append("window.eventManager.ProcessContentResponse(").Append(varName).AppendLine(");")
                    .AppendLine("alfaSessionCountdown.Stop();")
                    .AppendLine("document.body.style.overflow = 'hidden';")
                    .AppendLine("alfapublicationservices.registerDocumentImages();"); ;
                return res.ToString();
            }
            catch (Exception ex)
            {
                // The failure is stored on the export context data, so it remains available there
                // after the rethrow.
                ctxData.ServerException = ex;
                throw;
            }
        }

        private void InitializePrerequisites(string anUrl)
		{
			// This must run after EmulateRequest, since it writes into the args element that
			// method creates. The subsession gets InitialSubsessionId as both ids with 1 between
			// them; the app and presentation manager are then reset, and the cultures are taken
			// from the export context data.
			args.SetAttribute("url", anUrl);
            PageUrl = anUrl;
            InitSubsessionInternal(InitialSubsessionId, 1, InitialSubsessionId, anUrl);
			subSession.FirstAccess = false;
            App.Reset();
            PresentationManager.Clear();
            var sessionModelSource = subSession.ModelSource;
            sessionModelSource.SetDataCulture(ctxData.DataCulture);
            sessionModelSource.SetMMCulture(ctxData.MMCulture);
            var script = TelbeVo.AjaxReflection.AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(PubSourceContentProvider));
            // A client script that assigns this provider type is added as content with an empty
            // target, ahead of any page content.
            AddContentObject("", null, script);
        }

		#region CreateContent
		public override void CreateContent()
        {

            // Snapshot requests are recognised by the type of the context data.
            // CheckModelSourceStatus runs in finally, so it also happens when building content
            // throws.
            try
            {
                AlfaSnapshotRequestContextData snapshotContextData = ctxData as AlfaSnapshotRequestContextData;
                if(snapshotContextData != null)
                {
                    CreateSnapshotContent(snapshotContextData);
                }
                else
                {
                    CreatePublicationContent();
                }
            }
            finally 
			{
				CheckModelSourceStatus();
			}
		}

        private void CreateSnapshotContent(AlfaSnapshotRequestContextData aSnapshotContextData)
        {
            ScreenSize = WindowSize = aSnapshotContextData.SnapshotSize;

            string url = aSnapshotContextData.SnapshotUrl;

            InitializePrerequisites(url);

			// The stored user logs in as a subsession without a password check but with profile
			// checks, and without updating login details or licence tables. A login failure is
			// logged and rethrown.
			var loginInfo = new AlfaLoginInfo(aSnapshotContextData.LoginInfo)
			{
                IsCheckPassword = false,
                CheckProfiles = true,
				UpdateUserLoginDetail = false,
                UpdateLicenceTables = false,
				IsSubSession = true
			};
			try
			{
				subSession.LoginUser(loginInfo);
			}
			catch(Exception ex)
			{
				LogHelper.WriteError(LogSubjects.Server, Tr.Translate("User login exception while creating snapshot content: " + ex.Message), ex, false);
				throw;
			}

            var modelSource = subSession.ModelSource;
            // The cultures are set again from the snapshot data after the login, so they are in
            // place when the base content is built.
            modelSource.SetMMCulture(aSnapshotContextData.MMCulture);
            modelSource.SetDataCulture(aSnapshotContextData.DataCulture);

            base.CreateContent();
        }

        public override void CreatePageHtml()
        {
            AlfaView view = App.CurrentView;
            // The view state is saved before publishing and restored in finally, so the view
            // returns to its earlier state even when rendering fails.
            object saveData = AlfaPublicationGenerator.PrepareViewForPublishingWithSavingCurrentState(view);
            try
            {
                base.CreatePageHtml();
            }
            finally
            {
                AlfaPublicationGenerator.RestoreViewAfterPublishing(view, saveData);
            }
        }

        private void CreatePublicationContent()
        {
            string url = context.Url.AbsoluteUri;

			InitializePrerequisites(url);
            AddUserDependentInfo();

            // Views and presentation objects are wrapped in prepare and restore calls; a legend is
            // rendered directly, and any other type adds no content. Each added control goes to
            // mainbody as its outer HTML.
            switch (ctxData.ObjectToExport)
            {
                case AlfaView view:
                    object saveData = AlfaPublicationGenerator.PrepareViewForPublishingWithSavingCurrentState(view);
                    try
                    {
                        GenericControl pageRoot = new GenericControl(this, "div");
                        pageRoot.ID = "page_root";
                        var style = pageRoot.Style;
                        style["width"] = style["height"] = "100%";
                        style["border"] = "none";
                        style["margin"] = "0";
                        style["position"] = "absolute";
                        style["overflow"] = "hidden";

                        ViewPanel viewpanel = new ViewPanel(this, view);
                        viewpanel.CreateContent(true);
                        style = viewpanel.Style;
                        style["position"] = "absolute";
                        style["top"] = "10px";
                        style["bottom"] = style["left"] = style["right"] = "0px";
                        // it's safer to update attributes after creating all subcontrols since ViewPanel rewrites them...
                        CleanForPublishing(viewpanel);
                        var cont = AddContentObject("mainbody", viewpanel, "");
                        cont.HtmlInsertType = HtmlInsertType.AddItem;
                        cont.HtmlSourceType = HtmlSourceType.OuterHtml;
                    }
                    finally
                    {
                        AlfaPublicationGenerator.RestoreViewAfterPublishing(view, saveData);
                    }
                    break;
                case AlfaPresentationObject presentationObject:
                    object subviewSaveData = AlfaPublicationGenerator.PreparePresentationObjectForPublishingWithSavingCurrentState(presentationObject);
                    try
                    {
                        int nextNodeId = 1;
                        GenericControl pageRoot = ViewPanel.CreateControl(this, presentationObject.Control, false, ref nextNodeId);
                        var style = pageRoot.Style;
                        style["width"] = style["height"] = "100%";
                        style["border"] = "none";
                        style["margin"] = "0";
                        // it's safer to update attributes after creating all subcontrols since ViewPanel rewrites them...
                        CleanForPublishing(pageRoot);
                        var cont = AddContentObject("mainbody", pageRoot, "");
                        cont.HtmlInsertType = HtmlInsertType.AddItem;
                        cont.HtmlSourceType = HtmlSourceType.OuterHtml;
                    }
                    finally
                    {
                        AlfaPublicationGenerator.RestorePresentationObjectAfterPublishing(presentationObject, subviewSaveData);
                    }
                    break;
                case AlfaPOLegend legend:
                    GenericControl divCtrl = new GenericControl(this, "div");
                    divCtrl.Controls.Add(legend.CreateHtmlControls());
                    CleanForPublishing(divCtrl);
                    var c = AddContentObject("mainbody", divCtrl, "");
                    c.HtmlInsertType = HtmlInsertType.AddItem;
                    c.HtmlSourceType = HtmlSourceType.OuterHtml;
                    break;
                default:
                    break;
            }
        }

        private static readonly char[] _classNamesSeparator = new char[] { ' ' };

		private void CleanForPublishing(HtmlGenericControl aControl)
        {
            aControl.Attributes.Remove("focus_ctrl");
            string classes = aControl.Attributes["class"];
            if (classes.HasContent())
            {
                // Only the exact focusable token is removed; for example, a class of btn focusable
                // big, with a doubled space, becomes btn big.
                classes = string.Join(" ", classes.Split(_classNamesSeparator, StringSplitOptions.RemoveEmptyEntries).Where(cn => cn != "focusable"));
                aControl.Attributes["class"] = classes;
            }

			// Every HtmlGenericControl child is cleaned in turn, and through it every nested
			// HtmlGenericControl below it.
			foreach(HtmlGenericControl control in aControl.Controls.OfType<HtmlGenericControl>())
                CleanForPublishing(control);
        }

		#endregion
	}
}
