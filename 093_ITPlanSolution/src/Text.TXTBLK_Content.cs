/*
 * Renders a text block as an HTML page. The block's own caption and content come first, then every
 * text block associated with it in position order, numbered from 1. Both sets are read with raw
 * SQL, and the style references of all blocks are collected. Their CSS rows then supply the page's
 * style sheet and a map from style reference to class name. Each block is written by
 * CreateBlockHtml. The page goes to a temporary file whose relative path becomes HtmlText, and
 * whose physical path is added to TmpFiles.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClassAttribute("PresentationObjectHandler")]
	public class TXTBLK_Content : AlfaExecutable 
	{
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationHtml anObject)
        {
            try
            {
                //DataSet with Text blocks referenced by anObject
                string sql = @"SELECT TB.REFSTR aRef, ASSOC.POSITION aPos, TB.CAPTION aCap, TB.CONTENT aCont, TB.CAPTIONSTYLE aCapStyle, TB.CONTENTSTYLE aContStyle FROM TEXTBLOCK TB
INNER JOIN TEXTBLOCKASSOC ASSOC ON ASSOC.OWNER = '{0}' AND ASSOC.TEXTBLOCK = TB.REFSTR
ORDER BY ASSOC.POSITION";
                // The base reference fills the owner condition of the join, selecting the blocks
                // attached to this block.
                sql = string.Format(sql, anObject.BaseReference);
                var href = Cntx.ModelSource.GetDataSetSql(sql);

                //DataSet with current Text block
                sql = "SELECT TB.REFSTR aRef, aPos = NULL, TB.CAPTION aCap, TB.CONTENT aCont, TB.CAPTIONSTYLE aCapStyle, TB.CONTENTSTYLE aContStyle FROM TEXTBLOCK TB WHERE TB.REFSTR = '{0}'";
                sql = string.Format(sql, anObject.BaseReference);
                var hcnt = Cntx.ModelSource.GetDataSetSql(sql);
                // The row reference is taken from aRef, and the column is then dropped from the
                // data.
                hcnt.SetRowReferenceFromColumn("aRef");
                hcnt.RemoveColumn("aRef");

                //Text styles
                AlfaRefArray cssArr = hcnt.GetColumnRefArray("aCapStyle");
                // Style references from both the caption and content columns of both sets are
                // gathered, so one query loads every style the page needs.
                cssArr.Adjoin(hcnt.GetColumnRefArray("aContStyle"));
                cssArr.Adjoin(href.GetColumnRefArray("aCapStyle"));
                cssArr.Adjoin(href.GetColumnRefArray("aContStyle"));
                AlfaDataSet cssds = null;
                var cssHash = new Hashtable();
                // With no style references the query is skipped, and cssds stays null, which the
                // style sheet loop checks for.
                if (cssArr.Count > 0)
                {
                    sql = string.Format("SELECT REFSTR, NAME, CONTENT FROM TEXTBLOCKCSS WHERE REFSTR IN {0}", cssArr.ToString_NativeSql());
                    cssds = Cntx.ModelSource.GetDataSetSql(sql);
                    for (int i = 0; i < cssds.Count; i++)
                    {
                        string cssref = cssds.GetString(i, "REFSTR");
                        string cssname = cssds.GetString(i, "NAME").Trim();
                        // Blank names are not mapped. A block whose style has a blank name then
                        // looks up null in cssHash and gets a plain div with no class.
                        if (!string.IsNullOrEmpty(cssname))
                        {
                            cssHash[cssref] = cssname;
                        }
                    }
                }

                var htm = new StringBuilder();
                htm.AppendLine("<!DOCTYPE HTML>");
                htm.AppendLine("<html style=\"height:100%;margin:0px\">");
                htm.AppendLine("<head>");
                htm.AppendLine("<title></title>");
                htm.AppendLine("<style>");
                if (!AlfaDataSet.IsNullOrEmpty(cssds))
                {
                    for (int i = 0; i < cssds.Count; i++)
                    {
                        string cssName = cssds.GetString(i, "NAME").Trim();
                        string cssCont = cssds.GetString(i, "CONTENT").Trim();
                        // Each rule is the name with a dot prefix followed by the stored content.
                        // For example, name "title" with content "{font-weight:bold}" gives
                        // ".title{font-weight:bold}", so the content must bring its own braces.
                        htm.AppendLine("." + cssName + cssCont);
                    }
                }
                htm.AppendLine("</style>");
                htm.AppendLine("</head>");
                // On load, the hosting frame, if any, is resized to the body's scroll height plus
                // 40 pixels.
                htm.AppendLine("<body onload=\"if ( window.frameElement) window.frameElement.style.height=document.body.scrollHeight + 40 + 'px';\" >");

                //Current Text block to PageObject htm
                var acap = hcnt.GetString(0, "aCap").Trim();
                var acapstyle = hcnt.GetString(0, "aCapStyle");
                var acont = hcnt.GetString(0, "aCont").Trim();
                var acontstyle = hcnt.GetString(0, "aContStyle");
                // The current block is written with position -1, so its caption gets no number. A
                // Hashtable returns null for a missing key, which makes CreateBlockHtml omit the
                // class.
                CreateBlockHtml(htm, acap, (string)cssHash[acapstyle], acont, (string)cssHash[acontstyle], -1);
                //All Text blocks

                for (int i = 0; i < href.Count; i++)
                {
                    acap = href.GetString(i, "aCap").Trim();
                    acapstyle = href.GetString(i, "aCapStyle");
                    acont = href.GetString(i, "aCont").Trim();
                    acontstyle = href.GetString(i, "aContStyle");

                    // The index is shifted by one, so the first associated block's caption reads
                    // "1. Caption".
                    CreateBlockHtml(htm, acap, (string)cssHash[acapstyle], acont, (string)cssHash[acontstyle], i + 1);
                }

                htm.AppendLine("</body>");
                htm.AppendLine("</html>");

                // A new GUID names the file, so each request writes its own temporary file.
                string guid = AlfaGuid.New() + ".html";
                string tmpfilename = AlfaRunTimeEnv.GetTmpPhysFileName(guid);
                FileInfo fi = new FileInfo(tmpfilename);
                StreamWriter sw = fi.CreateText();
                sw.Write(htm.ToString());
                sw.Flush();
                sw.Close();

                // The page itself goes to disk; HtmlText receives only the relative path to it.
                anObject.HtmlText = AlfaRunTimeEnv.GetTmpRelFilePath(guid);
                anObject.TmpFiles.Add(tmpfilename);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Appends a caption div and a content div, each only when its text is non-empty. The class
        /// attribute is added only when a style name was resolved. aPos -1 means the caption is
        /// written without a number.
        /// </summary>
        private void CreateBlockHtml(StringBuilder sb, string aCap, string aCapStyle, string aContent, string aContStyle, int aPos)
        {
            if (!string.IsNullOrEmpty(aCap))
            {
                if (!string.IsNullOrEmpty(aCapStyle))
                {
                    sb.AppendFormat("<div class=\"{0}\" style=\"width:100%;overflow-y:auto;\">", aCapStyle);
                }
                else
                {
                    sb.Append("<div style=\"width:100%;overflow-y:auto;\">");
                }
                sb.AppendLine();

                // Encoding makes characters such as < in the caption show as text instead of
                // markup.
                var s = WebUtility.HtmlEncode(aCap);
                if (aPos != -1)
                {
                    // The number is added after encoding and sits outside the encoded caption
                    // text.
                    s = aPos + ". " + s;
                }

                sb.AppendFormat("<span style=\"display:inline-block;\">{0}</span>", s);
                sb.AppendLine();
                sb.AppendLine("</div>");
            }
            if (!string.IsNullOrEmpty(aContent))
            {
                if (!string.IsNullOrEmpty(aContStyle))
                {
                    sb.AppendFormat("<div class=\"{0}\" style=\"width:100%;overflow-y:auto;\">", aContStyle);
                }
                else
                {
                    sb.Append("<div style=\"width:100%;overflow-y:auto;\">");
                }
                sb.AppendLine();

                var s = WebUtility.HtmlEncode(aContent);
                // Line breaks become HTML breaks after encoding, so the inserted break tags are
                // not themselves escaped.
                s = QuanoLix.Utils.ReplaceNewLinesWithHtmlBreaks(s);

                sb.AppendFormat("<span style=\"display:inline-block;\">{0}</span>", s);
                sb.AppendLine();
                sb.AppendLine("</div>");
                sb.AppendLine();
            }
        }
    }
}
