/*
 * Renders an HTML page of link groups configured for the base instance's class and stereotype.
 * OnGetData gets the matching view definitions and returns empty HTML when there are none.
 * Otherwise it writes the page frame into a memory stream and lets GenerateHtml emit one captioned
 * table per view. A link is written only when at least one of its sortable properties has a
 * non-empty value on the instance. Those values are URL-escaped into {Property} placeholders of
 * the link, and then server variables are applied.
 */
using System;
using System.Collections;
using System.IO;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
	{ 
	[AlfaClass("PresentationObjectHandler")]
	public class WebViewHandler : AlfaExecutable
		{ 
	    public WebViewHandler()
	        {
	        }
	    
	    [AlfaMethod("PresentationObjectHandler","OnGetData")]
        public void OnGetData(AlfaPresentationHtml anObject)
			{
            try
				{
                // The HTML is cleared first, so an empty view list or an early error leaves no
                // stale HTML.
                anObject.HtmlText = "";

                string className = Cntx.GetClassName(anObject.BaseReference);
                string csName = Cntx.GetClassAndStereotypeName(anObject.BaseReference);
                // Both the plain class name and the combined class-and-stereotype name are passed,
                // so views may match on either.
                ArrayList views = WebViewManager.GetViewsByClass(Cntx, className, csName);
                if (views.Count==0)
                   return;
                
                MemoryStream output = new MemoryStream();                
                TextWriter writer = AlfaHtmlUtility.CreateHtmlWriter(output);
                
				writer.WriteLine("<html>");
				AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(writer, false);
				
				string bodyHeader = "<body>";
				writer.WriteLine(bodyHeader);
				

			    GenerateHtml(anObject,writer,views);

				writer.WriteLine("<!-- export footer -->");
				writer.WriteLine("</body>");
				writer.WriteLine("</html>");

				// The writer is flushed before the stream is read, otherwise buffered text would
				// be missing from HtmlText.
				writer.Flush();
				
				anObject.HtmlText = AlfaHtmlUtility.GetStreamText(output);
				output.Close();
				}
            catch (Exception e)
				{
                anObject.ErrorState.Set(e, AppError.Error);
                }
			}
		/// <summary>
		/// Writes one captioned div and table per view, with one row per link that gets a value. A
		/// view whose links all stay hidden still shows its caption over an empty table.
		/// </summary>
		void GenerateHtml(AlfaPresentationHtml anObject, TextWriter wr, ArrayList views)
		    {
            for (int i = 0; i < views.Count; i++)
                {
                WebViewDef viewDef = (WebViewDef)views[i];
                wr.WriteLine("<div class=\"cell\">");
                wr.WriteLine("<div class=\"vc_cap\">" + AlfaHtmlUtility.EncodeStr(Tr.TranslateMM(viewDef.Caption)) + "</div>");
                wr.WriteLine("<div class=\"clear\"></div>");
                wr.WriteLine("<table class=\"contenttable\" style=\"width:90%;\">");
                for (int j = 0; j < viewDef.Links.Count; j++)
                    {
                    WebLinkDef linkDef = (WebLinkDef)viewDef.Links[j];
                    string linkCaption = AlfaHtmlUtility.EncodeStr(Tr.TranslateMM(linkDef.Caption));
                    string historyHref = linkDef.HRef;
                    bool show_link = false;
                    // A link without PropNames never sets show_link, so it is never written.
                    if (linkDef.PropNames != "")
                       {
                       AlfaClass curClass = Cntx.ModelSource.FindClassById(anObject.BaseReference.ClassId);
                       AlfaStrArray editPropNames = new AlfaStrArray(linkDef.PropNames, ',');
                       string sortablePropNames = "";
                       for (int ij = 0; ij < editPropNames.Count; ij++)
                           {
                           AlfaProperty prop = curClass.GetProperty(editPropNames[ij]);
                           // Only properties that the class has and that are sortable are queried;
                           // placeholders for any others stay in the href unchanged.
                           if (prop!=null && prop.IsSortable)
                              {
                              if (sortablePropNames!="") sortablePropNames += ",";
                              sortablePropNames += editPropNames[ij];
                              }
                           }
                       if (sortablePropNames!="")
                           {
                           AlfaDataSet ds = Cntx.GetDataSet(anObject.BaseReference,sortablePropNames,"");
                           if (!AlfaDataSet.IsNullOrEmpty(ds))
                               {
                               for (int ijk = 0; ijk < ds.Columns.Count; ijk++)
                                   {
                                   // For example, if the column Title holds "A B", every {Title}
                                   // in the href becomes A%20B.
                                   string colName = "{"+ds.Columns[ijk]+"}";
                                   string propStr = ds[0][ijk]?.ToString();
                                   if (!String.IsNullOrEmpty(propStr))
                                        {
                                        // One non-empty value is enough to show the link, even if
                                        // other placeholders remain unreplaced.
                                        show_link = true;
                                        propStr = System.Uri.EscapeDataString(propStr); 
                                        
                                        historyHref = historyHref.Replace(colName,propStr);
                                        }
                                   }
                               }
                           }  
                       } // if end   
                    if (show_link)
                       {
                        historyHref = Cntx.ModelSource.Alias.ServerOptions.ServerVars.ApplyTo(historyHref, false);
                        string target = "_blank";
		                // Links open in a new window (_blank) unless the definition names a
		                // target.
		                if (linkDef.Target != "") target = linkDef.Target;
                        wr.WriteLine("<tr>");
                        wr.WriteLine("<td>");
                        wr.WriteLine("<a class=\"vc_cap_nav\" href=\"" +
                                     AlfaHtmlUtility.EncodeStr(historyHref) + "\" target=\"" + target + "\">" + linkCaption + "</a>");
                        wr.WriteLine("</td>");
                        wr.WriteLine("</tr>");
                        }
                    }  
                wr.WriteLine("</table>"); 
                wr.WriteLine("</div>");             
                }
            }  
		
		
        
        }
	}
