/*
 * Modal dialog that shows an optional comment and a single link to download a file, with only a
 * Cancel button in the footer. A script creates the matching client-side dialog object.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System;
using System.Drawing;

namespace TelbeVo
{
    public class FileDownloadForm : ModalDialogForm
    {
        private string sourceFile = "";
        private string targetFile = "";
        private string comments = "";

        public FileDownloadForm(IContentProvider anOwner, string aSource, string aTarget, string aComments)
            : base(anOwner)
        {
            ID = "_downloadForm";
            varName = ID;
            // Backslashes become forward slashes because the path is used directly as the link's
            // href.
            sourceFile = aSource.Replace("\\", "/");
            targetFile = aTarget;
            comments = aComments;
        }

        protected override System.Drawing.Size GetFrameSize()
        {
            return new Size(600, 200);
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            // Invalid XML characters are removed from the target name before it goes into the
            // caption; the comment text is cleaned the same way.
            SetDlgCaption(Tr.Translate("Download File:") + " " + targetFile.CleanInvalidXmlChars());

            GenericControl spn = null;

            if (!String.IsNullOrEmpty(comments))
            {
                GenericControl commentDiv = aViewDiv.CreateControl("div");
                commentDiv.ClassName = "download_comment";
                spn = commentDiv.CreateControl("span");
                spn.InnerText = comments.CleanInvalidXmlChars();
            }

            GenericControl btn = aViewDiv.CreateControl("a");
            // Post-increment gives the link the current tab stop and leaves the next one for any
            // control added later.
            btn.SetTabIndexAttribute(tabIndex++);
            btn.AddClass(FocusMarkerClass);
            btn.AddClass("download_btn");

            btn.Attributes["href"] = sourceFile;

            spn = btn.CreateControl("span");
            spn.AddClass("pic");

            spn = btn.CreateControl("span");
            spn.AddClass("txt");
            spn.InnerText = Tr.Translate("Download");
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
        }

        protected override void AddEmbededScripts()
        {
            // The dialog's ID serves as both the variable name and the element ID passed to the
            // client object.
            string sScript = varName + " = new FileDownloadForm(\"" + varName + "\", \"" + ID + "\");" + Environment.NewLine;
            owner.AddContentObject("", null, sScript);
        }
    }
}
