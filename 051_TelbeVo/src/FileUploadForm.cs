/*
 * Modal dialog for uploading files: a file input, a div for the file list, a warning span and
 * Cancel/Upload footer buttons, with Upload disabled at first. CheckUploadFiles is a static event
 * handler. It reads the selected file entries from the event XML, has the document manager check
 * them against the current folder, and sends back a status table and a warning span. Both sides
 * depend on the shared ids FilesDivId and "upload_warning".
 */
using QuanoLix;
using AlfaCore;
using TelbeVo.AjaxReflection;
using PrideRen;
using PrideRen.Html;
using System;
using System.Drawing;
using System.Xml;

namespace TelbeVo
{
    public class FileUploadForm : ModalDialogForm
    {
        /// <summary>
        /// The dialog renders this id, and CheckUploadFiles replaces the inner HTML of the element
        /// with this id.
        /// </summary>
        public const string FilesDivId = "upload_files_div";

        private string targetFile = "";
        private string comments = "";
        private bool bMultiSelect = false;
        private string fileExt = "";
        private string poId = "";

        public FileUploadForm(IContentProvider anOwner, string aTarget, string aComments, string aPoId)
            : base(anOwner)
        {
            ID = "_uploadForm";
            varName = ID;
            targetFile = aTarget;
            comments = aComments;
            poId = aPoId;
        }

        public bool MultiSelect
        {
            get { return bMultiSelect; }
            set { bMultiSelect = value; }
        }

        public string FileExtension
        {
            get { return fileExt; }
            set { fileExt = value; }
        }

        public static void CheckUploadFiles(IContentProvider cp, PresentationEvent ev)
        {
            AlfaDocumentDesktop dd = ev.Sender as AlfaDocumentDesktop;

            // Without a document desktop sender or a current folder, nothing is sent back.
            if (dd == null)
                return;

            DocNodeInfo di = dd.GetCurrentDocFolder();

            if (di == null)
                return;

            DocNodeInfoArray dniArray = new DocNodeInfoArray();

            XmlNodeList childs = ev.XmlDocument.DocumentElement.GetElementsByTagName("FileEntry");

            for (int i = 0; i < childs.Count; i++)
            {
                XmlElement el = childs[i] as XmlElement;
                DocNodeInfo origNode = new DocNodeInfo(DocNodeType.Document);

                string sName = el.GetAttribute("name");

                // Entries with no name attribute are skipped.
                if (String.IsNullOrEmpty(sName)) continue;

                origNode.Name = sName;
                // For example, folder path "Docs" and name "a.txt" give "Docs\a.txt", since
                // forward slashes become backslashes.
                origNode.Path = System.IO.Path.Combine(di.Path, sName).Replace("/", "\\");

                sName = el.GetAttribute("size");

                if (!String.IsNullOrEmpty(sName))
                {
                    try
                    {
                        // A size that fails to parse, or overflows Int32, is ignored and Size
                        // keeps its default.
                        origNode.Size = Int32.Parse(sName);
                    }
                    catch
                    {
                    }
                }

                dniArray.Add(origNode);
            }

            // If no entry has a name, the list and warning are left untouched.
            if (dniArray.Count == 0)
                return;

            // The loop below reads ErrorType and Message from each node after this call.
            cp.App.ModelSource.DocManager.CheckUploadFiles(dniArray);

            bool bWarningPresent = false;
            bool bErrorPresent = false;
            GenericControl table = new GenericControl(cp, "table");

            for (int i = 0; i < dniArray.Count; i++)
            {
                DocNodeInfo di1 = dniArray[i];

                GenericControl tr = table.CreateControl("tr");
                GenericControl td = tr.CreateControl("td");
                td.Style["padding"] = "0px 10px 0px 0px";
                GenericControl img = td.CreateControl("img");

                // Only three error types set an icon and a flag; any other value leaves the img
                // without a src.
                switch (di1.ErrorType)
                {
                    case DocErrorType.None: img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("ok_16.png"); break;
                    case DocErrorType.Exist: img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("warning_16.png"); bWarningPresent = true; break;
                    case DocErrorType.NotAllowed: img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("error_16.png"); bErrorPresent = true;  break;
                }

                td = tr.CreateControl("td");
                td.Style["padding"] = "0px 10px 0px 0px";
                GenericControl spn = td.CreateControl("span");
                spn.InnerText = di1.Name;

                td = tr.CreateControl("td");
                td.Style["padding"] = "0px 10px 0px 0px";
                spn = td.CreateControl("span");
                // For example, 2560 bytes gives "2.50KB". The decimal separator follows the
                // current culture.
                spn.InnerText = ((float)di1.Size / (float)1024).ToString("F2") + "KB";

                td = tr.CreateControl("td");
                spn = td.CreateControl("span");
                if (di1.ErrorType == DocErrorType.None)
                    spn.InnerText = Tr.Translate("New");
                else
                {

                    spn.InnerText = di1.Message;
                    spn.ClassName = "upload_warning_line";

                }
            }

            // The table replaces the content of the files div, not the div itself.
            ContentObject co = cp.AddContentObject(FilesDivId, table, "");
            co.HtmlInsertType = HtmlInsertType.InnerHtml;
            co.HtmlSourceType = HtmlSourceType.OuterHtml;

            // This span has the same id as the one in the footer and replaces it whole. When there
            // are no problems it is empty, which clears any earlier warning.
            GenericControl warning = CreateWarningSpan(cp);
            string sWarning = "";

            if (bWarningPresent)
                sWarning = Tr.Translate("Some files you have selected already exist in the folder. If you decide to upload files, existing files will be replaced.");
            // With both warnings and errors, the text is the warning line, a newline, the error
            // line, then a final "See details above." line.
            if (bErrorPresent)
            {
                if (sWarning != "")
                    sWarning += Environment.NewLine;
                sWarning += Tr.Translate("Some files you have selected are not allowed for upload, they will not be uploaded.");
            }

            if (sWarning != "")
            {
                sWarning += Environment.NewLine + Tr.Translate("See details above.");
                warning.Attributes["title"] = sWarning;
                warning.InnerText = sWarning;
            }

            // The warning span is sent even when it is empty, so an earlier message never stays on
            // screen.
            co = cp.AddContentObject(warning.ID, warning, "");
            co.HtmlInsertType = HtmlInsertType.OuterHtml;
            co.HtmlSourceType = HtmlSourceType.OuterHtml;
        }

        private static GenericControl CreateWarningSpan(IContentProvider cp)
        {
            GenericControl res = new GenericControl(cp, "span");
            res.ID = "upload_warning";
            res.ClassName = "upload_warning";
            return res;
        }


        protected override Size GetFrameSize()
        {
            return new Size(600, 400);
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            owner.AddSaveLastFocusedScript();
            string sCaption = Tr.Translate("Upload files");

            if (!String.IsNullOrEmpty(targetFile))
                sCaption = Tr.Translate("Upload files to") + " " + targetFile.CleanInvalidXmlChars();

            SetDlgCaption(sCaption);

            aViewDiv.Style["padding-top"] = "10px";

            GenericControl spn = null;

            if (!String.IsNullOrEmpty(comments))
            {
                spn = aViewDiv.CreateControl("span");
                spn.InnerText = comments.CleanInvalidXmlChars();
                aViewDiv.Controls.Add(GenericControl.CreateClearDiv());
            }

            GenericControl inp = aViewDiv.CreateControl("input");
            inp.SetTabIndexAttribute(tabIndex++);
            inp.ClassName = "fileselector fcs";
            // The bracketed name marks the field as a list of files.
            inp.Name = "fileselect[]";
            inp.Attributes["type"] = "file";
            inp.ID = "fufpckr";

            if (bMultiSelect)
                inp.Attributes["multiple"] = "multiple";

            if (!String.IsNullOrEmpty(fileExt))
            {
                inp.Attributes["accept"] = fileExt;
            }

            GenericControl div = aViewDiv.CreateControl("div");
            div.ID = FilesDivId;
            div.ClassName = "upload_files";
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            GenericControl warning = CreateWarningSpan(owner);

            aFooter.Controls.Add(warning);

            CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));
            WebButton btn = CreateButton(aFooter, DlgResOk, Tr.Translate("Upload"));
            btn.SetPrimaryStyle();
            // The Upload button starts disabled; its server-side markup never enables it.
            btn.Disabled = true;
        }

        protected override void AddEmbededScripts()
        {
            // poId is passed as the third argument, and um carries the method code for the
            // UploadFiles call.
            string sScript = varName + " = new FileUploadForm(\"" + varName + "\", \"" + ID + "\", \"" + poId + "\");" + Environment.NewLine;
            sScript += varName + ".um = '" + AjaxReflectionMap.GetMethodCode("UploadFiles") + "';" + Environment.NewLine;

            owner.AddContentObject("", null, sScript);
        }
    }
}
