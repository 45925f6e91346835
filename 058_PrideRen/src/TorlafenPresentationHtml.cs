/*
 * Holds a presentation's HTML, either raw markup or a resolved link, and keeps the list of files
 * written or attached for it. RescanInternal clears the state and calls GetHtmlData to resolve the
 * control's source into a URL, help path or stored document text. In web mode, raw markup is
 * written to a temporary file whose path replaces the text before it is handed to the control.
 * Export runs through GetExportHtml or GetTextXmlExport and, when external files exist,
 * CreateZipArchive. Both rewrite the markup with AdjustHtmlForExport and add the runtime icon
 * files. SaveRunTimeSettings and RestoreRunTimeSettings persist the first selected reference under
 * a per-presentation key.
 */
using System;
using System.IO;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ObdaLix;

namespace PrideRen
{
    public class AlfaPresentationHtml : AlfaPresentationObject
    {
        /// <summary>
        /// File name used when markup is written to disk; set from GetHtmlFileName by every
        /// constructor and renewed by CreateTmpHtmlFile.
        /// </summary>
        protected string htmlFileName = "";
        protected string htmlText = "";
        /// <summary>
        /// Files tied to this presentation: added external files and files written here; any entry
        /// makes NeedsZipping true and feeds the export methods.
        /// </summary>
        private AlfaStrArray curFiles = new AlfaStrArray();
        private AlfaRefArray selection = new AlfaRefArray();
        private string onLoadScript = "";

        public string OnGetValue { get; set; } = String.Empty;

        public AlfaPresentationHtml()
        {
            htmlFileName = GetHtmlFileName();
        }

        public AlfaPresentationHtml(AlfaModelSource aMS, AlfaPresentationDef anObjDef)
        {
            ms = aMS;
            objDef = anObjDef;
            htmlFileName = GetHtmlFileName();
        }

        public AlfaPresentationHtml(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            htmlFileName = GetHtmlFileName();
        }

        /// <summary>
        /// Web mode uses a new GUID so concurrent sessions get distinct names; other modes use the
        /// runtime counter. Either way ".html" is appended.
        /// </summary>
        private static string GetHtmlFileName()
        {
            string counter = "";
            
            if(AlfaRunTimeEnv.AlfaMode == AlfaMode.Web)
            {
                counter = AlfaGuid.New();
            }
            else
                counter = AlfaRunTimeEnv.GetCounterAsString();

            return counter + ".html";
        }

        public string OnLoadScript
        {
            get { return onLoadScript; }
            set { onLoadScript = value; }
        }

        public string HtmlText
        {
            get { return htmlText; }
            set { htmlText = value; }
        }

        public bool HasValue => OnGetValue.HasContent();

        public override void Dispose()
        {
            base.Dispose();
        }

        public override void Clear()
        {
            // curFiles and htmlText are reset, but tmpFiles is left alone, so files already
            // recorded there stay tracked by the base class.
            base.Clear();
            curFiles.Clear();
            htmlText = "";
        }

        public AlfaStrArray ExternalFiles
        {
            get { return curFiles; }
        }

        public void AddExternalFile(string aFileName)
        {
            // Each file goes into curFiles for export and into the base class's tmpFiles list.
            curFiles.Adjoin(aFileName);
            tmpFiles.Adjoin(aFileName);
        }

        public void AddExternalFiles(AlfaStrArray anArray)
        {
            for (int i = 0; i < anArray.Count; ++i)
                AddExternalFile(anArray[i]);
        }

        public override bool IsEmpty()
        {
            // Only the markup is checked; a presentation with external files but no htmlText still
            // counts as empty.
            if (htmlText == "")
                return true;
            return false;
        }

        public override bool NeedsZipping
        {
            // Any external file turns the export into a ZIP, as GetExportFormatTypes and
            // GetTextXmlExport show.
            get { return base.NeedsZipping || curFiles.Count > 0; }
        }

        public override void SetSelection(AlfaRefArray refs)
        {
            selection.Set(refs);
            // The selection is stored before the commit notification runs, so handlers see the new
            // value.
            OnSelectionCommited();
        }

        public override AlfaRefArray GetSelection()
        {
            // Callers get a new array built from the selection rather than the field itself.
            return new AlfaRefArray(selection);
        }

        public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
        {
            POSelectionArray res = new POSelectionArray();
            AlfaRefArray arr = GetSelection();
            for (int i = 0; i < arr.Count; ++i)
                res.Add(new POSelection(arr[i]));
            return res;
        }

        override protected void RescanInternal()
        {
            // Clearing htmlText first matters: GetHtmlData returns htmlText unchanged whenever it
            // is non-empty, so leftover text would stop the source from being resolved again.
            Clear();

            // Settings are restored before the base rescan, so the saved selection is in place
            // while the base class rescans.
            RestoreRunTimeSettings();
            base.RescanInternal();

            if (control != null && control.SubType == "ExternalHtml")
                htmlText = GetHtmlData();

            // In web mode a non-empty htmlText that the Uri constructor rejects is treated as raw
            // markup. It is written to htmlFileName, and the runtime-relative path of that file
            // replaces the text. Text the constructor accepts, such as a link, is passed on
            // unchanged.
            if(htmlText != "" && AlfaRunTimeEnv.AlfaMode == AlfaMode.Web)
            {
                try
                {
                    Uri uri = new Uri(htmlText, UriKind.RelativeOrAbsolute);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                    WriteCurrFile(htmlFileName, htmlText);
                    htmlText = AlfaRunTimeEnv.GetRuntimeRelFilePath(htmlFileName);
                }
            }

            // The control receives either the resolved link or the path of the written file.
            if (control != null)
                control.Data = htmlText;

        }

       
        public override void PreprocessEvent(PresentationEvent e)
        {
            base.PreprocessEvent(e);
            if(e.SubType == ButtonOperation.ShowAsExpander && e.ActionInfo.View == "")
            {
                ms.FindClassById(e.ActionInfo.Reference.ClassId);
            }
        }

        public string GetExportHtml(AlfaActionInfo anInfo)
        {
            // The OnExport action handler may fill anInfo.ExportString; when it does, that string
            // is returned in place of the presentation's own markup.
            ExecuteActionEvent("OnExport", anInfo);

            if (anInfo.ExportString != "")
                return anInfo.ExportString;
            return GetExportHtml();
        }

        public string GetExportHtml()
        {
            string html = htmlText;

            // The header and footer definitions replace placeholder comments in the markup; if a
            // definition is missing or empty, its placeholder stays as it is.
            AlfaXmlObject xmlObject = ms.ViewManager.GetXmlObjectDef("HtmlExportHeader");
            if (xmlObject != null && xmlObject.XmlDef != "")
                html = html.Replace("<!-- export header -->", xmlObject.XmlDef);

            xmlObject = ms.ViewManager.GetXmlObjectDef("HtmlExportFooter");
            if (xmlObject != null && xmlObject.XmlDef != "")
                html = html.Replace("<!-- export footer -->", xmlObject.XmlDef);

            return html;
        }

        protected override AlfaStrArray GetExportFormatTypes()
        {
            AlfaStrArray strs = new AlfaStrArray();
            // Entries use the form "label|.extension", with one entry for ZIP or for HTML
            // depending on NeedsZipping.
            if (NeedsZipping)
                strs.Add(Tr.Translate("ZIP File") + "|.zip");
            else
                strs.Add(Tr.Translate("HTML file") + "|.html");

            return strs;
        }

        public string GetHtmlData()
        {
            // Text that is already resolved is returned as it is, so after a rescan this returns
            // the cached result.
            if (htmlText != "")
                return htmlText;

            if (control == null)
                return "";

            string path = control.Source;
            // A navigate-back argument becomes a query string, e.g. "page.htm" becomes
            // "page.htm?NavigationBack=x".
            if (runTimeSettings != null && runTimeSettings.NavigateBackArg != "")
                path += "?NavigationBack=" + runTimeSettings.NavigateBackArg;

            
            if(view != null && view.ViewType == AlfaViewType.ExtRuler)
            {
                // If the path already holds a "?", the language argument is joined with
                // "ALFADELIMITER", so "page.htm?NavigationBack=x" becomes
                // "page.htm?NavigationBack=xALFADELIMITERLangId=..."; otherwise "?LangId=..." is
                // appended.
                string langIdStr = (path.IndexOf("?") != -1 ? "ALFADELIMITER" : "?")+ 
                    "LangId=";
                langIdStr += ms.MMCulture.ToString();
                path += langIdStr;
                try
                {
                    if(!ms.User.Reference.IsEmpty)
                    {
                        var sHandler = new SolutionHandler(ms);
                        // When a personal-info file is created for the current user, it is
                        // registered as an external file, so it is exported and tracked with the
                        // rest. The solution's PersonalInfoGuid is then passed in the link.
                        var persFileName = sHandler.CreatePersonalInfoHtmlFile(ms.User.Reference);
                        if(!String.IsNullOrEmpty(persFileName))
                        {
                            AddExternalFile(persFileName);
                            path += "ALFADELIMITER" + "PersFile=" + ms.Solution.PersonalInfoGuid;
                        }
                    }   
                }   
                catch(Exception ex)
                {
                    // Failures while building the personal-info file are only logged; the language
                    // argument already appended stays in the path.
                    LogHelper.WriteDebug(QuanoLix.LogSubjects.Core, ex.Message, ex);
                }                
             }

            if (path == "")
                return "";

            AlfaViewType type = AlfaViewType.None;
            try
            {
                // ParseViewLink classifies the link and may rewrite path through the ref argument.
                // If it throws, type stays None and the path is cleared below.
                type = AlfaObjectDef.ParseViewLink(ref path);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }

            switch (type)
            {
                case AlfaViewType.None:
                    path = "";
                    break;
                // For stored documents the returned value is the document's text, not a path. The
                // PATH value is looked up with single quotes doubled, and the first matching row
                // is downloaded.
                case AlfaViewType.IDocument:
                    {
                        AlfaSql sQL = new AlfaSql("ALFA_IDOCUMENT", "PATH", "");
                        sQL.Where = "PATH = '" + path.Replace("'", "''") + "'";
                        AlfaDataSet r = ms.GetDataSet(sQL);
                        if (r.Count != 0)
                        {
                            MemoryStream stream = new MemoryStream();
                            try
                            {
                                DocNodeInfo info = ms.DocManager.GetNodeInfoFromRef(r[0].Reference);
                                ms.DocManager.DownloadDocument(info, stream);
                                // The stream is rewound after the download so the reader starts at
                                // the first byte.
                                stream.Position = 0;

                                path = (new StreamReader(stream)).ReadToEnd();
                            }
                            catch (Exception ex)
                            {
                                // If the download fails, path keeps the link value left by
                                // ParseViewLink.
                                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                            }
                            finally
                            {
                                stream.Close();
                            }
                        }
                        break;
                    }
                case AlfaViewType.Help:
                    {
                        string serverPath = AlfaHelpManager.GetHelpPath(ms, false);
                        // The help server path is prefixed to the link; without a server, a fixed
                        // message path is returned.
                        if (serverPath == "")
                            path = "Help/Web Server has not been found.";
                        else
                            path = serverPath + path;
                        break;
                    }
                // Web URLs and web files are returned as ParseViewLink left them.
                case AlfaViewType.WebURL:
                    break;
                case AlfaViewType.WebFile:
                    break;

            }

            return path;
        }

        public string CreateTmpHtmlFile(string aHtmlText)
        {
            // Each call takes a fresh name and stores it in htmlFileName, so later writes through
            // that field use the newest file.
            htmlFileName = GetHtmlFileName();
            
            WriteCurrFile(htmlFileName, aHtmlText);
            // Unlike RescanInternal, which uses the runtime-relative path, this returns the
            // temporary-folder relative path.
            return AlfaRunTimeEnv.GetTmpRelFilePath(htmlFileName);
        }

        protected void WriteCurrFile(string aFileName, string text)
        {
            // The physical temporary path is recorded in curFiles for export and in tmpFiles for
            // the base class before the file is written.
            string physName = AlfaRunTimeEnv.GetTmpPhysFileName(aFileName);
            curFiles.Add(physName);
            tmpFiles.Adjoin(physName);
            WriteFile(physName, text);
        }

        protected void WriteTmpCurrFile(string aFileName, string text)
        {
            string physName = AlfaRunTimeEnv.GetTmpPhysFileName(aFileName);
            curFiles.Add(physName);
            tmpFiles.Adjoin(physName);
            WriteFile(physName, text);
        }

        // zipFileName is a physical filename
        public void CreateZipArchive(string zipFileName)
        {
            // Works on a copy, so curFiles keeps .zip entries and the main page while the archive
            // list is built.
            AlfaStrArray zipFiles = new AlfaStrArray(curFiles);
            string mainFile = "";

            // remove zip files from the archive
            for (int i = zipFiles.Count - 1; i >= 0; --i)
            {
                // Existing archives are dropped so a ZIP is not packed into another.
                FileInfo aFile = new FileInfo(zipFiles[i]);
                if (aFile.Extension.ToLowerInvariant() == ".zip")
                    zipFiles.RemoveAt(i);
            }

            // flag the main html file and remove it from the collection
            for (int i = 0; i < zipFiles.Count; i++)
            {
                string aValue = zipFiles[i];
                FileInfo aFile = new FileInfo(aValue);
                if (aFile.Extension.ToLowerInvariant() == ".html")
                {
                    // Only the first .html entry is taken as the main page; any later .html files
                    // stay in the list and are archived unchanged.
                    zipFiles.DetachAt(i);
                    mainFile = aValue;
                    break;
                }
            }

            // read the main html file
            string html = ReadFile(mainFile, true);

            // adjust the html file by removing all references to local server
            html = AdjustHtmlForExport(html);

            // add the standard files (icons, images, etc.) 
            GetIconsFiles(zipFiles);

            // save the adjusted main html file and add it to the zip files
            string htmlFileName = "Object_" + AlfaRunTimeEnv.GetCounterAsString() + ".html";
            // WriteTmpCurrFile appends the physical name to curFiles and tmpFiles; the lines that
            // follow read it back and remove those last entries, so the rewritten page is not
            // tracked and is deleted right after zipping.
            WriteTmpCurrFile(htmlFileName, html);
            
            htmlFileName = curFiles[curFiles.Count-1];
            tmpFiles.RemoveAt(tmpFiles.Count-1);
            curFiles.RemoveAt(curFiles.Count-1);

            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Web)
            {
                // In web mode the archive itself is listed among the temporary files.
                TmpFiles.Add(zipFileName);
            }

            zipFiles.Add(htmlFileName);

            // make the zip and delete the main html file from the temporary path
            ZipUtils.UpdateZipFile(zipFileName, zipFiles.GetAsArray(), false, "", null);
            // The rewritten page exists only to be packed, so it is deleted once the archive is
            // updated.
            File.Delete(htmlFileName);
        }

        

        // the exported string in html
        public string GetTextXmlExport()
        {
            // With external files, the first .html file in curFiles is read as written; otherwise
            // the header and footer are inserted into htmlText.
            AlfaPresentationHtml anHtml = this;
            string html = "";
            if (NeedsZipping)
            {   
                string htmlFile = "";
                for (int i = 0; i < curFiles.Count; i++)
                {
                    string aValue = curFiles[i];
                    FileInfo aFile = new FileInfo(aValue);
                    if (aFile.Extension.ToLowerInvariant() == ".html")
                    {
                        htmlFile = aValue;
                        break;
                    }
                }
                
                html = ReadFile(htmlFile, true);
                
                
            }
            else if (anHtml != null)
            {
                html = anHtml.GetExportHtml();
            }

            

            // adjust the result ! remove all references to the tmp folders
            html = AdjustHtmlForExport(html);
            // XML rendering keeps only the body of the document.
            if (renderSettings.RenderFormat == AlfaRenderFormat.Xml)
                html = GetHtmlBody(html);

            return html;
        }

        public AlfaStrArray GetExternalFilesForXmlExport()
        {
            // Archives and HTML pages are dropped because the markup is exported as text; the
            // remaining attachments plus the icon files are returned.
            AlfaStrArray files = new AlfaStrArray(curFiles);
            for (int i = files.Count - 1; i >= 0; --i)
            {
                FileInfo aFile = new FileInfo(files[i]);
                if (aFile.Extension.ToLowerInvariant() == ".zip" || aFile.Extension.ToLowerInvariant() == ".html")
                    files.RemoveAt(i);
            }

            // add the standard files (icons, images, etc.) 
            GetIconsFiles(files);

            return files;
        }

        protected string AdjustHtmlForExport(string html)
        {
            // Temporary and icon folder prefixes are removed so links point to files lying next to
            // the exported page, as in the ZIP built by CreateZipArchive.
            html = html.Replace(AlfaRunTimeEnv.TmpRelativePath, "");
            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Web)
            {
                html = html.Replace(AlfaRunTimeEnv.SmallIconsPath, "");
                html = html.Replace(AlfaRunTimeEnv.LargeIconsPath, "");
                html = html.Replace(AlfaRunTimeEnv.FreeIconsPath, "");
            }

            html = html.Replace(AlfaRunTimeEnv.SmallIconsPath, "");
            html = html.Replace(AlfaRunTimeEnv.LargeIconsPath, "");
            html = html.Replace(AlfaRunTimeEnv.FreeIconsPath, "");
            html = html.Replace(AlfaRunTimeEnv.OriginalImagePath, "");

            // remove the onclick action from all control for easy validation in browsers
            html = html.Replace("onclick", "_onclick");


            // disable the onclick action for all SVG controls
            html = html.Replace("id=\"hlink_", "id=\"_hlink_");
            html = html.Replace("id='hlink_", "id='_hlink_");
            html = html.Replace("checkAndGetSVGViewer", "//checkAndGetSVGViewer");


            // When the outline wrapper is present, its opening tag is cut, and the last tag before
            // "</body>" is cut too. Scanning back from "</body>" to the nearest "<", so in
            // "...</div>\n</body>" the text "</div>\n" is removed.
            int start = html.IndexOf("<div id=\"OutlineMainDiv\"");
            if (start >= 0)
            {
                int end = html.IndexOf(">", start);
                html = html.Remove(start, (end + 1) - start);

                start = html.LastIndexOf("</body>");
                end = start-1;
                char aChar = html[end];
                while(aChar != '<')
                {
                    end -= 1;
                    aChar = html[end];
                }

                html = html.Remove(end, start - end);
            }
         


            return html;
        }

        public void GetIconsFiles(AlfaStrArray files)
        {
            // Each runtime icon path is appended; in web mode the runtime base path is swapped for
            // the web runtime physical folder so the file can be read from disk.
            for(int i = 0; i < runtimeIcons.Count; ++i)
            {
                string fileName = runtimeIcons[i];
                if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Web)
                {
                    fileName = fileName.Replace(
                       AlfaRunTimeEnv.GetRunTimeBasePath(), AlfaRunTimeEnv.WebRuntimePhysDir);
                }

                files.Add(fileName);
            }
                
        }

        public override void SaveRunTimeSettings()
        {
            // Only the first selected reference is kept; with no selection the empty reference is
            // stored.
            AlfaReference sRef = AlfaReference.Empty;
            AlfaRefArray refs = GetSelection();
            if (refs.Count > 0)
                sRef = refs[0];

            // The hash key ties the saved settings to this presentation; an existing settings
            // object is reused so its other values are kept.
            string key = POWebSettings.CreateHashKey(this);
            POWebSettings settings = (POWebSettings)ms.Solution.GetSettings(key);
            if (settings == null)
            {
                settings = new POWebSettings();
            }
            settings.SelectedItem = sRef.ToString();
            ms.Solution.SetSettings(key, settings);
        }

        public override void RestoreRunTimeSettings()
        {
            string key = POWebSettings.CreateHashKey(this);
            POWebSettings settings = (POWebSettings)ms.Solution.GetSettings(key);
            if (settings == null)
                return;

            // An empty or unparsable stored value leaves the selection unchanged; a valid one goes
            // through SetSelection and so fires the commit notification.
            if (!String.IsNullOrEmpty(settings.SelectedItem))
            {
                AlfaReference sRef = new AlfaReference(settings.SelectedItem);
                if (!sRef.IsEmpty)
                    SetSelection(new AlfaRefArray(sRef));
            }
        }
    }
}
