using AlfaCore;
using TelbeVo.AjaxReflection;
using PrideRen;
using PrideRen.Html;
using System;

namespace TelbeVo
{
    public class FilePicker : FilePickerBase
    {
        public FilePicker(IContentProvider anOwner, AlfaControl aControl)
            : base(anOwner, aControl)
        {
            // Reads ControlDef only when a control is given, so the chained constructor may pass
            // a null control.
            if (aControl != null)
            {
                bMultiple = aControl.ControlDef.MultiSelect;
                accept = aControl.AcceptFiles;

                if (aControl.ControlDef.Submit)
                    Attributes["submit"] = "true";
            }
        }

        public FilePicker(IContentProvider anOwner)
            : this(anOwner, null)
        {
        }

        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);

            edt.Attributes["readonly"] = "readonly";
            edt.SetPlaceholderAttribute(placeholder);

            // UserData, when set, must be an UploadedFilesArray, or the cast throws; the names
            // fill the read-only box and the delete marker is turned on. Without a control the
            // box stays empty.
            if (alfaControl != null && alfaControl.UserData != null)
            {
                string s = GetFileNamesStringForEdit((UploadedFilesArray)alfaControl.UserData);
                edt.Attributes["value"] = s;
                edt.Attributes["title"] = s;
                ddImage.Attributes["del"] = "true";
            }
        }

        protected override void AddEmbededScripts()
        {
            string sScript = Environment.NewLine + JsVarName + " = new FilePicker(\"" + JsVarName + "\", \"" + ID + "\");" + Environment.NewLine;

            // "um" carries the coded name of the server upload method the client calls.
            sScript += JsVarName + ".um = '" + AjaxReflectionMap.GetMethodCode("FilePickerUpload") + "';" + Environment.NewLine;

            owner.AddContentObject("", null, sScript);
        }

        /// <summary>
        /// Joins the names with "; ", for example "a.txt; b.pdf"; an empty array gives "".
        /// </summary>
        public static string GetFileNamesStringForEdit(UploadedFilesArray files)
        {
            string sRes = "";

            for (int i = 0; i < files.Count; i++)
            {
                UploadedFile fl = files[i];
                if (sRes != "")
                    sRes += "; ";
                sRes += fl.FileName;
            }

            return sRes;
        }
    }
}
