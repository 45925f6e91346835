/*
 * Renders a checkbox as a div with role checkbox, holding a table whose first cell contains a span
 * for the box and, outside DsControl mode, a second cell with the caption. The checked state is
 * exposed through aria-checked. The optional script creates the browser-side WebCheckBox object
 * and attaches the OnClientValueChanged handler name. The variable name falls back to "_edt_" plus
 * the ID.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
    public class WebCheckBox : ViewControl
    {
        private string caption = "";
        private bool bChecked = false;
        private string _jsVarName = "";

        private string onClientValueChanged = "";

        public WebCheckBox(IContentProvider anOwner, AlfaControl aControl)
            : base(anOwner, aControl, "div")
        {
            AddClass("ctrl22");
            AddClass("viewctrl");
            AddClass("web_chkbox");

            Attributes["role"] = "checkbox";
        }

        public WebCheckBox(IContentProvider anOwner)
            : this(anOwner, null)
        {
        }

        public string JsVarName
        {
            get
            {
                return !string.IsNullOrEmpty(_jsVarName) ? _jsVarName : "_edt_" + ID;
            }

            set
            {
                _jsVarName = value;
            }
        }

        public bool Checked
        {
            get
            {
                return bChecked;
            }

            set
            {
                bChecked = value;
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }

            set
            {
                caption = value;
            }
        }

        public string OnClientValueChanged
        {
            get
            {
                return onClientValueChanged;
            }

            set
            {
                onClientValueChanged = value;
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            var tbl = CreateControl("table");
            // In DsControl mode there is no width column and no caption cell; the element only
            // gets the dsctrl class.
            if (!DsControl)
            {
                var col = tbl.CreateControl("col");
                col.Attributes["span"] = "1";
                col.Style["width"] = "22px";
            }
            else
            {
                AddClass("dsctrl");
            }

            var row = tbl.CreateControl("tr");
            var cell = row.CreateControl("td");

            GenericControl trNew = cell.CreateControl("span");
            // aria-checked goes on the outer div, not the span, and reflects Checked at render
            // time.
            Attributes["aria-checked"] = bChecked ? "true" : "false";

            if (!DsControl)
            {
                cell = row.CreateControl("td");
                cell.AddClass("torlafen_tal");
                if (!string.IsNullOrEmpty(caption)) cell.InnerText = caption.CleanInvalidXmlChars();
            }

            if (owner != null)
            {
                AddClass("jsobj");
                Attributes["var_name"] = JsVarName;
            }

            // Writes the current tabIndex, then increments it for the next control.
            SetTabIndexAttribute(tabIndex++);

            if (bInsertScript) AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            string str = Environment.NewLine + JsVarName + " = new WebCheckBox(\"" + JsVarName + "\", \""
                         + ID + "\");" + Environment.NewLine;

            // The handler name is written as a quoted string. Given "onChg", the script sets
            // OnValueChanged = "onChg".
            if (onClientValueChanged != "")
                str += Environment.NewLine + JsVarName + ".OnValueChanged = \"" + onClientValueChanged + "\";"
                       + Environment.NewLine;

            owner.AddContentObject("", null, str);
        }
    }
}
