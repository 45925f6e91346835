/*
 * Base for file pickers. CreateContent builds a text box, an upload icon and a hidden native file
 * input, then calls the subclass's AddEmbededScripts when asked to. Subclasses set bMultiple and
 * accept before that call. The edt and ddImage fields are meant for subclasses and stay null until
 * content is built.
 */
using PrideRen;
using PrideRen.Html;
using System;

namespace TelbeVo
{
    public abstract class FilePickerBase : ViewControl
    {
		protected string jsVarName = "";
		protected GenericControl edt = null;
		protected GenericControl ddImage = null;
        protected bool bMultiple = false;
        protected string accept = "";

		public FilePickerBase(IContentProvider anOwner, AlfaControl aControl)
			: base(anOwner, aControl, "div")
		{
			AddClass("ctrl22");
			AddClass("viewctrl");
			AddClass("_globalViewCtrl");
			AddClass("web_flpckr");
		}

		public FilePickerBase(IContentProvider anOwner)
			: this(anOwner, null)
		{
		}

		public string JsVarName
		{
			// Without an explicit name, ID "f1" gives "_flpckr_f1".
			get { return !String.IsNullOrEmpty(jsVarName) ? jsVarName : "_flpckr_" + ID; }
			set { jsVarName = value; }
		}

        public bool Multiple
        {
            get { return bMultiple; }
            set { bMultiple = value; }
        }

        public string Accept
        {
            get { return accept; }
            set { accept = value; }
        }

        public override void CreateContent(bool bInsertScript)
		{
			base.CreateContent(bInsertScript);

			GenericControl tbl = CreateControl("table");

			GenericControl cl = tbl.CreateControl("col");
			// Two col elements: the first is unsized and holds the text box, the second is 22px
			// wide for the icon.
			cl = tbl.CreateControl("col");
			cl.Style["width"] = "22px";

			GenericControl tr = tbl.CreateControl("tr");
			GenericControl td = tr.CreateControl("td");

			edt = td.CreateControl("input");
            edt.AddClass("composite");
			edt.Attributes["type"] = "text";
			edt.ID = ID + "_edt";

			td = tr.CreateControl("td");
			GenericControl spn = td.CreateControl("span");
			spn.AddClass("ico22");
			spn.AddClass("ico22-upload");

			// The file input is a child of the outer div, not of the table. Zero size and hidden
			// visibility keep it off screen.
			GenericControl picker = CreateControl("input");
			picker.Attributes["type"] = "file";
			picker.ID = ID + "_pckr";
            // Accept and Multiple are read only here, so setting them after CreateContent has no
            // effect.
            if (!String.IsNullOrEmpty(accept))
                picker.Attributes["accept"] = accept;
            if (bMultiple)
                picker.Attributes["multiple"] = "multiple";
			picker.Style["width"] = "0px";
			picker.Style["height"] = "0px";
			picker.Style["visibility"] = "hidden";

			// Only the text box takes a tab stop.
			edt.SetTabIndexAttribute(tabIndex);
			tabIndex++;

			AddClass("jsobj");
			Attributes["var_name"] = JsVarName;

			if (bInsertScript)
				AddEmbededScripts();
		}

        public override void SetName(string aStr)
        {
            // Before CreateContent, edt is null and the name is silently dropped.
            if (edt != null)
                edt.SetName(aStr);
        }

        protected abstract void AddEmbededScripts();
    }
}
