/*
 * Lets the user edit a milestone change-date data set for the edited object. Entry resolves the
 * current person and builds the data set through a MilestoneManager. The presentation handler
 * shows that data set in a grid with preview and without a toolbar. The header handler renders an
 * HTML table with the object's class caption and image text, plus the current person's name. A
 * confirmed close hands the data set back to the same MilestoneManager through
 * UpdateChangeDateDataSet. If no current person is found, entry stops before the manager and data
 * set are created, so the grid gets nothing and close does nothing.
 */
using System;
using System.IO;
using System.Net;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class OBRATIX_ChangeDateGroupEditor : ArtifactEditorHandler
    {
        /// <summary>
        /// Built in OnEnterView and shown by the grid. It is null when entry stopped early.
        /// </summary>
        private AlfaDataSet dsStones;
        /// <summary>
        /// Null when no current person was found. The header then omits the person row.
        /// </summary>
        private PersonInfo personInfo;
        private MilestoneManager mm;

        public OBRATIX_ChangeDateGroupEditor()
            : base()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference personRef = PersonManager.GetCurrentPerson(Cntx);
                if (personRef.IsEmpty)
                {
                    return;
                }
                personInfo = PersonManager.GetPersonInfo(Cntx, personRef);

                AlfaReference viewRef = aView.BaseReference;

                // create dataset
                mm = new MilestoneManager(Cntx);
                dsStones = mm.CreateChangeDateDataSet(viewRef, false);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetHeader")]
        public string OnGetHeader(IAlfaView aView)
        {
            try
            {
                // On failure the error goes to the view, and the literal None is returned as
                // header text.
                return GetHeaderHtml(aView.BaseReference);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
                return "None";
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetItems(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The grid shows dsStones, and OnExitView later passes dsStones to
                // UpdateChangeDateDataSet.
                anObject.DataSet = dsStones;
                anObject.HasToolBar = false;
                anObject.HasPreview = true;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            try
            {
                if (dsStones == null)
                {
                    return;
                }

                mm.UpdateChangeDateDataSet(dsStones);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Builds the header page in a memory stream as an html/body wrapper with the preview style
        /// head and a two-column label/value table. Every value is HTML-encoded before it is
        /// written. The writer is flushed before the stream text is read so no buffered output is
        /// lost, and the stream is closed in finally whether or not writing succeeded.
        /// </summary>
        private string GetHeaderHtml(AlfaReference aBaseRef)
        {
            string html = "";
            MemoryStream memStr = new MemoryStream(1024);

            try
            {
                TextWriter tw = AlfaHtmlUtility.CreateHtmlWriter(memStr);
                tw.WriteLine("<html>");
                AlfaHtmlUtility.WriteHtmlStyleHeadForPreview(tw, false);
                string tag = "<body>";
                tw.WriteLine(tag);
                // write parent table
                tw.WriteLine("<table class=\"contenttable\" style=\"margin:0px;width:100%;\" " +
                        "cellspacing=\"0px\" cellpadding=\"0px\">");

                // draw the parent icon and caption
                string strVal = Cntx.ModelSource.GetRefImage(aBaseRef).Image;
                // The first row pairs the object's class caption with the image text returned by
                // GetRefImage.
                string caption = Cntx.GetClassCaption(aBaseRef);
                tw.WriteLine("   <tr>");
                tw.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">" +
                        WebUtility.HtmlEncode(caption) + "</td>");
                tw.WriteLine("      <td class=\"value\" style=\"padding-left:3px;\">" +
                        WebUtility.HtmlEncode(strVal) + "</td>");
                tw.WriteLine("   </tr>");
                if (personInfo != null)
                {
                    // draw the person icon and caption
                    AlfaReference personRef = personInfo.Reference;
                    caption = Cntx.GetClassCaption(personRef);
                    strVal = personInfo.FullName;
                    tw.WriteLine("   <tr>");
                    tw.WriteLine("      <td class=\"label\" style=\"padding-left:3px;\">" +
                            WebUtility.HtmlEncode(caption) + "</td>");
                    tw.WriteLine("      <td class=\"value\" style=\"padding-left:3px;\">" +
                            WebUtility.HtmlEncode(strVal) + "</td>");
                    tw.WriteLine("   </tr>");
                }

                // end table
                tw.WriteLine("</table>");

                // end body tag
                tw.WriteLine("</body>");
                tw.WriteLine("</html>");
                tw.Flush();
                html = AlfaHtmlUtility.GetStreamText(memStr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                memStr.Close();
            }

            return html;
        }
    }
}
