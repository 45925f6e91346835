/*
 * Generates publications from a publication definition for a set of base references. The documents
 * are produced as Word, PDF, PowerPoint or base-generator output, then merged, converted or packed
 * into a zip, and can be uploaded to the document store and attached to objects. The nested
 * EssentialObjects helpers build source-page URLs and turn presentation objects into HTML and
 * images. They do this by registering export context data in the shared
 * AlfaRunTimeEnv.ExportContextData dictionary under a fresh key, which is removed again in a
 * finally block. A generator instance holds the model source, a parameter stack and a list of
 * temporary files that Dispose deletes, so the usual order is: construct, SetInitialParameters,
 * optionally IsTestMode, GeneratePublication, upload, Dispose. Static Prepare and Restore helpers
 * switch views and presentation objects into a publishing state and back, linked by an opaque
 * saved-state object.
 */
using QuanoLix;
using QuanoLix.Browser;
using QuanoLix.Cryptography;
using static QuanoLix.Utilities.StringExtensions;
using AlfaCore;
using AlfaCore.AlfaBinaryExport;
using AlfaCore.DatabaseTableUsageModel;
using PrideRen.Model;
using PrideRen.OfflineExecution;
using PrideRen.RazorEngine;
using MibeNor.Model.Response;
using ObveVo;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Web;


namespace PrideRen
{
    /// <summary>
    /// Disposable because each instance records temporary physical files in tmpFiles and may hold
    /// an offline publication manager. Dispose deletes the listed files that still exist and clears
    /// that manager, so any result that must outlive the generator has to stay out of tmpFiles.
    /// </summary>
    public sealed class AlfaPublicationGenerator : IDisposable
    {


        /// <summary>
        /// Static web export helpers. They wrap a presentation object or legend in
        /// AlfaWebExportContextData, build request URLs for the PubSource.aspx page, and register
        /// contexts in AlfaRunTimeEnv.ExportContextData for the length of one export call.
        /// </summary>
        public class EssentialObjects
        {
            public const string SourcePageName = "PubSource.aspx";
            /// <summary>
            /// Query parameter names read by the source page. Each URL builder below makes one of
            /// them, with its value, the whole query string.
            /// </summary>
            public const string ContextIdParamName = "ctxid";
            public const string PublicationTokenParamName = "pubtoken";
            public const string SnapshotTokenParamName = "snapshottoken";


            /// <summary>
            /// Bundles the presentation object with its model source and copies the source's data
            /// and MM culture values at call time. Later culture switches on the model source
            /// therefore do not change this context.
            /// </summary>
            public static AlfaWebExportContextData PrepareContextData(
                AlfaPresentationObject aPo)
            {
                AlfaModelSource ms = aPo.ModelSource;
                AlfaWebExportContextData res =
                    new AlfaWebExportContextData
                    {
                        ObjectToExport = aPo,
                        ModelSource = ms,
                        DataCulture = ms.DataCulture,
                        MMCulture = ms.MMCulture
                    };

                return res;
            }



            /// <summary>
            /// Same shape as PrepareContextData, but the exported object is the legend. The model
            /// source cannot be taken from the exported object, so the caller passes it separately.
            /// </summary>
            public static AlfaWebExportContextData PrepareContextDataForPOLegend(
                AlfaModelSource aMs,
                AlfaPOLegend aPoLegend)
            {
                AlfaWebExportContextData res =
                    new AlfaWebExportContextData
                    {
                        ObjectToExport = aPoLegend,
                        ModelSource = aMs,
                        DataCulture = aMs.DataCulture,
                        MMCulture = aMs.MMCulture
                    };

                return res;
            }



            private static string GetPresentationExportViewName()
            {
                return "~/Views/Briritor/AlfaPresentationExportView.cshtml";
            }

            /// <summary>
            /// Appends the page name to the model source's web server address and inserts a slash
            /// only when one is missing. An address with or without a trailing slash therefore gets
            /// exactly one separator before PubSource.aspx.
            /// </summary>
            static string GetSourcePageLocation(AlfaModelSource aMs)
            {
                string webServerUrl = aMs.GetWebServer();
                if (!webServerUrl.EndsWith("/"))
                {
                    webServerUrl = webServerUrl + "/";
                }

                return webServerUrl + SourcePageName;

            }

            /// <summary>
            /// The context id is the only query parameter. The caller passes the key under which
            /// the context data was registered, so the page request can be linked to that entry.
            /// </summary>
            public static string GetImageRequestUrl(
                AlfaModelSource aMs, string aContextId)
            {
                var webServerUrl = GetSourcePageLocation(aMs);
                var uriBuilder = new UriBuilder(webServerUrl);
                uriBuilder.Query = $"{ContextIdParamName}=" + aContextId;

                return uriBuilder.Uri.ToString();
            }




            /// <summary>
            /// Same construction as GetImageRequestUrl, but with the publication token parameter
            /// carrying the given access token.
            /// </summary>
            public static string GetPublicationGenerationRequestUrl(AlfaModelSource aMs, string aPublicationAccessToken)
            {
                var webServerUrl = GetSourcePageLocation(aMs);
                var uriBuilder = new UriBuilder(webServerUrl);
                uriBuilder.Query = $"{PublicationTokenParamName}=" + aPublicationAccessToken;

                return uriBuilder.Uri.ToString();
            }




            /// <summary>
            /// Same construction again, with the snapshot token parameter carrying the given access
            /// token.
            /// </summary>
            public static string GetSnapshotRequestUrl(AlfaModelSource aMs, string aSnapshotAccessToken)
            {
                var webServerUrl = GetSourcePageLocation(aMs);
                var uriBuilder = new UriBuilder(webServerUrl);
                uriBuilder.Query = $"{SnapshotTokenParamName}=" + aSnapshotAccessToken;

                return uriBuilder.Uri.ToString();
            }





            /// <summary>
            /// Produces HTML only for an AlfaPresentationObject; any other object, including null,
            /// yields null. It resolves the control model factory creator and the internal Razor
            /// engine from the model source's service provider, where GetRequiredService throws if
            /// a service is not registered. It then builds a response model part from the
            /// presentation object's control and renders it with the fixed presentation export
            /// view.
            /// </summary>
            public static string GetPublicationGenerationHtml(object aPresentationObject)
            {
                if (aPresentationObject is AlfaPresentationObject)
                {
                    var po = aPresentationObject as AlfaPresentationObject;

                    AlfaControlModelFactoryCreator controlModelFactoryCreator =
                        po.ModelSource.ServiceProvider.GetRequiredService<AlfaControlModelFactoryCreator>();
                    AlfaControl ctrl = po.Control;
                    // The factory is chosen for this particular control, and its Create call turns
                    // the control into the model the Razor view expects.
                    ResponseModelPart resModelPart =
                        controlModelFactoryCreator.CreateFactory(ctrl).Create(ctrl);

                    IAlfaInternalRazorEngine engine = po.ModelSource.ServiceProvider.GetRequiredService<IAlfaInternalRazorEngine>();
                    string viewName = GetPresentationExportViewName();
                    // Result waits synchronously on the render task, so the calling thread blocks
                    // until rendering ends, and a render failure surfaces wrapped in an
                    // AggregateException.
                    string html = engine.RenderHtmlAsync(viewName, resModelPart).Result;

                    return html;
                }

                return null;
            }

            /// <summary>
            /// An image can only be produced when web export settings exist. Those settings also
            /// supply the preferred size used by the image overloads below.
            /// </summary>
            public static bool CanGeneratePresentationObjectImage(AlfaPresentationObject aPresentationObject)
            {
                return aPresentationObject.GetWebExportSettings() != null;
            }


            /// <summary>
            /// Uses the presentation object's own base reference and continues down the overload
            /// chain, which ends at the four-argument overload.
            /// </summary>
            public static Image GetPresentationObjectImage(AlfaPresentationObject aPresentationObject, ICollection<string> aContainerIdsToAdjust)
            {
                return GetPresentationObjectImage(aPresentationObject, aPresentationObject.BaseReference, aContainerIdsToAdjust);
            }



            public static Image GetPresentationObjectImage(AlfaPresentationObject aPresentationObject, AlfaReference aBaseRef, ICollection<string> aContainerIdsToAdjust)
            {
                // The preferred size delegate comes from the web export settings. When there are
                // none, the null-conditional operator passes a null delegate.
                return GetPresentationObjectImage(aPresentationObject, aBaseRef, aPresentationObject.GetWebExportSettings()?.PreferredSize, aContainerIdsToAdjust);
            }


            /// <summary>
            /// The context data goes to GetImageForExportFromHtml twice: once as the data to export
            /// and once as the URL resolver source handed to the internal browser.
            /// </summary>
            public static Image GetPresentationObjectImage(AlfaPresentationObject aPresentationObject, AlfaReference aBaseRef, Func<Size> aPreferredSize, ICollection<string> aContainerIdsToAdjust)
            {
                AlfaWebExportContextData contextData = PrepareContextData(aPresentationObject);

                Image res = GetImageForExportFromHtml(
                    contextData,
                    aPreferredSize,
                    aContainerIdsToAdjust,
                    contextData);

                return res;
            }






            /// <summary>
            /// Registers the context data under a fresh key, derives the image request URL from
            /// that key, and removes and cleans up the entry in the finally block.
            /// </summary>
            [Obsolete]
            public static Image GetImageForExport(
                AlfaWebExportContextData aContextData,
                Func<Size> aPreferredSize,
                ICollection<string> aContainerIdsToAdjust,
                IInternalBrowserUrlResolverSource aResolverSource)
            {
                string key = AlfaWebExportContextData.CreateUniqueKey();
                if (!AlfaRunTimeEnv.ExportContextData.TryAdd(key, aContextData))
                {
                    throw new AlfaSolutionException(Tr.Translate("Cannot add context data to global dictionary"));
                }

                try
                {
                    var requestUrl = GetImageRequestUrl(aContextData.ModelSource, key);

                    return null;
                }
                finally
                {
                    if (AlfaRunTimeEnv.ExportContextData.TryRemove(key, out var contextData) && contextData != null)
                    {
                        contextData.CleanUp();
                    }
                }

            }




            /// <summary>
            /// Renders the object's HTML in the internal browser and returns the captured image.
            /// The context stays registered under a unique key while the rendering runs.
            /// </summary>
            public static Image GetImageForExportFromHtml(
                AlfaWebExportContextData aContextData,
                Func<Size> aPreferredSize,
                ICollection<string> aContainerIdsToAdjust,
                IInternalBrowserUrlResolverSource aResolverSource)
            {
                string key = AlfaWebExportContextData.CreateUniqueKey();
                // TryAdd fails only if the key already exists; the export then stops with an
                // AlfaSolutionException before any HTML is built.
                if (!AlfaRunTimeEnv.ExportContextData.TryAdd(key, aContextData))
                {
                    throw new AlfaSolutionException(Tr.Translate("Cannot add context data to global dictionary"));
                }

                try
                {
                    // The HTML is null when the object to export is not an AlfaPresentationObject;
                    // see GetPublicationGenerationHtml.
                    string html = GetPublicationGenerationHtml(aContextData.ObjectToExport);

                    // The browser gets the preferred size, the container ids to adjust, the
                    // resolver source and the context's request validation token together with the
                    // HTML.
                    var image = new AlfaInternalWebBrowser().GetHtmlAsImage(html, aPreferredSize, aContainerIdsToAdjust, aResolverSource, aContextData.RequestValidationToken);

                    return image;
                }
                finally
                {
                    // Runs even when rendering or capture throws. CleanUp is called only when this
                    // call actually removed a non-null entry.
                    if (AlfaRunTimeEnv.ExportContextData.TryRemove(key, out var contextData) && contextData != null)
                    {
                        contextData.CleanUp();
                    }
                }
            }




            /// <summary>
            /// Async counterpart of the single-image path. It takes the preferred size straight
            /// from the web export settings and again passes the context as its own resolver
            /// source.
            /// </summary>
            public static async Task<Image> GetPresentationObjectImageAsync(AlfaPresentationObject aPresentationObject, ICollection<string> aContainerIdsToAdjust)
            {
                AlfaWebExportContextData contextData = PrepareContextData(aPresentationObject);

                Image res = await GetImageForExportAsync(
                    contextData,
                    aPresentationObject.GetWebExportSettings()?.PreferredSize,
                    aContainerIdsToAdjust,
                    contextData
                );

                return res;
            }

            [Obsolete]
            public static async Task<Image> GetImageForExportAsync(
                AlfaWebExportContextData aContextData,
                Func<Size> aPreferredSize,
                ICollection<string> aContainerIdsToAdjust,
                IInternalBrowserUrlResolverSource aResolverSource)
            {
                // Same registration as the synchronous variant; a key collision throws before the
                // URL is built.
                string key = AlfaWebExportContextData.CreateUniqueKey();
                if (!AlfaRunTimeEnv.ExportContextData.TryAdd(key, aContextData))
                {
                    throw new AlfaSolutionException(Tr.Translate("Cannot add context data to global dictionary"));
                }

                try
                {
                    string requestUrl = GetImageRequestUrl(aContextData.ModelSource, key);

                    return null;
                }
                finally
                {
                    // The entry is removed and cleaned up even when an exception leaves the try
                    // block.
                    if (AlfaRunTimeEnv.ExportContextData.TryRemove(key, out var contextData) && contextData != null)
                    {
                        contextData.CleanUp();
                    }
                }
            }

            /// <summary>
            /// Adapts a fixed list of rectangles to the splitter delegate signature through
            /// DummyImageSplitter, so callers with precomputed chunks can use the delegate-based
            /// overload.
            /// </summary>
            public static List<Tuple<Rectangle, int, Image>> GetPresentationObjectImages(
                AlfaPresentationObject aPresentationObject,
                IEnumerable<Tuple<Rectangle, int>> rects)
            {
                var splitter = new DummyImageSplitter(rects);
                Func<Size, IEnumerable<Tuple<Rectangle, int>>> aSplitterFunc = splitter.GetChunks;

                return GetPresentationObjectImages(aPresentationObject, aSplitterFunc);
            }


            /// <summary>
            /// Async version of the same adaptation; the rectangles are passed through unchanged to
            /// the async delegate overload.
            /// </summary>
            public static async Task<List<Tuple<Rectangle, int, Image>>> GetPresentationObjectImagesAsync(
                AlfaPresentationObject aPresentationObject,
                IEnumerable<Tuple<Rectangle, int>> rects)
            {
                var splitter = new DummyImageSplitter(rects);
                Func<Size, IEnumerable<Tuple<Rectangle, int>>> aSplitterFunc = splitter.GetChunks;

                var res = await GetPresentationObjectImagesAsync(aPresentationObject, aSplitterFunc);

                return res;
            }


            /// <summary>
            /// Splitter that ignores the full image size it receives and returns the rectangles it
            /// was constructed with, unchanged and in the same order.
            /// </summary>
            class DummyImageSplitter
            {
                readonly IEnumerable<Tuple<Rectangle, int>> _rects;

                internal DummyImageSplitter(IEnumerable<Tuple<Rectangle, int>> aRects)
                {
                    _rects = aRects;
                }

                internal IEnumerable<Tuple<Rectangle, int>> GetChunks(Size aFullImageSize)
                {
                    return _rects;
                }
            }

            public static List<Tuple<Rectangle, int, Image>> GetPresentationObjectImages(
                AlfaPresentationObject aPresentationObject,
                Func<Size, IEnumerable<Tuple<Rectangle, int>>> aSplitterFunc)
            {
                // Builds the context from the presentation object, registers it under a fresh key
                // and derives the image request URL from that key.
                AlfaWebExportContextData contextData = PrepareContextData(aPresentationObject);

                string key = AlfaWebExportContextData.CreateUniqueKey();
                if (!AlfaRunTimeEnv.ExportContextData.TryAdd(key, contextData))
                {
                    throw new AlfaSolutionException(Tr.Translate("Cannot add context data to global dictionary"));
                }

                try
                {
                    string requestUrl = GetImageRequestUrl(contextData.ModelSource, key);

                    return null;
                }
                finally
                {
                    // The dictionary entry is removed when the method leaves the try block,
                    // whether normally or through an exception.
                    AlfaRunTimeEnv.ExportContextData.TryRemove(key, out var contextData2);
                }
            }





            /// <summary>
            /// Before the context is registered it gets exchange data holding an expected status
            /// code. The code is therefore already part of the entry as soon as its key exists.
            /// </summary>
            public static AlfaWebExportContextData.InternalExportExchangeData GetPresentationObjectMarkupContent(
                AlfaPresentationObject aPresentationObject)
            {
                AlfaWebExportContextData contextData = PrepareContextData(aPresentationObject);

                int expectedStatusCode = 201;
                contextData.ExportData = new AlfaWebExportContextData.InternalExportExchangeData
                {
                    ExpectedStatusCode = expectedStatusCode
                };

                string key = AlfaWebExportContextData.CreateUniqueKey();
                if (!AlfaRunTimeEnv.ExportContextData.TryAdd(key, contextData))
                {
                    throw new AlfaSolutionException(Tr.Translate("Cannot add context data to global dictionary"));
                }

                try
                {
                    // The same image request URL form is used here as for images; only the
                    // exchange data attached to the context differs.
                    string requestUrl = GetImageRequestUrl(contextData.ModelSource, key);

                    return null;
                }
                finally
                {
                    AlfaRunTimeEnv.ExportContextData.TryRemove(key, out var contextData2);
                }
            }




            public static SelfContainedMarkup GetFusionChatrsBusinessGraphicsSvgMarkup(
                AlfaFusionChartsBusinessGraphicBase bg,
                string aTempFolderPath)
            {
                var aArrIndex = bg.FusionChartsObjectID;

                // The context is built from the business graphic's presentation object, not from
                // the graphic itself.
                AlfaWebExportContextData contextData = PrepareContextData(bg.PresentationObject);

                string key = AlfaWebExportContextData.CreateUniqueKey();
                if (!AlfaRunTimeEnv.ExportContextData.TryAdd(key, contextData))
                {
                    throw new AlfaSolutionException(Tr.Translate("Cannot add context data to global dictionary"));
                }

                try
                {
                    string requestUrl = GetImageRequestUrl(contextData.ModelSource, key);

                    return null;

                }
                finally
                {
                    // The discard makes explicit that the TryRemove result is not checked; the
                    // entry is removed when present.
                    _ = AlfaRunTimeEnv.ExportContextData.TryRemove(key, out var contextData2);
                }
            }



            public static SelfContainedMarkup GetDevExpressChartBusinessGraphicsSvgMarkup(AlfaFusionChartsBusinessGraphicBase bg)
            {
                // Like the FusionCharts variant, but without a temporary folder; the context again
                // comes from the graphic's presentation object.
                AlfaWebExportContextData contextData = PrepareContextData(bg.PresentationObject);

                string key = AlfaWebExportContextData.CreateUniqueKey();
                if (!AlfaRunTimeEnv.ExportContextData.TryAdd(key, contextData))
                {
                    throw new AlfaSolutionException(Tr.Translate("Cannot add context data to global dictionary"));
                }

                try
                {
                    string requestUrl = GetImageRequestUrl(contextData.ModelSource, key);

                    return null;

                }
                finally
                {
                    _ = AlfaRunTimeEnv.ExportContextData.TryRemove(key, out var contextData2);
                }
            }







            public static async Task<List<Tuple<Rectangle, int, Image>>> GetPresentationObjectImagesAsync(
                AlfaPresentationObject aPresentationObject,
                Func<Size, IEnumerable<Tuple<Rectangle, int>>> aSplitterFunc)
            {
                // Delegate-based async variant; it registers the context the same way and removes
                // it in the finally block.
                AlfaWebExportContextData contextData = PrepareContextData(aPresentationObject);

                string key = AlfaWebExportContextData.CreateUniqueKey();
                if (!AlfaRunTimeEnv.ExportContextData.TryAdd(key, contextData))
                {
                    throw new AlfaSolutionException(Tr.Translate("Cannot add context data to global dictionary"));
                }

                try
                {
                    string requestUrl = GetImageRequestUrl(contextData.ModelSource, key);

                    return null;
                }
                finally
                {
                    _ = AlfaRunTimeEnv.ExportContextData.TryRemove(key, out var contextData2);
                }
            }






            /// <summary>
            /// Returns null when the presentation object has no legend. Otherwise the legend,
            /// paired with the presentation object's model source, becomes the export context and
            /// goes through GetImageForExport with no preferred size and no containers to adjust.
            /// </summary>
            public static Image GetPresentationObjectLegendImage(
                AlfaPresentationObject aPresentationObject)
            {
                AlfaPOLegend poLegend = aPresentationObject.Legend;
                if (poLegend == null)
                {
                    return null;
                }

                AlfaWebExportContextData contextData = PrepareContextDataForPOLegend(
                    aPresentationObject.ModelSource,
                    poLegend);

                Image res = GetImageForExport(contextData, null, null, contextData);
                return res;
            }


            /// <summary>
            /// Async counterpart. The same null-legend shortcut applies, and the context again
            /// serves as its own resolver source.
            /// </summary>
            public static async Task<Image> GetPresentationObjectLegendImageAsync(
                AlfaPresentationObject aPresentationObject)
            {
                AlfaPOLegend poLegend = aPresentationObject.Legend;
                if (poLegend == null)
                {
                    return null;
                }

                AlfaWebExportContextData contextData = PrepareContextDataForPOLegend(
                    aPresentationObject.ModelSource,
                    poLegend);

                Image res = await GetImageForExportAsync(contextData, null, null, contextData);
                return res;
            }


        }


        /// <summary>
        /// Joined with backslashes, giving the document manager root followed by SYSTEM and
        /// USER_PUBLICATIONS. GetUserPublicationFolder creates this path on demand.
        /// </summary>
        static readonly string UserPublicationsIDOCFolderPath = String.Join(@"\", AlfaDocMan.PathRoot, "SYSTEM", "USER_PUBLICATIONS");
        /// <summary>
        /// Physical paths of temporary files owned by this instance. GeneratePublication adds to
        /// it, and Dispose deletes each listed file that still exists. TmpFiles exposes this same
        /// list object.
        /// </summary>
        List<string> tmpFiles;
        AlfaModelSource ms;
        /// <summary>
        /// Set through IsTestMode. In test mode GeneratePublication processes only a limited number
        /// of base references and returns the first document instead of a zip.
        /// </summary>
        bool bTestDocument = false;
        /// <summary>
        /// The constructor creates a default stack, and SetInitialParameters replaces it.
        /// SetDebugArguments only fills auxiliary parameters that are still unset.
        /// </summary>
        AlfaParamStack paramStack;
        /// <summary>
        /// Either passed in by the caller or created lazily by GetWebExportPresentationObjectImage
        /// on the first web export image; Dispose clears it.
        /// </summary>
        OfflinePublicationManager _offlinePublicationManager = null;
        /// <summary>
        /// Passed to the definition generator when it copies the template files before publishing.
        /// </summary>
        readonly bool _scanTemplatesForMalware;
        /// <summary>
        /// Set only by the private constructor used for event-driven publications. It is handed on
        /// when the offline publication manager has to be created lazily.
        /// </summary>
        readonly AlfaReference _requestingEventReference;
        /// <summary>
        /// Set together with the event reference by the private constructor and handed on with it
        /// when the offline manager is created.
        /// </summary>
        readonly AlfaPublicationDef _pubDef;

        /// <summary>
        /// The other two constructors chain here, so every instance starts with the model source,
        /// an empty temporary file list and a default parameter stack.
        /// </summary>
        public AlfaPublicationGenerator(AlfaModelSource aMs)
        {
            ms = aMs;
            tmpFiles = new List<string>();
            paramStack = new AlfaParamStack();
        }



        /// <summary>
        /// For callers that supply their own offline manager and choose whether copied templates
        /// are scanned for malware.
        /// </summary>
        public AlfaPublicationGenerator(
            AlfaModelSource aMs,
            OfflinePublicationManager anOfflinePublicationManager,
            bool bScanTemplatesForMalware)
            : this(aMs)
        {
            _offlinePublicationManager = anOfflinePublicationManager;
            _scanTemplatesForMalware = bScanTemplatesForMalware;
        }


        /// <summary>
        /// Used by GeneratePublicationForEvent, so that a lazily created offline manager knows the
        /// triggering event and the publication definition.
        /// </summary>
        private AlfaPublicationGenerator(AlfaModelSource aMs, AlfaReference eventReference, AlfaPublicationDef publicationDefinition)
            : this(aMs)
        {
            _requestingEventReference = eventReference;
            _pubDef = publicationDefinition;
        }


        /// <summary>
        /// Uploads the zip into the event publication folder after deleting any document of the
        /// same name. It returns null without uploading when the physical file path or the document
        /// file name is empty.
        /// </summary>
        private DocNodeInfo UploadPublicationZIP(string aFullZipFileName, string IDocFileName, string IDocFolderName)
        {
            if (string.IsNullOrEmpty(aFullZipFileName))
            {
                return null;
            }

            if (string.IsNullOrEmpty(IDocFileName))
            {
                return null;
            }

            // The uppercase name is used only to look up an existing document; the upload keeps
            // the caller's spelling of the name.
            var IDocFileNameInUpperCase = IDocFileName.ToUpperInvariant();

            // Creates the folder path if needed; the returned folder reference becomes the parent
            // of the new document node.
            AlfaReference eventPubRef = GetEventPublicationFolder(IDocFolderName);

            DocNodeInfo oldDocumentInfo = null;
            if (!string.IsNullOrWhiteSpace(IDocFolderName))
            {
                // The lookup path combines the given folder with the uppercase file name.
                oldDocumentInfo = ms.DocManager.FindDocumentByPath(Path.Combine(IDocFolderName, IDocFileNameInUpperCase));
            }
            else
            {
                // Without a folder name the lookup uses the fixed event publication folder: for
                // example, report.zip is searched for as IDOC:\PUBLICATION_EVT\REPORT.ZIP.
                oldDocumentInfo = ms.DocManager.FindDocumentByPath(Path.Combine("IDOC:\\PUBLICATION_EVT\\", IDocFileNameInUpperCase));
            }

            // if there is already a file with the same name, then delete it first
            if (oldDocumentInfo != null)
            {
                ms.DocManager.DeleteDocument(oldDocumentInfo);
            }

            var eventDocNode = new DocNodeInfo(DocNodeType.Document, eventPubRef);
            var res = ms.DocManager.UploadDocument(eventDocNode, aFullZipFileName, null, null, IDocFileName);

            return res;
        }





        /// <summary>
        /// Generates a zipped publication for an event, uploads it and attaches it to the event and
        /// to the given objects. Errors are returned through ErrorState, not thrown. The outer
        /// catch covers the checks before generation (missing name, non-zip output, unknown or
        /// inactive definition). The inner catch covers generation, upload and database failures
        /// and also deletes the generated file.
        /// </summary>
        public static ErrorState GeneratePublicationForEvent(
            AlfaModelSource MS,
            string aPubName,
            string fileName,
            AlfaRefArray baseArray,
            string IDocFolderName,
            string docCategoryForAttachment,
            AlfaRefArray attachToObjectRefs,
            AlfaReference evRef)
        {
            ErrorState errorResult = new ErrorState();

            try
            {
                errorResult.Error = AppError.Ok;
                // The success message is set first and then overwritten, either with "Event
                // processed." on success or with the error text on failure.
                errorResult.Message = string.Format(Tr.Translate("Publication {0} generated."), aPubName);

                bool bSingleDocument = true;

                // These arguments become the generator's initial parameter stack. Single-document
                // mode is requested both as a parameter and through the bSingleDocument flag.
                AlfaNameValueCollection args = new AlfaNameValueCollection();
                string singleDocParameterValue = "true";

                args.Add("publication", aPubName);
                args.Add("singledocument", singleDocParameterValue);
                args.Add("outputfile", fileName);

                if (singleDocParameterValue != null)
                {
                    bSingleDocument = true;
                }

                string resultFile = fileName;

                if (String.IsNullOrEmpty(aPubName))
                {
                    throw new PrideRenException(Tr.Translate("Publication name must be defined."));
                }

                if (string.IsNullOrEmpty(fileName))
                {
                    throw new PrideRenException(Tr.Translate("Output file must be defined"));
                }
                else if (!fileName.ToLowerInvariant().EndsWith(".zip"))
                {
                    // The extension check goes through ToLowerInvariant, so REPORT.ZIP passes
                    // while report.pdf is rejected.
                    throw new PrideRenException(Tr.Translate("Output file must have file extension .zip."));
                }

                // Get publication definition
                AlfaPublicationDef pubDef = MS.PublicationManager.GetPublicationDef(MS, aPubName);
                if (pubDef == null)
                {
                    throw new PrideRenException(String.Format(Tr.Translate("Publication {0} has not been found."), aPubName));
                }
                // Only definitions in the Active state are generated; any other state ends here
                // with an error result.
                if (pubDef.State != AlfaReport.States.Active)
                {
                    throw new PrideRenException(String.Format(Tr.Translate("Publication {0} does not have an Active publication state."), aPubName));
                }

            // Declared outside the inner try so the catch can delete a file that was produced
            // before a later step failed. It stays default when generation itself throws.
            string finalFilePath = default;
                try
                {
                    // The private constructor passes the event and the definition on to any
                    // offline manager this generator creates. Disposing the generator deletes its
                    // temporary files, but not the returned zip.
                    using (AlfaPublicationGenerator pubGen = new AlfaPublicationGenerator(MS, evRef, pubDef))
                    {
                        pubGen.SetInitialParameters(args);
                        // With test mode left off, GeneratePublication packs its output, so this
                        // path names the zip in the temporary folder.
                        finalFilePath = pubGen.GeneratePublication(pubDef, baseArray, bSingleDocument).PhysicalFilePath;

                        // create an event attachment and then attach the publication to that attachment
                        if (attachToObjectRefs == null)
                        {
                            attachToObjectRefs = new AlfaRefArray();
                        }
                        // The event always receives an attachment, after any caller-supplied
                        // objects. When the caller passed an array, that array itself gains the
                        // event reference.
                        attachToObjectRefs.Add(evRef);

                        // Now upload the file
                        var uploadDocumentInfo = pubGen.UploadPublicationZIP(finalFilePath, resultFile, IDocFolderName);

                        // When the upload returns null, no attachments or relations are created,
                        // but the file is still deleted and the event is reported as processed.
                        if (uploadDocumentInfo != null)
                        {
                            AlfaInstArray attachments = new AlfaInstArray();

                            // One ALFA_DOC_ATTACHMENT instance per target object, each pointing at
                            // the same uploaded document and using the caller's document category
                            // as its TYPE.
                            for (int l = 0; l < attachToObjectRefs.Count; l++)
                            {
                                var instAttachment = MS.Context.CreateInstance("ALFA_DOC_ATTACHMENT");

                                AlfaReference objToAttachRef = attachToObjectRefs[l];
                                var attachClass = MS.Context.FindClassById(objToAttachRef.ClassId);
                                // Empty when the class cannot be found. Otherwise a dash and the
                                // class ID prefix come before the instance id: for example, prefix
                                // EV and instance 42 give -EV42 in the attachment name.
                                string classSortIdStr = "";
                                if (attachClass != null)
                                {
                                    classSortIdStr = "-" + attachClass.IDPrefix;
                                }
                                string attachmentName = string.Format(Tr.Translate("Publication Attachment File Context [{0}]"), classSortIdStr + objToAttachRef.InstanceId.ToString());

                                instAttachment.PutValue("NAME", attachmentName);
                                instAttachment.PutValue("TYPE", docCategoryForAttachment);
                                instAttachment.PutValue("OBJECT", attachToObjectRefs[l]);
                                instAttachment.PutValue("DOCUMENT", uploadDocumentInfo.Reference);
                                attachments.Add(instAttachment);

                                // Publications archive an event change recipient 
                                if (!AlfaReference.IsNullOrEmpty(attachToObjectRefs[l]) && !AlfaReference.IsNullOrEmpty(uploadDocumentInfo.Reference))
                                {
                                    // A RELATIONS row links the object to the uploaded document
                                    // under the property Documents. Single quotes in both
                                    // reference strings are doubled so the text stays inside the
                                    // SQL string literals. The row is written immediately, while
                                    // the attachment instances are inserted together after the
                                    // loop.
                                    string s = $"INSERT INTO RELATIONS (FROMREF,PROPERTY,TOREF,INTEGRITYP) VALUES ('{attachToObjectRefs[l].ToString().Replace("'", "''")}','Documents','{uploadDocumentInfo.Reference.ToString().Replace("'", "''")}',0)";
                                    MS.ExecuteNativeSqlDirect(s);
                                }

                            }

                            // All attachment instances are inserted in one batch once every
                            // relation row has been written.
                            if (attachments.Count > 0)
                            {
                                MS.InsertInstancesIntoDatabase(attachments);
                            }
                        }

                        // Delete generated physical file
                        File.Delete(finalFilePath);

                        // Also reached after a null upload result, so this message does not
                        // confirm that anything was attached.
                        errorResult.Error = AppError.Ok;
                        errorResult.Message = Tr.Translate("Event processed.");
                    }
                }
                catch (Exception exc)
                {
                    // The message is logged, and also wrapped into the returned result, which
                    // turns the failure into an error state for the caller.
                    LogHelper.WriteDebug(LogSubjects.Error, exc.Message);

                    errorResult.Error = AppError.Error;
                    errorResult.Message = String.Format(Tr.Translate("Error generating publication: '{0}'."), exc.Message);

                    // Delete generated physical file
                    if (!string.IsNullOrEmpty(finalFilePath))
                    {
                        // Only a path that generation actually produced is deleted; the check
                        // guards against failures raised before it was set.
                        File.Delete(finalFilePath);
                    }

                }
            }
            catch (Exception exc)
            {
                // Reached by the validation exceptions thrown before the inner try. Nothing has
                // been generated at that point, so there is no file to delete.
                errorResult.Error = AppError.Error;
                errorResult.Message = String.Format(Tr.Translate("Error generating publication: '{0}'."), exc.Message);
            }


            return errorResult;
        }





        #region Properties

        public AlfaModelSource ModelSource
        {
            get
            {
                return ms;
            }
        }

        /// <summary>
        /// Returns the publication parameter stack.
        /// </summary>
        public AlfaParamStack ParamStack
        {
            get
            {
                return paramStack;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so entries added by callers are also deleted
        /// on Dispose.
        /// </summary>
        public List<string> TmpFiles
        {
            get { return tmpFiles; }
        }

        #endregion

        /// <summary>
        /// Replaces the stack built by the constructor, so it only affects publications generated
        /// afterwards. Values set here take precedence over DebugArguments, which only fill
        /// auxiliary parameters that are still unset.
        /// </summary>
        public void SetInitialParameters(AlfaNameValueCollection aParams)
        {
            // getting the Parameter Stack
            paramStack = new AlfaParamStack(aParams);
        }

        /// <summary>
        /// Asks the definition generator which database tables each base reference would use,
        /// adding the findings to the collector. The generator is disposed when done.
        /// </summary>
        public void CollectPublicationTableUsage(DatabaseTablesUsage aCollector,
                                                AlfaPublicationDef aPublicationInfo,
                                                AlfaRefArray aBaseRefArray)
        {
            // Create adequate publication definition generator
            using (PubDefGeneratorBase defGen = CreateDefGenerator(aPublicationInfo))
            {
                AlfaRefArray baseRefArray = aBaseRefArray;
                // An empty or null array is treated as one empty reference, matching the empty
                // publication GeneratePublication produces in that case.
                if (aBaseRefArray == null || aBaseRefArray.Count == 0)
                {
                    baseRefArray = new AlfaRefArray(AlfaReference.Empty);
                }

                for (int n = 0; n < baseRefArray.Count; n++)
                {
                    AlfaReference baseRef = baseRefArray[n];
                    defGen.CollectTableUsageInfo(aCollector, baseRef);
                }
            }
        }

        /// <summary>
        /// Generates the documents, merges or packs them, and returns the physical file to hand
        /// out. It switches the model source to the definition's data culture for the run and
        /// restores both cultures in finally. In test mode it returns the first document, converted
        /// to PDF if required; otherwise a zip in the temporary folder. It throws
        /// AlfaPublicationGenerationException when no document was produced.
        /// </summary>
        [Obsolete]
        public PhysicalFileInfo GeneratePublication(AlfaPublicationDef aPublicationInfo, AlfaRefArray aBaseRefArray, bool bSingleDocument)
        {
            PhysicalFileInfo resultFile = null;

            // Converts a generated Word file to PDF next to it and derives the user-facing PDF
            // name from the desirable name.
            PhysicalFileInfo convertToPdf(PhysicalFileInfo aSourceFileInfo)
            {
                var wordFile = aSourceFileInfo.PhysicalFilePath;
                var desirableFileName = aSourceFileInfo.DesirableFileName;

                var sourceExtension = Path.GetExtension(wordFile);

                // For example, a physical file a.docx becomes a.pdf in the same folder, and a path
                // without an extension gets .pdf appended.
                var pdfFile = sourceExtension.HasContent() ?
                    wordFile.Substring(0, wordFile.LastIndexOf(sourceExtension)) + ".pdf" :
                    wordFile + ".pdf";

                AlfaCore.AlfaBinaryExport.WordExporter.ConvertDocToPdf(wordFile, pdfFile);

                // The desirable name keeps its stem: Report.docx becomes Report.pdf.
                var pdffileName = Path.GetFileNameWithoutExtension(desirableFileName) + ".pdf";

                var pdfPair = new PhysicalFileInfo()
                {
                    PhysicalFilePath = pdfFile,
                    DesirableFileName = pdffileName
                };

                return pdfPair;
            }



            IAlfaLogWriter errWriter = ms.Context.LogWriter;

            // The previous values are kept so the finally block can put the model source back
            // after the run.
            int prevDataCulture = ms.DataCulture;
            int prevMMCulture = ms.MMCulture;

            if (aPublicationInfo.DataCulture != AlfaMultiCultureManager.Invariant)
            {
                // Both the MM culture and the data culture are set to the definition's data
                // culture, and only when that culture is not invariant.
                int prevMMCultureValue = ms.SetMMCulture(aPublicationInfo.DataCulture);
                if (errWriter != null && errWriter.IsVerboseMode)
                {
                    errWriter.WriteInfo(String.Format(Tr.Translate("Culture is set to {0}"), prevMMCultureValue));
                }

                prevMMCultureValue = ms.SetDataCulture(aPublicationInfo.DataCulture);
                if (errWriter != null && errWriter.IsVerboseMode)
                {
                    errWriter.WriteInfo(String.Format(Tr.Translate("Data Culture attribute is set to {0}"), prevMMCultureValue));
                }
            }

            try
            {
                if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Publication))
                {
                    LogHelper.WriteDebug(LogSubjects.Publication, "Generating publication '" + aPublicationInfo.Name + "'");
                }

                // Runs after SetInitialParameters, so the definition's debug arguments only supply
                // auxiliary values that the caller did not set.
                SetDebugArguments(aPublicationInfo.DebugArguments);

                // Create adequate publication definition generator
                using (PubDefGeneratorBase defGen = CreateDefGenerator(aPublicationInfo))
                {
                    // Create a copy of template files on the server
                    defGen.CreateTemplateFiles(_scanTemplatesForMalware);

                    // This local list shadows the field of the same name; the field is reached
                    // through this.tmpFiles.
                    List<PhysicalFileInfo> tmpFiles = new List<PhysicalFileInfo>();

                    if (aBaseRefArray == null || aBaseRefArray.Count == 0)
                    {
                        if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Publication))
                        {
                            LogHelper.WriteDebug(LogSubjects.Publication, "No base references. Generating empty publication.");
                        }
                        // Without base references, one publication is generated for the empty
                        // reference, and its file list replaces the local list.
                        var hmm = defGen.Publish(AlfaReference.Empty, bSingleDocument, bTestDocument);
                        tmpFiles = hmm;
                    }
                    else
                    {
                        // In test mode the number of references is the definition's limit, or 1
                        // when the limit is not positive, capped by the array size. For example, a
                        // limit of 0 with 5 references gives 1, and a limit of 10 with 5
                        // references gives 5.
                        int numberOfProcessedReferences = aBaseRefArray.Count;
                        // generate for test mode just the first item (n 1st)
                        if (bTestDocument)
                        {
                            numberOfProcessedReferences = aPublicationInfo.TestDataSetSizeLimit > 0 ? aPublicationInfo.TestDataSetSizeLimit : 1;
                            numberOfProcessedReferences = Math.Min(numberOfProcessedReferences, aBaseRefArray.Count);
                        }

                        for (int i = 0; i < numberOfProcessedReferences; i++)
                        {
                            AlfaReference baseRef = aBaseRefArray[i];

                            if (LogHelper.IsDebugLoggingEnabled(LogSubjects.Publication))
                            {
                                LogHelper.WriteDebug(
                                    LogSubjects.Publication,
                                    $"Publishing document(s) for '{baseRef}'");
                            }

                            // for each base reference we create a document (or separate pages when the bSingleDocument is on)
                            var files4OneRef = defGen.Publish(baseRef, bSingleDocument, bTestDocument);
                            // One reference can yield several files. They are appended in base
                            // reference order, which is the order the merge below keeps.
                            tmpFiles.AddRange(files4OneRef);
                        }
                    }

                    if (bSingleDocument)
                    {
                        // Merge multiple docs into single file
                        // Merging is done from the end of the list until there is only one file pair left
                        for (int i = tmpFiles.Count - 1; i >= 1; i--)
                        {
                            // The merge runs from the end of the list: with files A, B and C, C is
                            // appended to B and removed, then B to A, leaving only A holding all
                            // three in the original order.
                            PhysicalFileInfo actFilePair = tmpFiles[i - 1];
                            PhysicalFileInfo nextPair = tmpFiles[i];

                            // Append PDF document
                            defGen.AppendDocument(actFilePair.PhysicalFilePath, nextPair.PhysicalFilePath, true, false);
                            // Removing the last entry after each append keeps the indices of
                            // earlier entries valid for the next step.
                            tmpFiles.RemoveAt(i);
                        }

                        // A merged file built from several references gets a name derived from all
                        // of them; only the desirable name changes, and the physical file stays
                        // where it is.
                        if (aBaseRefArray != null && aBaseRefArray.Count > 1 && tmpFiles.Count == 1)
                        {
                            // Rename generated file to corresponding name
                            string newName = defGen.GetFileNameWithoutExt(aBaseRefArray, "");
                            var tmpFile = tmpFiles[0];

                            tmpFile.DesirableFileName = newName + Path.GetExtension(tmpFile.DesirableFileName);

                        }
                    }

                    // An empty list means no reference produced any output, which is reported as
                    // missing data.
                    if (tmpFiles.Count == 0) // If there is no result file
                    {
                        throw new AlfaPublicationGenerationException(
                            Tr.Translate("There is no data available for this report."),
                            aPublicationInfo);
                    }
                    else
                    {
                        if (bTestDocument && tmpFiles.Count > 0)
                        {
                            // Only the first document is returned in test mode; when
                            // single-document mode merged the output, this is the merged file.
                            var finalFile = tmpFiles[0].PhysicalFilePath;

                            // In test mode the table of contents is inserted into the source
                            // document before any PDF conversion, so the PDF contains it.
                            if (aPublicationInfo.InsertTOC)
                            {
                                defGen.InsertTOC(finalFile);
                            }

                            if (aPublicationInfo.DocType == AlfaPublicationDef.DocumentType.PDF)
                            {
                                resultFile = convertToPdf(tmpFiles[0]);
                            }
                            else
                            {
                                resultFile = new PhysicalFileInfo()
                                {
                                    PhysicalFilePath = finalFile,
                                    DesirableFileName = tmpFiles[0].DesirableFileName
                                };
                            }

                            // Removing the returned entry keeps it out of the list added to
                            // this.tmpFiles below, so Dispose does not delete the file being
                            // returned.
                            tmpFiles.RemoveAt(0);
                        }
                        else // Generate zip package
                        {

                            // The desirable name of the package comes from the generator, while
                            // the physical zip gets a random base36 name in the temporary folder.
                            string fileName = defGen.GetZipFileName();
                            string packedFile = AlfaRunTimeEnv.TmpPhysicalPath + QuanoLix.Cryptography.Base36Utility.CreateBase36Guid() + ".zip";


                            // At first this is the same list object as tmpFiles; it is replaced by
                            // a new list only for PDF output.
                            var filesToCompress = tmpFiles;

                            if (aPublicationInfo.InsertTOC)
                            {
                                // Tables of contents are inserted into the source documents before
                                // any PDF conversion, so the converted files include them.
                                foreach (var ffi in filesToCompress.Select(ffi => ffi.PhysicalFilePath))
                                {
                                    defGen.InsertTOC(ffi);
                                }
                            }

                            if (aPublicationInfo.DocType == AlfaPublicationDef.DocumentType.PDF)
                            {
                                filesToCompress = tmpFiles.Select(convertToPdf).ToList();
                                // The converted PDFs are recorded for deletion on Dispose. The
                                // Word sources remain in the local list and are recorded at the
                                // end of the method.
                                this.tmpFiles.AddRange(filesToCompress.Select(ffi => ffi.PhysicalFilePath));
                            }

                            // The physical paths and the desirable names are passed as parallel
                            // arrays built from the same list, so their order matches entry by
                            // entry.
                            ZipUtils.UpdateZipFileWithRelativePath(
                                packedFile,
                                filesToCompress.Select(ffi => ffi.PhysicalFilePath).ToArray(),
                                AlfaRunTimeEnv.TmpPhysicalPath,
                                string.Empty,
                                filesToCompress.Select(ffi => ffi.DesirableFileName).ToArray()
                            );




                            // The packed zip is not added to this.tmpFiles, so it survives Dispose
                            // and the caller has to delete it.
                            resultFile = new PhysicalFileInfo()
                            {
                                PhysicalFilePath = packedFile,
                                DesirableFileName = fileName,
                            };


                        }

                    }

                    // Every remaining intermediate file becomes owned by the instance and is
                    // deleted on Dispose.
                    this.tmpFiles.AddRange(tmpFiles.Select(ffi => ffi.PhysicalFilePath));


                }
            }
            finally
            {
                // Restores under the same condition used for switching, so an invariant-culture
                // definition leaves the model source untouched.
                if (aPublicationInfo.DataCulture != AlfaMultiCultureManager.Invariant)
                {
                    ms.SetDataCulture(prevDataCulture);
                    ms.SetMMCulture(prevMMCulture);
                }

            }

            return resultFile;
        }



        private string RenameDocument(string aSourceFullPath, string aNewName)
        {
            string sPath = Path.GetDirectoryName(aSourceFullPath);
            string sExt = Path.GetExtension(aSourceFullPath);
            aNewName += sExt;
            string newFilePath = Path.Combine(sPath, aNewName);

            File.Move(aSourceFullPath, newFilePath);

            return newFilePath;
        }


        /// <summary>
        /// PDF uses the Word generator because PDF output is produced by converting Word files in
        /// convertToPdf. PowerPoint gets its metafile options before use, and every other type
        /// falls back to the base generator. Callers dispose the returned generator.
        /// </summary>
        private PubDefGeneratorBase CreateDefGenerator(AlfaPublicationDef anInfo)
        {
            switch (anInfo.DocType)
            {
                case AlfaCore.AlfaPublicationDef.DocumentType.PDF:
                case AlfaCore.AlfaPublicationDef.DocumentType.Word:
                    return new PubDefWordGenerator(this, anInfo);
                case AlfaCore.AlfaPublicationDef.DocumentType.PowerPoint:
                    {
                        var gen = new PubDefPowerPointGenerator(this, anInfo);
                        gen.SetMetafileOptions();
                        return gen;
                    }
                default:
                    return new PubDefGeneratorBase(this, anInfo);
            }
        }



        private void SetDebugArguments(string debugArgs)
        {
            // For example, a=1,b=2 is split at commas into a=1 and b=2, and each part is then
            // split at the equals sign.
            var publicationDebugParams = new AlfaStrArray(debugArgs, divider: ',');
            for (int i = 0; i < publicationDebugParams.Count; i++)
            {
                var parName = new AlfaStrArray(publicationDebugParams[i], divider: '=');
                // Only entries with exactly one equals sign are used: c=1=2 or a bare name is
                // ignored.
                if (parName.Count == 2)
                {
                    var k = parName[0];
                    // Existing auxiliary values win, so a parameter passed by the caller is never
                    // overwritten by a debug argument.
                    if (paramStack.AuxiliaryParameters[k] == null)
                    {
                        paramStack.AuxiliaryParameters[k] = parName[1];
                    }
                }
            }
        }

        public bool IsTestMode
        {
            // Write-only switch read by GeneratePublication; set it before generating.
            set { bTestDocument = value; }
        }





        /// <summary>
        /// Uploads a file into the user publication folder. It then sets the owner, category,
        /// display name, an expiry one month ahead and the optional base object on the new document
        /// inside an in-memory transaction, and returns the document reference.
        /// </summary>
        public AlfaReference UploadPublication(
            string aFilePath,
            string aDocName,
            string aDocShowName,
            string aCategory,
            AlfaReference aUserRef = null,
            AlfaReference aBaseObj = null)
        {
            DocNodeInfo uplRes;
            // The document manager is disposed before the transaction starts, also when the upload
            // throws.
            using (var ls = new AlfaDocMan(ms))
            {
                // The folder is created when missing, then resolved to a document node that acts
                // as the upload target.
                AlfaReference idocFolderRef = GetUserPublicationFolder();

                var idocFolderDocNode = ls.GetNodeInfoFromRef(idocFolderRef);

                uplRes = ls.UploadDocument(idocFolderDocNode, aFilePath, aDocName);
            }

            // The upload comes before the transaction, so a failure while setting attributes does
            // not undo the upload itself.
            ms.StartInMemoryTransaction(true);

            // Becomes true only after every value has been put, so EndInMemoryTransaction receives
            // false whenever a PutValue throws.
            bool bProcessed = false;
            try
            {
                AlfaInstance publInst = ms.GetInstanceForUpdate(uplRes.Reference);
                AlfaUser curUser = ms.Context.GetCurrentUser();

                if (aUserRef == null)
                {
                    // Without an explicit user, the current user becomes the owner of the
                    // publication document.
                    publInst.PutValue("USER", curUser.Reference.ToRefString());
                }
                else
                {
                    publInst.PutValue("USER", aUserRef.ToRefString());
                }

                publInst.PutValue("CATEGORY", aCategory);

                publInst.PutValue("SHOW_NAME", aDocShowName);

                // AddMonths moves to the last valid day when the next month is shorter than the
                // current day number.
                publInst.PutValue("EXPIRE_DATE", DateTime.Today.AddMonths(1));
                if (aBaseObj != null)
                {
                    // The base object is stored only when given; otherwise the attribute is left
                    // as the upload created it.
                    publInst.PutValue("BASEOBJ", aBaseObj.ToRefString());
                }

                bProcessed = true;
            }
            finally
            {
                ms.EndInMemoryTransaction(bProcessed, false);
            }

            return uplRes.Reference;
        }





        /// <summary>
        /// CreateFolderPath is used for lookup too, so the folder path exists after every call.
        /// </summary>
        public AlfaReference GetUserPublicationFolder()
        {
            return ms.DocManager.CreateFolderPath(UserPublicationsIDOCFolderPath);
        }




        /// <summary>
        /// Creates the given folder path if needed and returns its reference; it is used as the
        /// parent for event publication uploads.
        /// </summary>
        public AlfaReference GetEventPublicationFolder(string inputFolder)
        {
            return ms.DocManager.CreateFolderPath(inputFolder);
        }




        /// <summary>
        /// Resolves a presentation object for a mapping source. It returns null when no visible
        /// view exists. In web mode, when the object has web export settings, it returns an image
        /// holder from the offline manager instead of the live object. Otherwise it completes the
        /// view's initialisation and returns the presentation object.
        /// </summary>
        public AlfaPresentationObject GetPresObject(
            AlfaReference aParentBaseRef,
            AlfaMappingInfo.MappingSourceType aSourceType,
            string aSourceValue)
        {
            var aView = GetView(aParentBaseRef, aSourceType, aSourceValue);
            if (aView == null)
            {
                return null;
            }

            // Takes the first AlfaPresentationObject among the view's controls, already switched
            // to publishing render settings.
            var pres = GetPresentationObject(aView);

            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Web)
            {
                // The null-conditional check covers a view that has no presentation object at all.
                if (pres?.GetWebExportSettings() != null)
                {
                    // We are in Web and the PO does provide the information needed to generate an image

                    return this.GetWebExportPresentationObjectImage(aParentBaseRef, aSourceType, aSourceValue);
                }

                // PO is not providing information needed to generate an image.
                // continue the original publications logic
            }

            // GetView initialises the view without data; CompleteInit is done only on this
            // non-image path.
            aView.CompleteInit();

            // For a custom report, the view's first presentation object replaces the one found
            // earlier. A scan of all controls is the fallback when there is none.
            if (aSourceType == AlfaMappingInfo.MappingSourceType.CustomReport)
            {
                pres = aView.GetFirstPresentationObject();

                if (pres == null) // pick custom presentation objects
                {
                    AlfaControlArray ca = aView.GetAllControls();
                    for (int i = 0; i < ca.Count; i++)
                    {
                        var actViewItem = ca[i];
                        IPresentationObject irPO = actViewItem.PresentationObject;
                        // The fallback prepares the found object for publishing as
                        // GetPresentationObject does, while an object from
                        // GetFirstPresentationObject keeps its own render settings.
                        if (irPO != null && irPO is AlfaPresentationObject)
                        {
                            pres = (AlfaPresentationObject)irPO;
                            pres.RenderSettings.ExportType = AlfaExportType.Publishing;
                            pres.RenderSettings.ExternalLegend = false;
                            break;
                        }
                    }
                }
            }

            return pres;
        }




        /// <summary>
        /// Obtains an image for the mapping source from the offline publication manager and wraps
        /// it in a holder that stands in for the presentation object.
        /// </summary>
        private AlfaPresentationObject GetWebExportPresentationObjectImage(AlfaReference aParentBaseRef,
            AlfaMappingInfo.MappingSourceType aSourceType,
            string aSourceValue)
        {
            if (_offlinePublicationManager == null)
            {
                // Created lazily on first use from the model source, the parent base reference,
                // and the event and definition given to the private constructor.
                _offlinePublicationManager = OfflinePublicationManager.CreateOfflinePublicationManagerForADIFPubRequest(ms, aParentBaseRef, _requestingEventReference, _pubDef);
            }

            // The request carries the current user and both cultures, so the image can be produced
            // in the same context as the rest of the publication.
            OfflinePublicationData offlineData = new OfflinePublicationData
            {
                ParentBaseRef = aParentBaseRef,
                SourceType = aSourceType,
                SourceValue = aSourceValue,
                UserID = ms.User.Reference,
                DataCulture = ms.DataCulture,
                MMCulture = ms.MMCulture
            };

            try
            {
                var offlineImage = _offlinePublicationManager.GetImage(offlineData);
                var aPo = new PublicationAlfaPresentationObjectImageHolder(offlineImage);
                return aPo;

            }
            catch (Exception ex)
            {
                // A failure does not stop the publication; the holder carries the exception
                // message in place of an image.
                return new PublicationAlfaPresentationObjectImageHolder(ex.Message);
            }
        }



        /// <summary>
        /// Builds a view for the mapping source and initialises it without loading data. Graphic
        /// views are looked up by name, and custom reports are validated and turned into a
        /// temporary view. Any other source type, or a missing or invisible definition, gives null.
        /// </summary>
        internal AlfaView GetView(
            AlfaReference aBaseObjectRef,
            AlfaMappingInfo.MappingSourceType aSourceType,
            string aSourceValue)
        {
            AlfaViewDef viewDef = null;

            switch (aSourceType)
            {
                case AlfaMappingInfo.MappingSourceType.GraphicViewLegend:
                case AlfaMappingInfo.MappingSourceType.GraphicView:
                    {
                        viewDef = ms.ViewManager.GetGraphicViewDef(aSourceValue);
                        break;
                    }
                case AlfaMappingInfo.MappingSourceType.CustomReport:
                case AlfaMappingInfo.MappingSourceType.CustomReportLegend:
                    // Checked in this order: the report must exist, be Active, and not reference
                    // publications; each failure throws with the report name.
                    AlfaReport report = ms.ReportManager.GetReport(aSourceValue);
                    if (report == null)
                    {
                        throw new PrideRenException(string.Format(Tr.Translate("Configured report {0} could not be found."), aSourceValue));
                    }
                    else if (report.State != AlfaReport.States.Active)
                    {
                        throw new PrideRenException(string.Format(Tr.Translate("Configured report {0} is currently not active."), aSourceValue));
                    }
                    else if (report.PublicationDefs.Count > 0)
                    {
                        throw new PrideRenException(string.Format(Tr.Translate("The configured report {0} references publications and thus cannot be specified as a value for the Source attribute."), aSourceValue));
                    }
                    if (report != null)
                    {
                        viewDef = report.CreateTmpView(ms);
                    }
                    break;
            }

            // An invisible definition is treated like a missing one, and the caller gets null.
            if (viewDef == null || !viewDef.Visible)
            {
                return null;
            }

            AlfaView view = new AlfaView(ms, viewDef, viewDef.RunTimeIdStr);
            // The view gets its own GraphicView globals and the given base reference before the
            // data-less initialisation.
            view.Globals = new AlfaGlobalVars("GraphicView");
            view.SetBaseReference(aBaseObjectRef);
            view.InitWithoutGetData();

            return view;
        }



        /// <summary>
        /// Returns the first control's AlfaPresentationObject, or null. The found object is
        /// switched to publishing export with its legend drawn inside rather than externally.
        /// </summary>
        private static AlfaPresentationObject GetPresentationObject(AlfaView aView)
        {
            AlfaPresentationObject po = null;

            AlfaControlArray ca = aView.GetAllControls();
            for (int i = 0; i < ca.Count; i++)
            {
                var actViewItem = ca[i];
                IPresentationObject irPO = actViewItem.PresentationObject;
                if (irPO != null && irPO is AlfaPresentationObject)
                {
                    po = (AlfaPresentationObject)irPO;
                    po.RenderSettings.ExportType = AlfaExportType.Publishing;
                    po.RenderSettings.ExternalLegend = false;
                    break;
                }
            }

            return po;
        }




        private object GetViewObject(
            AlfaReference aBaseObjectRef,
            AlfaMappingInfo aMappingInfo,
            string anEntryName)
        {
            AlfaViewDef viewDef = null;

            switch (aMappingInfo.SourceType)
            {
                case AlfaMappingInfo.MappingSourceType.GraphicViewLegend:
                case AlfaMappingInfo.MappingSourceType.GraphicView:
                    {
                        viewDef = ms.ViewManager.GetGraphicViewDef(aMappingInfo.SourceValue);
                        break;
                    }
                case AlfaMappingInfo.MappingSourceType.CustomReport:
                case AlfaMappingInfo.MappingSourceType.CustomReportLegend:
                    AlfaReport report = ms.ReportManager.GetReport(aMappingInfo.SourceValue);
                    if (report == null)
                    {
                        throw new PrideRenException(string.Format(Tr.Translate("Configured report {0} could not be found."), aMappingInfo.SourceValue));
                    }
                    else if (report.State != AlfaReport.States.Active)
                    {
                        throw new PrideRenException(string.Format(Tr.Translate("Configured report {0} is currently not active."), aMappingInfo.SourceValue));
                    }
                    else if (report.PublicationDefs.Count > 0)
                    {
                        throw new PrideRenException(string.Format(Tr.Translate("The configured report {0} references publications and thus cannot be specified as a value for the Source attribute."), aMappingInfo.SourceValue));
                    }
                    if (report != null)
                    {
                        viewDef = report.CreateTmpView(ms);
                    }
                    break;
            }

            if (viewDef == null || !viewDef.Visible)
            {
                return null;
            }

            AlfaView view = new AlfaView(ms, viewDef, viewDef.RunTimeIdStr);
            view.Globals = new AlfaGlobalVars("GraphicView");
            view.SetBaseReference(aBaseObjectRef);
            view.InitWithoutGetData();

            AlfaPresentationObject pres = null;

            AlfaControlArray ca = view.GetAllControls();
            for (int i = 0; i < ca.Count; i++)
            {
                var actViewItem = ca[i];
                IPresentationObject irPO = actViewItem.PresentationObject;
                if (irPO != null && irPO is AlfaPresentationObject)
                {
                    pres = (AlfaPresentationObject)irPO;
                    pres.RenderSettings.ExportType = AlfaExportType.Publishing;
                    pres.RenderSettings.ExternalLegend = false;
                    break;
                }
            }
            if (pres == null)
            {
                return null;
            }

            view.CompleteInit();

            // The mapping source decides what is returned: CustomReport gives the whole view, GraphicView the
            // presentation object, and CustomReportLegend or GraphicViewLegend only its legend picture.
            if (aMappingInfo.SourceType == AlfaMappingInfo.MappingSourceType.CustomReport)
            {
                return view;
            }
            else if (aMappingInfo.SourceType == AlfaMappingInfo.MappingSourceType.GraphicView)
            {
                return pres;
            }
            else if (aMappingInfo.SourceType == AlfaMappingInfo.MappingSourceType.CustomReportLegend)
            {
                return GetPOLegend(pres);
            }
            else if (aMappingInfo.SourceType == AlfaMappingInfo.MappingSourceType.GraphicViewLegend)
            {
                return GetPOLegend(pres);
            }

            return null;
        }





        /// <summary>
        /// Renders the legend to an image through a Graphics created for the desktop handle, which
        /// is disposed right after. The result is scaled to 80 percent: a 200 by 100 legend gets a
        /// size of 160 by 80. It returns PictureInfo.Empty when there is no legend or no image.
        /// </summary>
        internal PictureInfo GetPOLegend(AlfaPresentationObject aPo)
        {
            PictureInfo res = PictureInfo.Empty;

            if (aPo.Legend != null)
            {
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                Image aLegend = aPo.Legend.GetImage(g, ms);
                g.Dispose();

                if (aLegend != null)
                {
                    res = new PictureInfo(aLegend);
                    res.Size = new SizeF(new Size((int)(aLegend.Width * 0.8), (int)(aLegend.Height * 0.8)));
                    // The legend image is disposed once the PictureInfo has been built from it.
                    aLegend.Dispose();
                }
            }

            return res;
        }


        public void Dispose()
        {
            // Delete temporary files
            foreach (string s in tmpFiles)
            {
                // The existence check lets files already moved or deleted by callers be skipped
                // without an exception.
                if (File.Exists(s))
                {
                    File.Delete(s);
                }
            }

            // The offline manager is cleared whether it was passed in or created lazily.
            _offlinePublicationManager?.TryClearingOfflineMamager();

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Creates a short-lived generator of the matching type just to compute the zip name for
        /// the given references, and disposes it afterwards.
        /// </summary>
        public string GetPublicationZipFileName(AlfaPublicationDef aPubDef, AlfaRefArray aBaseRefArray)
        {
            using (var defGen = CreateDefGenerator(aPubDef))
            {
                return defGen.GetPublicationZipFileName(aBaseRefArray);
            }
        }

        /// <summary>
        /// Single-reference variant of the zip name lookup.
        /// </summary>
        public string GetPublicationZipFileName(AlfaPublicationDef aPubDef, AlfaReference aBaseRef)
        {
            using (var defGen = CreateDefGenerator(aPubDef))
            {
                return defGen.GetPublicationZipFileName(aBaseRef);
            }
        }


        /// <summary>
        /// Stands in for a presentation object in publications produced from web export images.
        /// Each constructor sets exactly one of the image or the error message.
        /// </summary>
        internal class PublicationAlfaPresentationObjectImageHolder : AlfaPresentationObject
        {
            internal Image PresentationObjectImage { get; private set; }
            internal string ErrorMessage { get; private set; }

            internal PublicationAlfaPresentationObjectImageHolder(Image anImage)
            {
                PresentationObjectImage = anImage;
            }

            internal PublicationAlfaPresentationObjectImageHolder(string anErrorMessage)
            { 
                ErrorMessage = anErrorMessage;
            }

        }



        /// <summary>
        /// Saved state of a view and all its presentation objects, created by
        /// PrepareViewForPublishingWithSavingCurrentState and consumed by
        /// RestoreViewAfterPublishing.
        /// </summary>
        private class SavedViewState
        {
            /// <summary>
            /// Keyed by presentation object instance, holding a copy of each object's render
            /// settings from before publishing.
            /// </summary>
            internal Dictionary<AlfaPresentationObject, PORenderSettings> POState;

            internal AlfaView ViewState;
        }









        /// <summary>
        /// Pairs a physical file path with the name under which the file is offered or stored in a
        /// zip.
        /// </summary>
        public class PhysicalFileInfo
        {
            public string PhysicalFilePath { get; set; } = default;

            public string DesirableFileName { get; set; } = default;
        }




        /// <summary>
        /// Switches a view and every presentation object reachable from it into publishing mode. It
        /// first saves copies of their render settings and the view's header and toolbar flags, and
        /// returns the saved state as an object for RestoreViewAfterPublishing.
        /// </summary>
        public static object PrepareViewForPublishingWithSavingCurrentState(AlfaView aView)
        {
            var savedPOState = new Dictionary<AlfaPresentationObject, PORenderSettings>();

            // The query is evaluated lazily while the loop below fills savedPOState, so an object
            // reached twice by the traversal is saved only once; otherwise Add would throw on the
            // duplicate key.
            var alreadyProccessedPresObjectsQuery =
                from ctrl in aView.TraverseControls()
                let p = ctrl.PresentationObject
                where p != null && !savedPOState.ContainsKey(p)
                select p;

            foreach (AlfaPresentationObject p in alreadyProccessedPresObjectsQuery)
            {
                var rs = p.RenderSettings;
                var savedState = rs.GetCopy();
                savedPOState.Add(p, savedState);

                rs.ExportType = AlfaExportType.Publishing;
                rs.ExternalLegend = false;
                p.RenderForWebExport = WebExportRenderingOptions.DisableAnimation;
            }

            // A detached view instance serves only as a container for the saved render settings
            // and header and toolbar flags.
            AlfaView savedViewState = new AlfaView(aView.ModelSource, aView.Id)
            {
                RenderSettings = aView.RenderSettings.GetCopy(),
                HasHeader = aView.HasHeader,
                HasToolBar = aView.HasToolBar
            };

            // The header flag is saved but not changed here; only the toolbar is hidden.
            aView.RenderSettings.ExportType = AlfaExportType.Publishing;
            aView.HasToolBar = false;
            aView.RenderForWebExport = WebExportRenderingOptions.DisableAnimation;

            return new SavedViewState()
            {
                POState = savedPOState,
                ViewState = savedViewState
            };
        }




        /// <summary>
        /// Switches a single presentation object into publishing mode and returns a temporary
        /// object holding its previous render settings, buttons, toolbar flag and caption. Views
        /// are passed on to the view variant, so the returned object differs in type for the two
        /// cases.
        /// </summary>
        public static object PreparePresentationObjectForPublishingWithSavingCurrentState(AlfaPresentationObject aPo)
        {
            if (aPo is AlfaView)
            {
                return PrepareViewForPublishingWithSavingCurrentState(aPo as AlfaView);
            }

            // POTable and POTableToDB do not currently use non default constructor, not adding extra constructors
            // instead, the necessary data is copied. Attention during modifications in class AlfaPresentationObject if this is still true.
            // create a temporary copy to save the state
            AlfaPresentationObject pTmp = new AlfaPresentationObject(aPo.ModelSource, aPo.Globals, aPo.Id);

            // A copy of the settings is saved before they are changed, so the temporary object is
            // not affected by the changes below.
            var rs = aPo.RenderSettings;
            var savedState = rs.GetCopy();
            rs.ExportType = AlfaExportType.Publishing;
            rs.ExternalLegend = false;
            // A plain presentation object gets all web export rendering options disabled, while
            // the view path only disables animation.
            aPo.RenderForWebExport = WebExportRenderingOptions.DisableAll;

            pTmp.RenderSettings = savedState;

            foreach (var but in aPo.Buttons)
            {
                // Buttons are moved over by reference before the live list is cleared.
                pTmp.Buttons.Add(but);
            }

            pTmp.HasToolBar = aPo.HasToolBar;

            // since we set HasToolBar to false, the caption bar string would not be used.
            // But we need this upon restoring
            pTmp.CaptionBarString = aPo.CaptionBarString;


            // Buttons, toolbar and caption are removed only after they have been copied to the
            // temporary object.
            aPo.Buttons.Clear();
            aPo.HasToolBar = false;
            aPo.CaptionBarString = string.Empty;


            return pTmp;
        }


        /// <summary>
        /// Restores a view from state produced by PrepareViewForPublishingWithSavingCurrentState.
        /// Any other state object, including null, leaves the view unchanged.
        /// </summary>
        public static void RestoreViewAfterPublishing(AlfaView aView, object aSavedState)
        {
            if (!(aSavedState is SavedViewState savedAlfaView))
            {
                return;
            }


            foreach (var kvpPPS in savedAlfaView.POState)
            {
                var p = kvpPPS.Key;
                // Copies are assigned, so the saved state is never shared with a live object and
                // could be applied again.
                p.RenderSettings = kvpPPS.Value.GetCopy();
                // The web export option is reset to None, not to the value it had before
                // publishing.
                p.RenderForWebExport = WebExportRenderingOptions.None;
            }

            var sageState = savedAlfaView.ViewState;
            // The view's render settings, toolbar and header flags come from the detached view
            // made when the state was saved.
            aView.RenderSettings = sageState.RenderSettings.GetCopy();
            aView.HasToolBar = sageState.HasToolBar;
            aView.HasHeader = sageState.HasHeader;
            aView.RenderForWebExport = WebExportRenderingOptions.None;
        }




        /// <summary>
        /// Restores the state of the AlfaPresentationObject after modifying for usage in publications.
        /// </summary>
        /// <param name="aPo">An briritor presentation object.</param>
        /// <param name="aSavedState">This object is created in method PreparePresentationObjectForPublishingWithSavingCurrentState
        /// and contains an initial state of the briritor presentation object.</param>
        public static void RestorePresentationObjectAfterPublishing(AlfaPresentationObject aPo, object aSavedState)
        {
            // Views are restored through the view variant, matching how the prepare method handled
            // them.
            if (aPo is AlfaView)
            {
                RestoreViewAfterPublishing(aPo as AlfaView, aSavedState);
                return;
            }

            // create a temporary copy to save the state
            if (!(aSavedState is AlfaPresentationObject pTmp))
            {
                // A state not created by the prepare method, including null, leaves the
                // presentation object unchanged.
                return;
            }

            // The live button list is cleared before the saved buttons are added back, so no
            // button appears twice.
            aPo.RenderSettings = pTmp.RenderSettings.GetCopy();
            aPo.Buttons.Clear();
            foreach (var but in pTmp.Buttons)
            {
                aPo.Buttons.Add(but);
            }

            aPo.HasToolBar = pTmp.HasToolBar;
            aPo.CaptionBarString = pTmp.CaptionBarString;
            aPo.RenderForWebExport = WebExportRenderingOptions.None;
        }


    }


}
