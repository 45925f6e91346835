/*
 * Renders an HTML presentation object as server-side controls and client scripts. The constructor
 * tags the control; when the object has a value, it also gives the control the object's control id
 * and a var_name attribute. CreateContent handles two cases. For external HTML it emits an iframe.
 * Otherwise it parses the stored HTML, taken from a runtime temp file or a string, into XML,
 * rewrites image and DevExp iframe sources, and copies the body into a scrolling div. It also
 * lifts styles, stylesheets, scripts and the body onload handler into the page. Only after that,
 * when asked, AddEmbededScripts emits the client object constructor using the padding chosen
 * during parsing, while the static CommitSelection stores a selection sent by the client and
 * refreshes the toolbar.
 */
using System;
using System.Xml;
using System.IO;
using System.Linq;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaDesign;
using ZendeLin;
using PrideRen;

namespace  TelbeVo
{

    /// <summary>
    /// Control that renders an HTML widget in the presentation area.
    /// </summary>
    public class PresentationHtml : POControl
    {
        /// <summary>
        /// Padding in pixels around parsed content; CreateContent lowers it to 0 when the body
        /// contains iframes.
        /// </summary>
        private const int DefaultContainerPaddingPixels = 4;

        /// <summary>
        /// Set once in the constructor and read by every instance method.
        /// </summary>
        private AlfaPresentationHtml poHtml = null;
        /// <summary>
        /// Overwritten during parsing in CreateContent before AddEmbededScripts reads it, so the
        /// client object gets the same padding as the inner div.
        /// </summary>
        private int _containerPadding = DefaultContainerPaddingPixels;

        public PresentationHtml( IContentProvider anOwner, AlfaPresentationObject anObject ) : base( anOwner, anObject )
        {
            // The cast throws if the object is not an AlfaPresentationHtml.
            poHtml = (AlfaPresentationHtml)anObject;
            ClassName = "jsobj po";
            // Scrolling is left to the inner div built in CreateContent, which uses overflow auto.
            Style["overflow"] = "hidden";
            // Only objects with a value get the control id, the viewctrl class and the var_name
            // attribute.
            if( poHtml.HasValue )
            {
                ID=anObject.Control.Id;
                AddClass("viewctrl");
                Attributes["var_name"]=varName;
            }
        }
    
        /// <summary>
        /// Nothing is emitted when the object has no value or OnGetValue is empty or null. Example:
        /// varName v1, ID c7, padding 4 and OnGetValue f give v1 = new PresentationHtml("v1", "c7",
        /// 4, "f"); plus a newline.
        /// </summary>
        protected void AddEmbededScripts()
        {
            if( !poHtml.HasValue || QuanoLix.Utilities.StringExtensions.IsEmptyOrNull( poHtml.OnGetValue )) return;
            using (new TemporaryCultureSwitcher())
            {
                // Keep the layot made on the containter, since html pane is not scrolleable
                string script = string.Format("{0} = new PresentationHtml(\"{1}\", \"{2}\", {3}, \"{4}\");",
                                    varName, varName, ID, _containerPadding, poHtml.OnGetValue) + Environment.NewLine;
                // Formatting and adding the script both happen inside the TemporaryCultureSwitcher
                // scope, which ends with the using block.
                owner.AddContentObject(string.Empty, null, script);
            }
        }

        /// <summary>
        /// Function that's called to build the underlying content of the presentation html box..
        /// </summary>
        public override void CreateContent(bool bInsertScript)
        {
            if( poHtml == null ) return;
            // Here HtmlText is the iframe address, not markup; the branch returns without parsing
            // and without adding embedded or load scripts.
            if (poHtml.Control.SubType == "ExternalHtml")
            {
                // Section for external HTML file, the order of generation must be (toolbars, iframe)
                GenericControl containerDiv = this.CreateToolBars();
                // Key navigation is enabled on the toolbar container only outside edit mode.
                if (viewMode != ObjectViewMode.Edit)
                    ClientKeyNavHelper.EnableKeyNavigation(containerDiv, "", AlfaCore.Tr.Translate("External View"));

                // With an empty HtmlText only the toolbars are produced.
                if (!string.IsNullOrEmpty(poHtml.HtmlText))
                {
                    GenericControl externaHtmlFrame = CreateControl("iframe");
                    externaHtmlFrame.Style["width"] = "100%";
                    externaHtmlFrame.Style["height"] = "100%";
                    externaHtmlFrame.Attributes["src"] = poHtml.HtmlText;
                }
                return;
            }
            if (String.IsNullOrEmpty(poHtml.HtmlText))
            {
                // If there are imcompatibilities the caption widwget must be shown so that it could
                // be deleted in the client
                if (poHtml.CaptionBarException != null) 
                    CreateToolBars();
                // Returning here also skips AddEmbededScripts and OnLoadScript.
                return;
            }
            // Any exception while building content is written to the debug log, and execution
            // continues with the script step at the end.
            try
            {
                // condition for super widget creation.
                XmlDocument doc;
                // A value starting with Runtime/ names a file: only its file-name part is kept and
                // mapped to a physical path through GetTmpPhysFileName.
                if (poHtml.HtmlText.StartsWith("Runtime/"))
                {
                    string sFile= Path.GetFileName(poHtml.HtmlText);
                    sFile= AlfaCore.AlfaRunTimeEnv.GetTmpPhysFileName( sFile );

                    bool  create=true;
                    // The file is read up front so that a widget containing both markers can be
                    // replaced before parsing; read errors are swallowed and leave create true.
                    if( owner.MobileApp )
                    {
                        // At this point silverlight widgets are not supported in mobile devices
                        try
                        {
                            String sText= File.ReadAllText( sFile );
                            if( sText.IndexOf( "silverlightControlHost" ) > 0 &&
                                sText.IndexOf( "AlfaPivotViewer.xap" ) > 0 )
                            {
                                create= false;
                                // Existing children are removed so the message table is the only
                                // content.
                                Controls.Clear();
                                GenericControl table = CreateControl("table");
                                table.AddClass("no_silverlite");
                                GenericControl trow = table.CreateControl("tr");
                                GenericControl tdata = trow.CreateControl("td");
                                // Check for pivot viewers
                                tdata.InnerText = AlfaCore.Tr.Translate("This type of diagram is not supported in mobile apps.");
                            }
                        }
                        catch{}
                    }
                    // The empty XmlDocument used when the widget was replaced has no
                    // DocumentElement, so the check below returns at once.
                    if( create ) doc= WebUtils.CreateXmlFromHtmlFile( sFile );
                    else doc= new XmlDocument();
                }
                else
                    doc= WebUtils.CreateXmlFromHtmlString( poHtml.HtmlText );

                // Returning inside the try leaves the method entirely, skipping toolbars and the
                // script step.
                if( doc.DocumentElement == null )
                    return;

                // Create the receptor for the widget hrml content
                GenericControl containerDiv = this.CreateToolBars(); 
                if( viewMode != ObjectViewMode.Edit )
                    ClientKeyNavHelper.EnableKeyNavigation(containerDiv, "", AlfaCore.Tr.Translate("Presentation Panel"));

                // Substitute images by widgets files...
                XmlNodeList imgsNodelist= doc.DocumentElement.GetElementsByTagName( "img" );
                // Both slash styles of relative image paths are rewritten; for example
                // ../images/a.png becomes runtime/images/a.png. Replace changes every occurrence
                // in the value, not only the prefix.
                for( int i= 0; i != imgsNodelist.Count; ++i )
                {
                    XmlElement imgElem= (XmlElement)imgsNodelist[i];
                    XmlAttribute src= imgElem.Attributes["src"];
                    if( src != null )
                    {
                        // patch to solve problem of vie
                        if( src.Value.StartsWith( "../images/" ))
                            imgElem.SetAttribute( "src", src.Value.Replace( "../images/", "runtime/images/" ));
                        else if( src.Value.StartsWith( "..\\images\\" ))
                            imgElem.SetAttribute( "src", src.Value.Replace( "..\\images\\", "runtime/images/" ));
                    }
                }

                // Get the html element
				XmlNodeList htmlNodeList= doc.DocumentElement.GetElementsByTagName( "body" );
				// Without a body element only the toolbars remain and the script step is skipped.
				if( htmlNodeList.Count == 0)
                    return;

                XmlElement htmlElem= (XmlElement)htmlNodeList[0];
                // Check if there are IFrame on the HTML (there a bug in FF when a iframe is incomplete)
                bool hasIframes = false;
                // Iframes are completed before the body markup is copied, so their rewritten src
                // values end up in that copy.
                foreach (XmlElement iFrame in htmlElem.GetElementsByTagName("iframe").Cast<XmlElement>())
                {
                    CompleteDevExpressHtmlIfNeeded(iFrame);
                    hasIframes = true;
                }

                var newHtmlContainer = containerDiv.CreateControl("div");
                newHtmlContainer.Style["width"] = "100%";
                newHtmlContainer.Style["height"] = "100%";
                newHtmlContainer.Style["overflow"] = "auto";
                // Only the body's inner markup is copied; the body's own attributes are not, which
                // is why its style and onload are handled separately below.
                newHtmlContainer.InnerHtml = htmlElem.InnerXml;
                // Any iframe sets the padding to 0; otherwise it is 4 pixels.
                _containerPadding = hasIframes ? 0 : DefaultContainerPaddingPixels;
                newHtmlContainer.Style["padding"] = _containerPadding.ToString() + "px";

                // Only a background declaration from the body style is kept, applied as
                // background-color on the outer control; entries whose split on a colon does not
                // give exactly two parts are skipped.
                String s= htmlElem.GetAttribute( "style" );
                if( !string.IsNullOrEmpty( s ))
                {
                    AlfaStrArray elements= new AlfaStrArray( s, ';' );
                    for( int i= 0; i != elements.Count; ++i )
                    {
                        AlfaStrArray pair= new AlfaStrArray( elements[i], ':' );
                        if( pair.Count != 2 )
                            continue;
                        if( pair[0].Equals( "background", StringComparison.InvariantCultureIgnoreCase ))
                            Style["background-color"]= pair[1];
                    }
                }

                // Every style element in the document, head included, becomes a style control with
                // the same content.
                XmlNodeList stylesNodeList= doc.DocumentElement.GetElementsByTagName( "style" );
                for( int i= 0; i != stylesNodeList.Count; ++i )
                {
                    XmlElement styleElem= (XmlElement)stylesNodeList[i];
                    GenericControl style= CreateControl( "style" );
                    style.InnerHtml= styleElem.InnerXml;
                }

                // A link counts only when type is exactly text/css, rel is exactly stylesheet and
                // href is present; the file at the temp path for href is inlined as a style
                // control.
                XmlNodeList linksNodeList= doc.DocumentElement.GetElementsByTagName( "link" );
                for( int i= 0; i != linksNodeList.Count; ++i )
                {
                    XmlElement linkElem= (XmlElement)linksNodeList[i];
                    XmlAttribute typ = linkElem.Attributes["type"];
                    XmlAttribute rel = linkElem.Attributes["rel"];
                    XmlAttribute hrf = linkElem.Attributes["href"];
                    if (typ != null && typ.Value.Equals("text/css") && rel != null 
                            && rel.Value.Equals("stylesheet") && hrf != null)
                    {
                        String sfile = AlfaCore.AlfaRunTimeEnv.GetTmpPhysFileName(hrf.Value);
                        FileInfo file = new FileInfo(sfile);
                        StreamReader sr = null;
                        // A missing or unreadable file is skipped silently, and the reader is
                        // closed in finally whenever it was opened.
                        try
                        {
                            sr = file.OpenText();
                            GenericControl style = CreateControl("style");
                            style.InnerHtml = sr.ReadToEnd();
                        }
                        catch
                        {
                        }
                        finally
                        {
                            if (sr != null)
                                sr.Close();
                        }
                    }
                }
                // Only scripts whose type is exactly text/javascript are forwarded; scripts
                // without a type are ignored.
                XmlNodeList scriptsNodeList= doc.DocumentElement.GetElementsByTagName( "script" );
                for( int i= 0; i != scriptsNodeList.Count; ++i )
                {
                    XmlElement scriptElem= (XmlElement)scriptsNodeList[i];
                    XmlAttribute typ = scriptElem.Attributes["type"];
                    if (typ != null && typ.Value.Equals("text/javascript"))
                    {
                        XmlAttribute src = scriptElem.Attributes["src"];
                        if (src != null)
                        {
                            // External script files are resolved through the same temp path
                            // mapping as stylesheets, and their text is added as a content object.
                            String sfile = AlfaCore.AlfaRunTimeEnv.GetTmpPhysFileName(src.Value);
                            FileInfo file = new FileInfo(sfile);
                            StreamReader sr = null;
                            try
                            {
                                sr = file.OpenText();
                                owner.AddContentObject("", null, sr.ReadToEnd());
                            }
                            catch
                            {
                            }
                            finally
                            {
                                if (sr != null)
                                    sr.Close();
                            }
                        }
                        else if (scriptElem.HasChildNodes)
                        {
                            // Inline script code is taken only from CDATA child nodes; plain text
                            // children are not forwarded.
                            for (int j = 0; j < scriptElem.ChildNodes.Count; j++)
                            {
                                XmlNode xn = scriptElem.ChildNodes[j];
                                if (xn.NodeType == XmlNodeType.CDATA)
                                    owner.AddContentObject("", null, xn.Value);
                            }
                        }
                    }
                }

                // The body onload text is added after all document scripts.
                XmlAttribute scriptOnLoad = htmlElem.Attributes["onload"];
                if (scriptOnLoad != null)
                {
                    owner.AddContentObject("", null, scriptOnLoad.Value);
                }
            }
            catch( Exception ex)
            {
                // Load error, write it to the debug log
               LogHelper.WriteDebug( LogSubjects.WebApplication, ex.Message, ex );
            }
            // Reached after normal completion or a logged exception; the constructor script goes
            // before OnLoadScript.
            if (bInsertScript)
            {
                AddEmbededScripts();
                if (!string.IsNullOrEmpty(poHtml.OnLoadScript))
                    owner.AddContentObject("", null, poHtml.OnLoadScript);
            }

        }

        private void CompleteDevExpressHtmlIfNeeded( XmlElement anIframe )
        {
            // Only iframes whose src starts with DevExp.aspx, ignoring case, are changed.
            string source = anIframe.GetAttribute("src");
            if (string.IsNullOrEmpty(source))
                return;
            if (!source.StartsWith("DevExp.aspx", StringComparison.CurrentCultureIgnoreCase))
                return;
            // The whole src, including any existing query, is replaced by DevExp.aspx followed by
            // the encrypted string of this control's id and the owner's sub-session id.
            string parameters = "PresentationObjectId=" + this.ID + "&subsessionId=" + Owner.SubSessionUid;
            // GetRequiredService throws when no AlfaUrlManager is registered in the host service
            // provider.
            parameters = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<AlfaUrlManager>(AlfaRunTimeEnv.HostServiceProvider).EncryptUrlDataString(parameters);
            anIframe.SetAttribute("src", "DevExp.aspx" + parameters);
            string script = "(function(){}());";
            // The added content object has HideShield set to false.
            owner.AddContentObject("", null, script).HideShield = false;
        }

        /// <summary>
        /// Stores the selection sent by the client on the widget and refreshes its toolbar
        /// </summary>
        /// <param name="cp">The content provider</param>
        /// <param name="ev">The event information</param>
        public static void CommitSelection( IContentProvider cp, PresentationEvent ev )
        {
            // Events from any other sender type are ignored.
            var html = ev.Sender as AlfaPresentationHtml;
            if (html == null)
                return;
            // Check if something is identified here
            if (!string.IsNullOrEmpty(ev.Result))
            {
                var presSel = new AlfaReference(ev.Result);
                html.SetSelection(new AlfaRefArray(presSel));
            }
            else
            {
                html.SetSelection(new AlfaRefArray());
            }

            // Settings are saved after either branch, so a cleared selection is persisted too.
            html.SaveRunTimeSettings();

            // The toolbar enabler script is added only when the object has a toolbar.
            if (html.HasToolBar)
            {
                string script = POToolBar.GetEnablerScript(cp, html);
                cp.AddContentObject("", null, script);
            }

            return;
        }
    }
}
