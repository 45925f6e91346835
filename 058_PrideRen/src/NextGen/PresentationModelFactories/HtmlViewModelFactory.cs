/*
 * Turns an HTML presentation object into an HtmlViewControlModel for the client. The HTML is
 * parsed with Aspose.Html with every sandbox restriction on, then each element is walked once.
 * Onclick handlers that call alfaHtmlEvent become event models bound to a generated CSS class.
 * Image sources under an images folder become numbered placeholders with gallery paths, local
 * stylesheet links are inlined as style blocks, and a body background becomes a model style. One
 * random root string, checked to be absent from the content, prefixes every placeholder, class and
 * nonce, and only the body's inner HTML is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Aspose.Html;
using Aspose.Html.Dom;
using MibeNor.Factories;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels;
using MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.HtmlViewControl;
using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.Logging;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;
using Microsoft.Extensions.Logging;

namespace PrideRen.NextGen.PresentationModelFactories {
    public class HtmlViewModelFactory : AlfaPresObjectModelFactory {
        /// <summary>
        /// Runs once for the type before its first use, so the Aspose.Html license is applied
        /// before Create builds any HTMLDocument; the license stream is disposed when this
        /// constructor ends.
        /// </summary>
        static HtmlViewModelFactory() {
            using System.IO.Stream license = AsposeLicense.GetStream();
            new Aspose.Html.License().SetLicense(license);
        }

        private readonly IRuntimePathManager _pathManager;

        public HtmlViewModelFactory(IBriritorLoggerFactory loggerFactory, IRuntimePathManager pathManager,IAlfaPresentationManagerAccessor aPmAccessor, PresentationObjectToolbarModelFactory toolbarFactory, PresentationObjectCaptionbarModelFactory captionbarFactory) 
            : base(aPmAccessor, toolbarFactory, captionbarFactory) {
            _logger = loggerFactory.CreateLogger<HtmlViewModelFactory>(LogSubjects.Application);

            _pathManager = pathManager;
        }

        /// <summary>
        /// Logs onclick code that does not fit the alfaHtmlEvent(this,'name',...) shape; such
        /// handlers are left on the element unchanged.
        /// </summary>
        private readonly ILogger _logger;

        public override ResponseModelPart Create(AlfaControl aControl) {
            AlfaPresentationHtml po = aControl.PresentationObject as AlfaPresentationHtml;
            if(po == null) {
                throw new InvalidOperationException("Invalid presentation object in the factory.");
            }

            if(aControl.SubType == "ExternalHtml") {
                throw new NotImplementedException("Extrenal HTML content is not implemented");
            }

            string htmlContent = po.HtmlText ?? string.Empty;

            // Empty content plus a caption bar exception skips parsing and returns an empty body
            // that still carries the common presentation properties.
            bool hasException = string.IsNullOrEmpty(htmlContent) && po.CaptionBarException != null;
            if(hasException) {
                var emptyModel = new HtmlViewControlModel { HtmlContent = string.Empty };
                SetCommonPresentationObjectProperties(emptyModel, aControl);
                return emptyModel;
            }

            using Configuration conf = new Configuration();

            // Sandbox is a flags enum; OR-ing every value except None switches on each restriction
            // the enum defines.
            foreach(Sandbox sb in Enum.GetValues(typeof(Sandbox)).Cast<Sandbox>().Where(item => item != Sandbox.None)) {
                conf.Security |= sb;
            }

            // Content starting with the runtime folder's virtual path is a file reference, not
            // markup. Path.GetFileName keeps only the file name, and that file is read from the
            // temp folder.
            if(htmlContent.StartsWith(_pathManager.GetRuntimeFolderVirtualPath())) {
                string htmlContentFileName = Path.GetFileName(htmlContent);
                htmlContent = File.ReadAllText(_pathManager.GetTempFilePhysicalPath(htmlContentFileName));
            }

            using HTMLDocument doc = new HTMLDocument(htmlContent, ".", conf);

            string placeholderRoot;
            { //Create unique placeholder for replacing images. If the content contains the placeholder randomaly, we generate the new one on each attempt.
                placeholderRoot = null;
                // Up to 100 fresh base-36 GUIDs are tried, and the first one not found in the
                // resolved text becomes the root; if all collide, Create throws.
                for(int repeatCnt = 100; repeatCnt > 0; repeatCnt--) {
                    var ph1Random = Base36Utility.CreateBase36Guid();
                    if(htmlContent.IndexOf(ph1Random) < 0) {
                        placeholderRoot = ph1Random;
                        break;
                    }
                }
                if(placeholderRoot == null) { 
                    throw new AlfaSolutionException(Tr.Translate("Unique pattern has not been found after multiple attemnts.")); 
                }
            }

            var imagePlaceholders = new List<HtmlViewImagePathPlaceholder>();

            // Rewrites one img src. Example: ..\images\icons\a.png becomes ../images/icons/a.png,
            // the /images/ match at index 2 cuts it to images/icons/a.png, and the parts [images,
            // icons, a.png] go to the path manager. Data URIs, sources without an images folder
            // and DevExpResource icons stay untouched.
            void processImageElement(Element el) {
                string val = el.GetAttribute(attrName: "src");
                if(!string.IsNullOrEmpty(val)) {
                    if (val.StartsWith(value: "data:")) {//disregard base64 encoded images
                        return;
                    }
                    val = val.Replace('\\', '/');
                    int ixImgFol = val.IndexOf(value: "/images/");
                    if(ixImgFol < 0) { return; } //no known pattern for changing.
                    
                    val = val.Substring(startIndex: ixImgFol + 1);
                    string[] imgRelPathParts = val.Split('/');
                    (string newVal, AlfaIconType iconType) iconInfo = _pathManager.GetIconInfoFromRelativePath(imgRelPathParts);
                    if(iconInfo.iconType == AlfaIconType.DevExpResource) {
                        return; //this case is handled on client already.
                    }

                    //Path to icon.
                    val = _pathManager.GetGalleryIconVirtualPath(iconInfo.newVal, iconInfo.iconType);

                    // The placeholder is i, the root and the running count: with root R the first
                    // image gets iR0 and the second iR1, and the Images list maps each one back to
                    // its gallery path.
                    string ph = "i" + placeholderRoot + imagePlaceholders.Count.ToString(CultureInfo.InvariantCulture);
                    imagePlaceholders.Add(new HtmlViewImagePathPlaceholder { Placeholder = ph, ImageRelativePath = val });
                    el.SetAttribute(attrName: "src", newAttributeValue: ph);
                }
            }

            var events = new List<HtmlViewEventModel>();

            // The call must have at least two arguments, the first exactly this and the second
            // quoted; otherwise a warning is logged and nothing changes.
            void processOnClickAttribute(Element el) {
                const string ihtmlEventFunctionName = "alfaHtmlEvent";
                string onclickAttribute = "onclick";
                string onclickCode = el.GetAttribute(onclickAttribute);
                if(string.IsNullOrEmpty(onclickCode)) { return; }

                //Possible code onclick="alfaHtmlEvent(this,'@D.UMC_G_DEL');alfaHtmlEvent(this,'ADIF_Name', new{x})"
                var parsingResult = JavascriptExpressionHelper.ParseFunctionArguments(onclickCode, ihtmlEventFunctionName);
                if(!parsingResult.Success) {
                    _logger.LogWarning("Unconventional code in 'onclick':{}", onclickCode);
                    return;
                }
                var argsList = parsingResult.Args;
                if(argsList.Count < 2) {
                    _logger.LogWarning("Incorrect number of arguments in 'onclick':{}", argsList.Count);
                    return;
                }
                if(argsList[0] != "this" || !JavascriptFunctionArgumentsParsingResult.IsParsedArgumentQuoted(argsList[1])) {
                    //like function alfaHtmlEvent(this,'ADIF_Name', new{x})
                    _logger.LogWarning("Unconventional code in 'onclick':{}", onclickCode);
                    return;
                }

                // The inline handler is replaced by a unique class (cls, root, event index), and
                // the event's TargetElementSelector points at that class.
                if(el.HasAttribute(onclickAttribute)) { el.RemoveAttribute(onclickAttribute); }

                string eventCssClass = "cls" + placeholderRoot + events.Count.ToString(CultureInfo.InvariantCulture);
                el.ClassList.Add(eventCssClass);

                string eventArg1;
                { //tokens[0] has form '@D.CMD' or 'ADIF_PropertyName"
                    string eventArg1Str = JavascriptFunctionArgumentsParsingResult.UnquoteParsedArg(argsList[1]);
                    eventArg1 = eventArg1Str;
                }


                string arg3 = null;
                //selected value string in js code can be parsed only a valid literal, like 'ValueNameOrConstant'; otherwise this action goes to destination, fullEvaluation isn't applied.
                (string selectedValueStr, string fullEvaluationStr) = ParseArgsTokensFromEventCall(argsList);

                // ADIF_ names keep their own event name with Arg value:evaluation; with only two
                // call arguments both parts are null and Arg is just a colon.
                if(eventArg1.StartsWith("ADIF_")) {
                    //codes might be 'ADIF_PropertyName', 'ADIF_PropertyName', 'new{name:value}'
                    arg3 = $"{selectedValueStr}:{fullEvaluationStr}";
                } else if(eventArg1.StartsWith("WF_")) {
                    // WF_ names become a WF_Event whose Arg joins name and value, e.g. WF_Go=x
                    // when the third argument unquotes to x.
                    arg3 = $"{eventArg1}={selectedValueStr}";
                    eventArg1 = PresentationEventType.WF_Event.ToString();
                } else {
                    //Example code onclick=alfaHtmlEvent(this,'@D.newtest','Value','true')"
                    string selectedValueStr2 = string.IsNullOrEmpty(selectedValueStr) ? "null" : selectedValueStr;
                    // Any other name becomes a SolutionHtmlEvent with Arg name:value:evaluation,
                    // with missing parts defaulting to null and ALFA_DEFAULT; a name @D.newtest
                    // with no further arguments gives @D.newtest:null:ALFA_DEFAULT.
                    string fullEvaluationStr2 = string.IsNullOrEmpty(fullEvaluationStr) ? "ALFA_DEFAULT" : fullEvaluationStr;
                    //Example code onclick=alfaHtmlEvent(this,'@D.newtest','Value','true')"
                    arg3 = $"{eventArg1}:{selectedValueStr2}:{fullEvaluationStr2}";
                    eventArg1 = PresentationEventType.SolutionHtmlEvent.ToString();
                }
                var ev = new HtmlViewEventModel {
                    EventName = eventArg1,
                    TargetElementSelector = "." + eventCssClass,
                    Arg = arg3
                };
                events.Add(ev);
            }

            Dictionary<string, string> extraStyles = new Dictionary<string, string>();

            // One nonce is shared by all inlined style blocks, and it is reported only if at least
            // one stylesheet file was actually read.
            string nonceRoot = "n" + placeholderRoot + "0";
            bool anyLinkLoaded = false;
            foreach(Element tagElem in doc.DocumentElement.QuerySelectorAll(selectors: "*")) {
                processOnClickAttribute(tagElem);

                switch(tagElem.TagName.ToLowerInvariant()) {
                    case "img":
                        processImageElement(tagElem);
                        break;
                    case "link":
                        // Only links whose type is text/css and rel is stylesheet, both compared
                        // exactly, are handled. An existing temp file becomes a nonce-tagged style
                        // block appended to the body, and the link is removed whether or not the
                        // file existed.
                        if(tagElem.GetAttribute(attrName: "type") != "text/css" || tagElem.GetAttribute(attrName: "rel") != "stylesheet") { break; }
                            string href = tagElem.GetAttribute(attrName: "href");
                            if(string.IsNullOrEmpty(href)) { break; }
                            string filePath = _pathManager.GetTempFilePhysicalPath(href);
                            if(File.Exists(filePath)) {
                                var newElement = doc.CreateElement(localName: "style");
                                newElement.SetAttribute("nonce", nonceRoot);
                                anyLinkLoaded = true;
                                newElement.InnerHTML = File.ReadAllText(filePath);
                                doc.Body.AppendChild(newElement);
                            }
                            tagElem.ParentElement.RemoveChild(tagElem);
                        break;
                    case "body":
                        string stAttr = tagElem.GetAttribute("style");
                        if(string.IsNullOrEmpty(stAttr)) { break; }

                        // Declarations are split on semicolons, then on the first colon only, so
                        // colons inside a value survive. Example: margin:0;background:#fff yields
                        // background-color #fff. Only the first background declaration counts, and
                        // a name with surrounding spaces does not match.
                        string[][] parsedStyles = stAttr.Split(';').Select(stel => stel.Split(':', 2)).Where(el => el.Length >= 2).Where(el => "background".Equals(el[0], StringComparison.InvariantCultureIgnoreCase)).ToArray();
                        string retrievedBg = parsedStyles.Select(el => el[1]).FirstOrDefault();
                        if(!string.IsNullOrEmpty(retrievedBg)) {
                            extraStyles["background-color"] = retrievedBg;
                        }
                        break;
                }
            }

            // Only body content is sent, which is why inlined styles are appended to the body;
            // empty event and image lists become null.
            var model = new HtmlViewControlModel {
                HtmlContent = doc.Body.InnerHTML,
                CustomEvents = events.Count > 0 ? events : null,
                Images = imagePlaceholders.Count > 0 ? imagePlaceholders : null,
                NoncePlaceholder = anyLinkLoaded ? nonceRoot : null
            };
            SetCommonPresentationObjectProperties(model, aControl);

            // Written after the common properties, so any existing entry under the same key in
            // Styles is replaced.
            if(extraStyles.Any()) {
                foreach(string k in extraStyles.Keys) {
                    model.Styles[k] = extraStyles[k];
                }
            }

            return model;
        }

        /// <summary>
        /// Reads the optional third and fourth alfaHtmlEvent arguments; fewer than three arguments
        /// gives (null, null). A bare null literal maps to C# null, and anything else is unquoted.
        /// Example: this,'ADIF_X','Val' gives the unquoted Val and null.
        /// </summary>
        internal static (string argsHandler, string evtotkn) ParseArgsTokensFromEventCall(IList<string> parsedArgs) {
            if(parsedArgs.Count < 3) { return (null, null); }

            string evtotkn = null;
            if(parsedArgs.Count >= 4) {
                string argStrWithQuot = parsedArgs[3];
                evtotkn = argStrWithQuot == "null" ? null : JavascriptFunctionArgumentsParsingResult.UnquoteParsedArg(argStrWithQuot);
            }
            
            var argsHandlerStr = parsedArgs[2];
            //Treatment with null is a hack and it's intended to fix infrastructure problem at the moment, but it causes inability for user to pass raw javascript having such form.
            return (argsHandler: argsHandlerStr == "null" ? null : JavascriptFunctionArgumentsParsingResult.UnquoteParsedArg(argsHandlerStr), evtotkn);
        }
    }
}
