/*
 * Renders a color input as a div holding a two-cell table: a text input showing the current color,
 * and a cell with an empty div. It also registers a client-side ColorPicker script object tied to
 * the control's ID. CreateContent builds the input and keeps it in edt, so the placeholder,
 * ARIA-required and name setters only reach the input after CreateContent has run and are dropped
 * before it. Tooltip is the exception: it is stored and applied when the input is built. The
 * script object's name, JsVarName, is also written to the var_name attribute.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class ColorPicker : ViewControl
    {
        private string jsVarName = "";
        private GenericControl edt = null;
        private Color color = Color.Empty;
        private string onClientValueChanged = "";
        string _title = "";

        public ColorPicker(IContentProvider anOwner, AlfaControl aControl)
            : base(anOwner, aControl, "div")
        {
            this.AddClass("ctrl22");
            this.AddClass("viewctrl");
            this.AddClass("_globalViewCtrl");
            this.AddClass("web_clrpckr");
        }

        public ColorPicker(IContentProvider anOwner) : this(anOwner, null)
        {
        }

        public string JsVarName
        {
            // An unset or empty name falls back to "_clrpckr_" plus the ID, e.g. ID "c1" gives
            // "_clrpckr_c1".
            get { return (!String.IsNullOrEmpty(this.jsVarName)) ? this.jsVarName : "_clrpckr_" + this.ID; }
            set { this.jsVarName = value; }
        }

        public Color Color
        {
            get
            {
                return this.color;
            }

            set
            {
                this.color = value;
            }
        }

        public string OnClientValueChanged
        {
            get { return this.onClientValueChanged; }
            set
            {
                this.onClientValueChanged = value;
            }
        }

        public override string Tooltip
        {
            get
            {
                return this._title;
            }

            set
            {
                this._title = value;
                // The title is stored even when the input does not exist yet, and CreateContent
                // applies it later. An empty title is never pushed to the input.
                if (this.edt != null && this._title != "")
                    this.edt.Tooltip = this._title;
            }
        }

        public override void SetPlaceholderAttribute(string aStr)
        {
            if (this.edt != null)
                this.edt.SetPlaceholderAttribute(aStr);
        }

        public override void SetAriaRequired()
        {
            if (this.edt != null)
                this.edt.SetAriaRequired();
        }

        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);
            GenericControl tbl = this.CreateControl("table");
            GenericControl col = tbl.CreateControl("col");
            // The first col is left without a width, and col is reused for the second column,
            // which gets the fixed 22px width.
            col = tbl.CreateControl("col");
            col.Style["width"] = "22px";
            var colorStr = "";
            // Color.Empty leaves the input's value empty; any other color is written as an HTML
            // color string via ColorTranslator.ToHtml.
            if (this.color != Color.Empty)
                colorStr = System.Drawing.ColorTranslator.ToHtml(this.color);
            GenericControl tr = tbl.CreateControl("tr");
            GenericControl td = tr.CreateControl("td");
            this.edt = td.CreateControl("input");
            this.edt.Attributes["type"] = "text";
            this.edt.AddClass("composite");
            this.edt.Attributes["value"] = colorStr;
            this.edt.ID = this.ID + "_edt";
            this.edt.SetPlaceholderAttribute(this.placeholder);
            this.edt.Attributes["aria-describedby"] = "ariacolorpicker";
            if (this._title != "")
                this.edt.Tooltip = this._title;
            GenericControl ptd = tr.CreateControl("td");
            GenericControl pdiv = ptd.CreateControl("div");
            this.edt.SetTabIndexAttribute(this.tabIndex);
            // The shared tabIndex counter moves on by 3 after the input takes its value, so the
            // next control built starts three higher.
            this.tabIndex += 3;
            this.AddClass("jsobj");
            this.Attributes["var_name"] = this.JsVarName;
            if (bInsertScript)
                this.AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            // Caption strings are embedded in double-quoted script literals, so quotes and
            // backslashes in them are escaped first.
            string scr = Environment.NewLine + this.JsVarName + " = new ColorPicker(\"" + this.JsVarName + "\", \"" + this.ID + "\");" + Environment.NewLine;
            scr += this.JsVarName + ".okCapt = \"" + System.Web.HttpUtility.JavaScriptStringEncode(Tr.Translate("OK")) + "\";" + Environment.NewLine;
            scr += this.JsVarName + ".cancelCapt = \"" + System.Web.HttpUtility.JavaScriptStringEncode(Tr.Translate("Cancel")) + "\";" + Environment.NewLine;

            // A handler name is only emitted when one was set, and is passed as an encoded string
            // literal rather than a function reference.
            if (this.onClientValueChanged != "")
                scr += Environment.NewLine + this.JsVarName + ".OnValueChanged = \"" + System.Web.HttpUtility.JavaScriptStringEncode(this.onClientValueChanged) + "\";" + Environment.NewLine;

            // The script is handed to the owner rather than rendered inline, and only when
            // CreateContent was called with bInsertScript.
            this.owner.AddContentObject("", null, scr);
        }

        public override void SetName(string aStr)
        {
            if (this.edt != null)
                this.edt.SetName(aStr);
        }
    }
}
