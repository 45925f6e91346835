/*
 * Turns a diagram object's stored web export into an HTML page that the presentation shows. When
 * the inherited HTML rescan leaves htmlText empty, RescanInternal resolves the diagram reference
 * and downloads and unzips its web-content document into a fresh temporary subdirectory. It then
 * writes a wrapper page into that same folder. The wrapper, built as a string by
 * GetVisioDiagramWrappingHtml, opens the start page in an iframe, loads a companion references XML
 * file and tags clickable areas and shapes with object references, so that ctrl-clicks become
 * selection notifications. The wrapper's path becomes htmlText, and the rest of the class adds a
 * designer button outside service mode and lists export formats.
 */
using System.IO;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Builds on the HTML presentation: its own diagram content is produced only when the inherited
    /// rescan yields no HTML text.
    /// </summary>
    public class AlfaPresentationVisioDiagram : AlfaPresentationHtml
    {
        /// <summary>
        /// Class name compared with the model-source class of baseReference; on a match the base
        /// reference itself serves as the diagram reference.
        /// </summary>
        public const string VisioDiagramClass = "ALFA_VISIODIAGRAM";

        // generic names for visio web-report
        public const string FilePrefixName = "VisioStartPage";
        /// <summary>
        /// Name given to the extra designer button created in CreateButtonsForStandardOperations.
        /// </summary>
        public const string DesignerButtonName = "OpenVisioDiagramDesigner";

        #region Members
        
        /// <summary>
        /// Explicitly assigned diagram reference; while it is Empty the property getter falls back
        /// to baseReference, and Clear resets it to Empty.
        /// </summary>
        protected AlfaReference visioDiagramRef = AlfaReference.Empty;

        #endregion Members
        #region Properties

        public AlfaReference VisioDiagramRef
        {
            // Prefers the explicit reference. If that is empty and a model source exists, it
            // returns baseReference only when that reference's class is ALFA_VISIODIAGRAM,
            // otherwise Empty. Example: nothing assigned and the base class is ALFA_VISIODIAGRAM
            // gives baseReference.
            get
            {
                AlfaReference theRef = visioDiagramRef;

                if (theRef.IsEmpty && ms != null)
                {
                    string baseClassName = ms.GetClassName(this.baseReference);
                    if (baseClassName == VisioDiagramClass)
                        theRef = baseReference;
                }
                return theRef;
            }
            // Assigning Empty re-enables the fallback to baseReference in the getter.
            set
            {
                visioDiagramRef = value;
            }
        }
        
        #endregion Properties

        #region Constructors

        public AlfaPresentationVisioDiagram()
        {
        }

        public AlfaPresentationVisioDiagram(AlfaModelSource aMS, AlfaPresentationDef anObjDef)
            : base(aMS, anObjDef)
        {
        }

        public AlfaPresentationVisioDiagram(AlfaView aView, AlfaControl aControl)
            : base(aView,aControl)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Because RescanInternal calls Clear first, a reference assigned through VisioDiagramRef
        /// is reset before each rescan reads it, so the rescan resolves the diagram through
        /// baseReference.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            visioDiagramRef = AlfaReference.Empty;
        }

        protected override void RescanInternal()
        {
            // Clear runs before the base rescan so that state left by the previous scan is gone
            // before the base class fills htmlText again.
            Clear();
            base.RescanInternal();

            // A non-empty result from the base rescan wins; the wrapper is only generated when the
            // base produced no HTML.
            if (htmlText == "")
            {
                // This local shadows the field and reads through the property, so the
                // baseReference fallback applies.
                AlfaReference visioDiagramRef = this.VisioDiagramRef;
                if (!visioDiagramRef.IsEmpty)
                {
                    // The WEBCONTENT attribute points at the archived web export; if it is empty
                    // nothing is written and htmlText stays empty.
                    AlfaReference docWebContentRef = ms.Context.GetRefValue(visioDiagramRef,"WEBCONTENT");
                    if (!docWebContentRef.IsEmpty)
                    {
                        string basePhysDir = AlfaRunTimeEnv.TmpPhysicalPath;
                        string tmpSubDir = AlfaRunTimeEnv.GetTmpSubDir();
                        // The archive, the extracted pages and the wrapper all share this
                        // directory, so the wrapper's relative iframe source and its XML file
                        // resolve next to the extracted files.
                        string tmpDir = basePhysDir + tmpSubDir;
                        AlfaStrArray loadedFiles = new AlfaStrArray();
                        LoadVisioWebContent(docWebContentRef, tmpDir, loadedFiles);
                        
                        // find the name of start page
                        string startPageName = ms.Context.GetStrValue(visioDiagramRef,"STARTPAGE");
                        // An empty STARTPAGE value falls back to the fixed prefix name.
                        if (startPageName == "")
                            startPageName = FilePrefixName;

                        // write the wrapper file
                        string wrapperFileName = tmpSubDir + "VisioStartPage_Wrapper.html";
                        // The relative name is kept for service mode, while the full physical path
                        // is used to write the file.
                        string wrapperPath = basePhysDir + wrapperFileName;
                        WriteWrapperFile(wrapperPath, startPageName);

                        // get output file name of service here
                        if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Service)
                            htmlText = AlfaRunTimeEnv.GetTmpRelFilePath(wrapperFileName);
                        else
                            htmlText = wrapperPath;

                        // The whole temporary subdirectory, tagged with a "TmpSubDirectory:"
                        // prefix, is registered in TmpFiles instead of each file inside it.
                        TmpFiles.Add("TmpSubDirectory:" + tmpSubDir);
                    } 
                }              
            }
        }

        /// <summary>
        /// Downloads the document behind the reference into aTargetPath and extracts the archive,
        /// found at aTargetPath plus the document name, into the same folder. It then appends the
        /// archive path and every file starting with FilePrefixName to loadedFiles. Paths are
        /// joined by plain concatenation, so aTargetPath needs its trailing separator.
        /// </summary>
        public void LoadVisioWebContent(AlfaReference aDocWebContentRef, 
                                        string aTargetPath, AlfaStrArray loadedFiles)
        {
            DocNodeInfo docWebContentInfo = ms.DocManager.GetNodeInfoFromRef(aDocWebContentRef);
            string importedWebContentPath = aTargetPath + docWebContentInfo.Name;
            ms.DocManager.DownloadDocumentToFolder(docWebContentInfo,aTargetPath);
            ZipUtils.ExtractZipFile(importedWebContentPath,aTargetPath,
                                    false,"");
            loadedFiles.Add(importedWebContentPath);

            // find starting file name
            string startingFilePrefixName = FilePrefixName;

            // process downloaded files from the folder
            DirectoryInfo tmpDirInfo = new DirectoryInfo(aTargetPath);
            // The search uses the fixed prefix, not the STARTPAGE value, so a start page with
            // another name is not added to loadedFiles.
            FileInfo[] downloadedFileInfos = tmpDirInfo.GetFiles(startingFilePrefixName+"*");
            foreach (FileInfo aFileInfo in downloadedFileInfos)
            {
                loadedFiles.Add(aFileInfo.FullName);
            }
        }

        /// <summary>
        /// Creates or overwrites aFileName and writes the wrapper HTML as UTF-8, which matches the
        /// charset declared in the page's meta tag.
        /// </summary>
        protected void WriteWrapperFile(string aFileName, string aStartPageName)
        {
            string visioWrapperHtmlData = GetVisioDiagramWrappingHtml(aStartPageName);

            FileStream fs = null;
            StreamWriter sw = null;

            try
            {
                fs = new FileStream(aFileName, FileMode.Create);
                sw = new StreamWriter(fs, System.Text.Encoding.UTF8);
                sw.Write(visioWrapperHtmlData);
            }
            finally
            {
                // Closing the writer also closes the underlying stream and flushes buffered text.
                if (sw != null)
                    sw.Close();
                // The stream is closed directly only when it opened but the writer was never
                // created.
                if (sw == null && fs != null)
                {
                    fs.Flush();
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Returns the complete wrapper page as one string; the click handler it contains differs
        /// between service mode and other modes, because that part is chosen in C# at build time.
        /// </summary>
        protected string GetVisioDiagramWrappingHtml(string aStartPageName)
        {
            string aResult = "";
            aResult += "<html>\r\n";
            aResult += "<head>\r\n";
            aResult += "<meta http-equiv=\"Content-Type\" content=\"text/html; "+
                       "charset=UTF-8\"/>\r\n";
            aResult += "<title>\r\n";
            aResult += "</title>\r\n";
            aResult += "<script type=\"text/javascript\" language=\"javascript\">\r\n";
            // Page-global holder for the references XML; FindRefXml returns null until
            // OnLoadVisioWrapperFrame has loaded it.
            aResult += "var VisioPageRefXml = null;\r\n";
            // Loads an XML file synchronously through an ActiveX XML DOM object, trying a second
            // ProgID when the first cannot be created; returns null if neither exists or if
            // parsing reports an error.
            aResult += "function GetXmlData(file)\r\n";
            aResult += "{\r\n";
            aResult += "\tvar temp = null;\r\n";
            aResult += "\ttemp = CreateObject(\"Microsoft.XMLDOM\");\r\n";
            aResult += "\tif ( temp == null ) {\r\n";
            aResult += "\t\ttemp = CreateObject(\"MSXML2.DOMDocument\");\r\n";
            aResult += "\t}\r\n";
            aResult += "\tif ( temp != null ) {\r\n";
            aResult += "\t\ttemp.async = false;\r\n";
            aResult += "\t\ttemp.load(file);\r\n";
            aResult += "\t\tif ( temp.parseError.errorCode != 0 ) {\r\n";
            aResult += "\t\t\ttemp = null;\r\n";
            aResult += "\t\t}\r\n";
            aResult += "\t}\r\n";
            aResult += "\treturn temp;\r\n";
            aResult += "}\r\n";
            aResult += "function CreateObject (strObj)\r\n";
            aResult += "{\r\n";
            aResult += "\tvar obj = null;\r\n";
            // The eval-wrapped try/catch turns a failed ActiveX creation into a null result
            // instead of a script error.
            aResult += "\teval (\"try { obj = new ActiveXObject(strObj); } catch (e) {}\");\r\n";
            aResult += "\treturn obj;\r\n";
            aResult += "}\r\n";
            // Walks from the VisioDocument root to the Page with the given ID and then to the
            // Shape with the given ID, and returns that shape's Reference attribute; returns null
            // at any missing step.
            aResult += "function FindRefXml(pageID, shapeID)\r\n";
            aResult += "{\r\n";
            aResult += "\tvar aRef = null;\r\n";
            aResult += "\tif ( VisioPageRefXml != null ) {\r\n";
            aResult += "\t\tvar pagesObj = VisioPageRefXml.selectSingleNode('VisioDocument');\r\n";
            aResult += "\t\tif ( !pagesObj ) {\r\n";
            aResult += "\t\t\treturn null;\r\n";
            aResult += "\t\t}\r\n";
            aResult += "\t\tvar pageQuerryString = './/Page[@ID = \"' + pageID + '\"]';\r\n";
            aResult += "\t\tvar pageObj = pagesObj.selectSingleNode(pageQuerryString);\r\n";
            aResult += "\t\tif ( pageObj == null ) {\r\n";
            aResult += "\t\t\treturn null;\r\n";
            aResult += "\t\t}\r\n";
            aResult += "\t\tvar shapeQuerryString = './/Shape[@ID = \"' + shapeID + '\"]';\r\n";
            aResult += "\t\tvar shapeObj = pageObj.selectSingleNode(shapeQuerryString);\r\n";
            aResult += "\t\tif ( shapeObj == null )\r\n";
            aResult += "\t\t\treturn null;\r\n";
            aResult += "\t\taRef = shapeObj.getAttribute('Reference');\r\n";
            aResult += "\t}\r\n";
            aResult += "\treturn aRef;\r\n";
            aResult += "}\r\n";
            // Parses the element's onclick source for the OnShapeClick( call and takes the text up
            // to the first comma as the page id. The shape id runs up to the next comma, if one
            // comes before ')', otherwise up to ')'. Example: OnShapeClick(3,17) gives page "3"
            // and shape "17", and OnShapeClick(3,17,x) also gives shape "17". The looked-up
            // reference is stored as the expando alfareference.
            aResult += "function SetObjectReference(anElement)\r\n";
            aResult += "{\r\n";
            aResult += "\tif ( anElement.onclick ) {\r\n";
            aResult += "\t\tvar fString = anElement.onclick.toString();\r\n";
            aResult += "\t\tif ( fString != '' ) {\r\n";
            aResult += "\t\t\tvar pattern = 'OnShapeClick(';\r\n";
            aResult += "\t\t\tvar index = fString.indexOf(pattern);\r\n";
            aResult += "\t\t\tvar pageId = '';\r\n";
            aResult += "\t\t\tvar shapeId = '';\r\n";
            aResult += "\t\t\tif ( index != -1 ) {\r\n";
            aResult += "\t\t\t\tindex = index + pattern.length;\r\n";
            aResult += "\t\t\t\tvar tIndex = fString.indexOf(',', index);\r\n";
            aResult += "\t\t\t\tif ( tIndex != -1 ) {\r\n";
            aResult += "\t\t\t\t\tpageId = fString.substring(index, tIndex);\r\n";
            aResult += "\t\t\t\t\ttIndex++;\r\n";
            aResult += "\t\t\t\t\tvar bIndex = fString.indexOf(')', tIndex);\r\n";
            aResult += "\t\t\t\t\tif ( bIndex != -1 ) {\r\n";
            aResult += "\t\t\t\t\t\tvar t2Index = fString.indexOf(',', tIndex);\r\n";
            aResult += "\t\t\t\t\t\tif ( t2Index != -1 && t2Index < bIndex )\r\n";
            aResult += "\t\t\t\t\t\t\tshapeId = fString.substring(tIndex, t2Index);\r\n";
            aResult += "\t\t\t\t\t\telse\r\n";
            aResult += "\t\t\t\t\t\t\tshapeId = fString.substring(tIndex, bIndex);\r\n";
            aResult += "\t\t\t\t\t}\r\n";
            aResult += "\t\t\t\t}\r\n";
            aResult += "\t\t\t}\r\n";
            aResult += "\t\t\tif ( pageId != '' && shapeId != '' ) {\r\n";
            aResult += "\t\t\t\tvar aRef = FindRefXml(pageId, shapeId);\r\n";
            aResult += "\t\t\t\tif ( aRef != '' )\r\n";
            aResult += "\t\t\t\t\tanElement.alfareference = aRef;\r\n";
            aResult += "\t\t\t}\r\n";
            aResult += "\t\t}\r\n";
            aResult += "\t}\r\n";
            aResult += "}\r\n";
            // Runs when the wrapper iframe finishes loading: loads the start page's _Refs.xml
            // file, attaches handlers to the frame document if it is already loaded, and then
            // visits each child frame.
            aResult += "function OnLoadVisioWrapperFrame()\r\n";
            aResult += "{\r\n";
            aResult += "\tvar aFrame = document.all['VisioWrapperFrame'];\r\n";
            aResult += "\tif ( aFrame ) {\r\n";
            aResult += "\t\tvar aWindow = aFrame.contentWindow;\r\n";
            aResult += "\t\tif ( aWindow != null ) {\r\n";
            // JavaScriptStringEncode keeps quotes or backslashes in the start-page name from
            // breaking the generated string literal.
            aResult += "\t\t\tVisioPageRefXml = GetXmlData('" + System.Web.HttpUtility.JavaScriptStringEncode(aStartPageName) + "_Refs.xml');\r\n";
            aResult += "\t\t\tvar aDoc = aWindow.document;\r\n";
            aResult += "\t\t\tif ( aDoc != null ) {\r\n";
            aResult += "\t\t\t\tvar aState = aDoc.readyState;\r\n";
            aResult += "\t\t\t\tif ( aState == 'loaded' || aState == 'interactive' || aState == 'complete' )\r\n";
            aResult += "\t\t\t\t\tAttachClickEvents(aDoc);\r\n";
            aResult += "\t\t\t\tvar aWinFrames = aWindow.frames;\r\n";
            aResult += "\t\t\t\tfor ( var i = 0; i < aWinFrames.length; i++ ) {\r\n";
            aResult += "\t\t\t\t\tvar aChildWin = aWindow.frames(i);\r\n";
            aResult += "\t\t\t\t\tCheckChildWindowOnLoad(aChildWin);\r\n";
            aResult += "\t\t\t\t}\r\n";
            aResult += "\t\t\t}\r\n";
            aResult += "\t\t}\r\n";
            aResult += "\t}\r\n";
            aResult += "}\r\n";
            // The onLoadEventAttached expando stops a second onload handler from being attached
            // when the same frame element is visited again.
            aResult += "function AttachOnLoadEvents(anObject)\r\n";
            aResult += "{\r\n";
            aResult += "\tif ( !anObject.onLoadEventAttached ) {\r\n";
            aResult += "\t\tanObject.attachEvent('onload', OnLoadVisioFrameWindow);\r\n";
            aResult += "\t\tanObject.onLoadEventAttached = true;\r\n";
            aResult += "\t}\r\n";
            aResult += "}\r\n";
            // Attaches one click handler per document, guarded by an expando flag, and then tags
            // every AREA and shape element with its object reference.
            aResult += "function AttachClickEvents(aDoc)\r\n";
            aResult += "{\r\n";
            aResult += "\tif ( !aDoc.onClickEventAttached ) {\r\n";
            aResult += "\t\taDoc.attachEvent('onclick', OnVisioClickEvent);\r\n";
            aResult += "\t\taDoc.onClickEventAttached = true;\r\n";
            aResult += "\t}\r\n";
            aResult += "\tvar items = aDoc.getElementsByTagName('AREA');\r\n";
            aResult += "\tif ( items != null ) {\r\n";
            aResult += "\t\tfor ( var i = 0; i < items.length; i++ ) {\r\n";
            aResult += "\t\t\tSetObjectReference(items[i]);\r\n";
            aResult += "\t\t}\r\n";
            aResult += "\t}\r\n";
            aResult += "\tvar items = aDoc.getElementsByTagName('shape');\r\n";
            aResult += "\tif ( items != null ) {\r\n";
            aResult += "\t\tfor ( var i = 0; i < items.length; i++ ) {\r\n";
            aResult += "\t\t\tSetObjectReference(items[i]);\r\n";
            aResult += "\t\t}\r\n";
            aResult += "\t}\r\n";
            aResult += "}\r\n";
            // Frames that are already loaded are handled at once, recursing into their own frames.
            // The frame element also gets an onload hook, so a frame that loads or reloads later
            // is handled then.
            aResult += "function CheckChildWindowOnLoad(aWindow)\r\n";
            aResult += "{\r\n";
            aResult += "\tvar aDoc = aWindow.document;\r\n";
            aResult += "\tif ( aDoc != null ) {\r\n";
            aResult += "\t\tvar aState = aDoc.readyState;\r\n";
            aResult += "\t\tif ( aState == 'loaded' || aState == 'interactive' || aState == 'complete' ) {\r\n";
            aResult += "\t\t\tAttachClickEvents(aDoc);\r\n";
            aResult += "\t\t\tvar aWinFrames = aWindow.frames;\r\n";
            aResult += "\t\t\tfor ( var i = 0; i < aWinFrames.length; i++ ) {\r\n";
            aResult += "\t\t\t\tvar aChildWin = aWindow.frames(i);\r\n";
            aResult += "\t\t\t\tCheckChildWindowOnLoad(aChildWin);\r\n";
            aResult += "\t\t\t}\r\n";
            aResult += "\t\t}\r\n";
            aResult += "\t}\r\n";
            aResult += "\tvar aFrame = aWindow.frameElement;\r\n";
            aResult += "\tif ( aFrame ) {\r\n";
            aResult += "\t\tAttachOnLoadEvents(aFrame);\r\n";
            aResult += "\t}\r\n";
            aResult += "}\r\n";
            // onload handler for a frame element: reattaches click handling to the newly loaded
            // document and visits its child frames.
            aResult += "function OnLoadVisioFrameWindow()\r\n";
            aResult += "{\r\n";
            aResult += "\tvar aWin = this.window;\r\n";
            aResult += "\tAttachClickEvents(aWin.document);\r\n";
            aResult += "\tvar aWinFrames = aWin.frames;\r\n";
            aResult += "\tfor ( var i = 0; i < aWinFrames.length; i++ ) {\r\n";
            aResult += "\t\tvar aChildWin = aWinFrames[i];\r\n";
            aResult += "\t\tCheckChildWindowOnLoad(aChildWin);\r\n";
            aResult += "\t}\r\n";
            aResult += "}\r\n";
            // Only a ctrl-click on a tagged element yields a reference; any other click leaves
            // aRef empty, so the default reference is sent. A click whose source has the hidden
            // anchor's id is ignored.
            aResult += "function OnVisioClickEvent()\r\n";
            aResult += "{\r\n";
            aResult += "\tvar aWin = this.window;\r\n";
            aResult += "\tvar selRef = document.getElementById('VisioDiagram_sel');\r\n";
            aResult += "\tvar aRef = '';\r\n";
            aResult += "\tif ( selRef ) {\r\n";
            aResult += "\t\tvar anEvent = FindEvent(aWin);\r\n";
            aResult += "\t\tif ( anEvent != null && anEvent.ctrlKey ) {\r\n";
            aResult += "\t\t\tvar x = anEvent.srcElement;\r\n";
            aResult += "\t\t\tif ( x ) {\r\n";
            aResult += "\t\t\t\tif ( x.id == selRef.id ) \r\n";
            aResult += "\t\t\t\t\treturn;\r\n";
            aResult += "\t\t\t\taRef = x.alfareference;\r\n";
            aResult += "\t\t\t}\r\n";
            aResult += "\t\t}\r\n";
            aResult += "\t}\r\n";
            // Chosen in C# when the page is generated. Outside service mode the reference is sent
            // through the hidden anchor's link and a click. In service mode it is set as expandos
            // on the hosting frame element, which is then clicked.
            if (AlfaRunTimeEnv.AlfaMode != AlfaMode.Service)
            {
                aResult += "\tif ( !aRef || aRef == '' )\r\n";
                aResult += "\t\taRef = '0-1-0';\r\n";
                aResult += "\tif ( selRef ) {\r\n";
                aResult += "\t\tselRef.href = 'http://AlfaProg?SelectInstance=' + aRef;\r\n";
                aResult += "\t\tselRef.click();\r\n";
                aResult += "\t}\r\n";
            }
            else
            {
                aResult += "\tif ( !aRef || aRef == '' )\r\n";
                aResult += "\t\taRef = '0-0-0';\r\n";
                aResult += "\twindow.frameElement.alfareference = aRef;";
                aResult += "\twindow.frameElement.selNotify = true;";
                aResult += "\twindow.frameElement.click();";
            }
            aResult += "}\r\n";
            // Depth-first search through nested frames that returns the first window event found,
            // or null if none of the frames has a current event.
            aResult += "function FindEvent(aWindow)\r\n";
            aResult += "{\r\n";
            aResult += "\tif ( aWindow.event != null ) return aWindow.event;\r\n";
            aResult += "\tvar aWinFrames = aWindow.frames;\r\n";
            aResult += "\tfor ( var i = 0; i < aWinFrames.length; i++ ) {\r\n";
            aResult += "\t\tvar aChildWin = aWindow.frames(i);\r\n";
            aResult += "\t\tvar anEvent = FindEvent(aChildWin);\r\n";
            aResult += "\t\tif ( anEvent != null ) return anEvent;\r\n";
            aResult += "\t}\r\n";
            aResult += "\treturn null;\r\n";
            aResult += "}\r\n";
            aResult += "</script>\r\n";
            aResult += "</head>\r\n";
            aResult += "<body leftmargin='0' topmargin='0'rightmargin='0'bottommargin='0' "+
                    "scroll='no' bgcolor='#FFFFFF'>\r\n";
            // Hidden anchor whose href OnVisioClickEvent rewrites with the chosen reference before
            // clicking it.
            aResult += "<a ID='VisioDiagram_sel' href='http://AlfaProg?SelectInstance=0-1-0' style='display:none;' target='_self'></a>\r\n";
            // The start-page name is URI-escaped, and the counter gives each generated page a
            // distinct query string; onload starts the handler wiring.
            aResult += "<iframe id = 'VisioWrapperFrame' frameborder='0' src='" +
                       System.Uri.EscapeDataString(aStartPageName) + ".htm?" + AlfaRunTimeEnv.GetCounterAsString() +
                       "' width='100%' height='100%' onload='OnLoadVisioWrapperFrame()'>\r\n";
            aResult += "</iframe>\r\n";
            aResult += "</body>\r\n";
            aResult += "</html>\r\n";

            return aResult;
        }

        /// <summary>
        /// Each entry is a translated caption and an extension joined by '|'.
        /// </summary>
        protected override AlfaStrArray GetExportFormatTypes()
        {
            AlfaStrArray explist = new AlfaStrArray();
            explist.Add(Tr.Translate("ZIP File") + "|.zip");
            explist.Add(Tr.Translate("MS Visio Diagram File") + "|.vsd");
            return explist;
        }

        /// <summary>
        /// Returns Empty when no diagram reference resolves; otherwise reads the DIAGRAM attribute
        /// of the diagram object.
        /// </summary>
        public AlfaReference GetDocDiagramReference()
        {
            AlfaReference aVisioRef = VisioDiagramRef;
            AlfaReference aDocDiagramRef = AlfaReference.Empty;
            if (!aVisioRef.IsEmpty)
            {
                aDocDiagramRef = ms.Context.GetRefValue(aVisioRef, "DIAGRAM");
            }
            return aDocDiagramRef;
        }
        
        /// <summary>
        /// Same resolution as GetDocDiagramReference, but reads the WEBCONTENT attribute that
        /// RescanInternal downloads.
        /// </summary>
        public AlfaReference GetDocWebContentReference()
        {
            AlfaReference aVisioRef = VisioDiagramRef;
            AlfaReference aDocWebContentRef = AlfaReference.Empty;
            if (!aVisioRef.IsEmpty)
            {
                aDocWebContentRef = ms.Context.GetRefValue(aVisioRef,"WEBCONTENT");
            }
            return aDocWebContentRef;
        }

        /// <summary>
        /// The designer button is added only outside service mode and applies to the base instance.
        /// </summary>
        protected override void CreateButtonsForStandardOperations()
        {
            base.CreateButtonsForStandardOperations();

            if (AlfaRunTimeEnv.AlfaMode != AlfaMode.Service)
            {
                AlfaButton btn = rootButton.CreateChildButton();
                btn.IsStandard = true;
                btn.Operation = ButtonOperation.OpenMSVisio;
                btn.Name = DesignerButtonName;
                btn.Picture = "MsVisioDiagram";
                btn.Caption = Tr.Translate("Open MS Visio Diagram");
                btn.DisableInShowMode = true;
                btn.ApplyTo = "BaseInstance";
                btn.Hint = Tr.Translate("Open MS Visio Diagram");
            }
        }

        /// <summary>
        /// The designer button is disabled when its own Enabled flag is off, or in a read-only view
        /// when DisableInShowMode is set. Every other button is decided by the base class.
        /// </summary>
        protected override bool IsStdButtonEnabled(AlfaButton aBtn)
        {
            if (aBtn.IsStandard && aBtn.Operation == ButtonOperation.OpenMSVisio)
            {
                if (!aBtn.Enabled)
                    return false;
                if (ViewMode == AppViewMode.ReadOnly && aBtn.DisableInShowMode)
                    return false;
                return true;
            }

            return base.IsStdButtonEnabled(aBtn);
        }

        #endregion Methods
    }
}
