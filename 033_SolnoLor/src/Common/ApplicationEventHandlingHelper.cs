/*
 * Answers a help-search event from the client. It reads the search text from the event's XML and
 * runs a help search in the current thread culture's language. For each hit it builds two table
 * rows: a link row showing the help file name and description, and a row of text snippets around
 * the found words with those words highlighted. The table replaces the result container on the
 * page along with an init script; when nothing is found, only a translated message script is sent.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using QuanoLix;
using AlfaCore;
using TelbeVo;
using PrideRen;
using System.IO;

namespace SolnoLor.Common
{
    internal static class ApplicationEventHandlingHelper
    {
        #region HandleSearchHelpEvent
        public static void HandleSearchHelpEvent(TelbeVo.IContentProvider owner, PresentationEvent ev)
        {
            // An event without an XML document or root element produces no response content at
            // all.
            if (ev.XmlDocument != null && ev.XmlDocument.DocumentElement != null)
            {
                // Only the text of the first "pat" element is used as the search pattern.
                XmlElement xmlpat = (XmlElement)ev.XmlDocument.GetElementsByTagName("pat")[0];
                string searchText = xmlpat.InnerText;
                AlfaHelpManager srm = new AlfaHelpManager(owner.PresentationManager.ModelSource);
                // The culture's LCID selects which language's help content is searched.
                srm.Language = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
                AlfaSearchResult result = srm.Search(searchText);
                GenericControl table = null;
                // A null result and a result with zero rows both leave table null, which leads to
                // the "nothing found" branch below.
                if (result != null)
                {
                    if (result.DataSet.Count > 0)
                    {
                        // Create table
                        table = new GenericControl(owner, "table");
                        table.ID = "hlpsrch_restable";
                        for (int i = 0; i < result.DataSet.Count; i++)
                        {
                            GenericControl tr = table.CreateControl("tr");
                            GenericControl td = tr.CreateControl("td");
                            td.Attributes["link"] = "true";
                            string file = result.DataSet.GetString(i, "FILENAME");
                            // FileInfo is used only to strip the directory from the stored path,
                            // so GetHelpFile receives a bare file name.
                            FileInfo sfi = new FileInfo(file);
                            file = sfi.Name;
                            file = AlfaHelpManager.GetHelpFile(owner.PresentationManager.ModelSource, "", file);
                            // The IMAGE column supplies the description text, which is shown in
                            // the second span and is also the source for the snippets.
                            string descr = result.DataSet.GetString(i, "IMAGE");
                            GenericControl span = td.CreateControl("span");
                            span.InnerText = file;
                            span = td.CreateControl("span");
                            span.InnerText = descr;
                            tr = table.CreateControl("tr");
                            td = tr.CreateControl("td");
                            td.Attributes["descr"] = "true";
                            // Content
                            string ft = "";
                            int cind = 0;
                            // Each found word is searched for from cind onward, and up to 50
                            // characters on either side are cut out. For example, with a
                            // 300-character description and a word at 120, the snippet is 70..170
                            // and the next word is searched from 170. A word found only before
                            // cind is skipped, and the loop stops once cind reaches the last
                            // character.
                            for (int s = 0; s < result.FoundWords.Count; s++)
                            {
                                string word = result.FoundWords[s];
                                int ind = descr.IndexOf(word, cind, StringComparison.CurrentCultureIgnoreCase);
                                if (ind == -1)
                                    continue;
                                int start = Math.Max(0, ind - 50);
                                int finish = Math.Min(ind + 50, descr.Length);
                                if (ft != "")
                                    ft += "\r\n";
                                ft += "..." + descr.Substring(start, finish - start) + "...";
                                cind = finish;
                                if (cind >= descr.Length - 1)
                                    break;
                            }
							var isNeedsLinkRemoving = false;

							// The snippet text is HTML-encoded before highlighting, so the
							// highlight markup that is added afterwards is not escaped; line
							// breaks are turned into HTML breaks last.
							ft = System.Net.WebUtility.HtmlEncode(ft);
                            // End of content
                            isNeedsLinkRemoving = false;
                            ft = AlfaCore.AlfaSearchManager.HighlightText(result, ft, ref isNeedsLinkRemoving);

                            ft = QuanoLix.Utils.ReplaceNewLinesWithHtmlBreaks(ft);
							td.InnerHtml = ft;
							// end of content
						}
                    }
                }
                if (table != null)
                {
                    // The table's outer HTML replaces the "hlpsrch__resdiv" element, and the
                    // script initializes the client form with the table id.
                    ContentObject cob = owner.AddContentObject("hlpsrch__resdiv", table,
                        "js_helpsearchwordform.InitResult('" + table.ID + "')");
                    cob.HtmlInsertType = HtmlInsertType.OuterHtml;
                    cob.HtmlSourceType = HtmlSourceType.OuterHtml;
                }
                else
                {
                    // The translated message is placed inside a double-quoted script string.
                    string text = "js_helpsearchwordform.SetMessage(\"" + Tr.Translate("Nothing has been found.") + "\")";
                    owner.AddContentObject("", null, text);
                }
            }
        }
        #endregion // HandleSearchHelpEvent
    }
}
