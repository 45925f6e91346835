/*
 * File picker control for one image, showing either a prompt label or a preview image, plus a
 * hidden file input limited to the Accept extensions, all tied to a client-side PicturePicker
 * object. CreateContent builds the markup and, when asked, the creation script, which sets the
 * preview from PictureSrc and the upload method code.
 */
using System;
using PrideRen.Html;
using AlfaCore;
using PrideRen;
using System.Globalization;
using TelbeVo.AjaxReflection;

namespace TelbeVo
{
	public class PicturePicker : ViewControl
	{
		private string jsVarName = "";
		private string accept = ".gif,.png,.jpg,.jpeg";

		private string pictureSrc = "";

		private GenericControl btnImg = null;

		public PicturePicker(IContentProvider anOwner, AlfaControl aControl)
			: base(anOwner, aControl, "div")
		{
			AddClass("viewctrl");
			AddClass("_globalViewCtrl");
			AddClass("web_pctpckr");
        }

        public string JsVarName
		{
			// Without an explicit value the name is derived from the ID, e.g. ID "pic1" gives
			// "_pctpckr_pic1".
			get { return string.IsNullOrEmpty(jsVarName) ? "_pctpckr_" + ID : jsVarName; }
			set { jsVarName = value; }
		}

		public string Accept
		{
			get { return accept; }
			set { accept = value; }
		}

		public string PictureSrc
		{
			get { return pictureSrc; }
			set { pictureSrc = value; }
		}

		public override void CreateContent(bool bInsertScript)
		{
            base.CreateContent(bInsertScript);

			GenericControl label = CreateControl("span");
			label.InnerText = AlfaCore.Tr.Translate("Select image.");

			btnImg = CreateControl("img");
			// Exactly one of the label and the image is visible: the image when PictureSrc is
			// non-empty, the label otherwise.
			if (string.IsNullOrEmpty(pictureSrc))
				btnImg.Style["display"] = "none";
			else
				label.Style["display"] = "none";

			Attributes["btntabindex"] = tabIndex++.ToString(CultureInfo.InvariantCulture);

			GenericControl pickerCtrl = CreateControl("input");
            pickerCtrl.Attributes["type"] = "file";
            pickerCtrl.Attributes["accept"] = accept;

			// The file input is zero-sized, hidden and absolutely positioned so it takes no space;
			// its ID is the control ID plus "_pckr".
			pickerCtrl.Style["width"] = "0px";
			pickerCtrl.Style["height"] = "0px";
			pickerCtrl.Style["visibility"] = "hidden";
			pickerCtrl.Style["position"] = "absolute";
            pickerCtrl.ID = ID + "_pckr";

			AddClass("jsobj");
			Attributes["var_name"] = JsVarName;

            if (bInsertScript) AddEmbededScripts();

            // The Enable(false) call is added after the creation script, so when bInsertScript is
            // true the variable is assigned before it is used.
            if ((alfaControl != null) && !alfaControl.Enabled)
            {
                owner.AddContentObject("", null, JsVarName + ".Enable(false);" + Environment.NewLine);
            }
        }

        private void AddEmbededScripts()
        {
            // The third constructor argument tells the client whether a picture is already set.
            string sCreateScript = Environment.NewLine +
                                      JsVarName + " = new PicturePicker(\"" + JsVarName + "\", \"" + ID + "\", " +
                                                    (string.IsNullOrEmpty(pictureSrc) ? "false" : "true") + ");" + Environment.NewLine;

            // The picture source goes into the script escaped between double quotes.
            sCreateScript += JsVarName + ".InitImg(\"" + System.Web.HttpUtility.JavaScriptStringEncode(pictureSrc) + "\");" + Environment.NewLine;                        
            sCreateScript += JsVarName + ".um = '" + AjaxReflectionMap.GetMethodCode("UploadControlPicture") + "';" + Environment.NewLine;
            
            owner.AddContentObject("", null, sCreateScript);
        }

        public override void SetName(string aStr)
		{
			// Before CreateContent has run btnImg is null, so the name is ignored.
			if (btnImg != null)
                btnImg.SetName(aStr);
		}
	}
}
