/*
 * Renders a div holding a one-row table: the first cell has a textarea filled from Text, and the
 * second has an edit icon span. It can also register a script that creates the matching
 * browser-side EditDropdown object. The edt field stays null until CreateContent runs, so SetName
 * has no effect before then. The script and the div's var_name attribute both use JsVarName, which
 * links the client object to its element.
 */
using System;
using System.Globalization;
using AlfaCore;

namespace TelbeVo
{
    public class EditDropdown : ViewControl
    {
        public EditDropdown(IContentProvider anOwner, PrideRen.AlfaControl aControl) : base(anOwner, aControl, "div")
        {
            AddClass("ctrl22");
            AddClass("viewctrl");
            AddClass("_globalViewCtrl");
            AddClass("web_edt_drop");
        }

        public EditDropdown(IContentProvider anOwner) : this(anOwner, null)
        {
        }

        /// <summary>
        /// An empty string means no OnValueChanged line is emitted; otherwise the value is
        /// JavaScript-string-encoded and assigned as a quoted string.
        /// </summary>
        string onClientValueChanged = "";
        public string OnClientValueChanged
        {
            get { return onClientValueChanged; }
            set { onClientValueChanged = value; }
        }

        string jsVarName = "";
        public string JsVarName
        {
            get
            {
                if (!string.IsNullOrEmpty(jsVarName))
                    return jsVarName;
                // Without an explicit name this falls back to a prefix plus the ID, e.g. ID "c5"
                // gives "_flpckr_c5".
                return "_flpckr_" + this.ID;
            }
            set { jsVarName = value; }
        }

        string text = "";
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        GenericControl edt = null;
        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);

            var tiles = CreateControl("table");
            // This creates two col elements; only the second, which lines up with the icon cell,
            // gets the fixed 22px width.
            var highlightCol = tiles.CreateControl("col");
            highlightCol = tiles.CreateControl("col");
            highlightCol.Style["width"] = "22px";
            var tilesRow = tiles.CreateControl("tr");

            var tilesCell = tilesRow.CreateControl("td");
            edt = tilesCell.CreateControl("textarea");
            edt.AddClass("composite");
            edt.InnerText = text;
            // The suffix keeps the textarea's ID distinct from the outer div's, e.g. "c5" becomes
            // "c5_edt".
            edt.ID = ID + "_edt";
            edt.SetPlaceholderAttribute(placeholder);

            var toCell = tilesRow.CreateControl("td");
            var span = toCell.CreateControl("span");
            span.AddClass("ico22");
            span.AddClass("ico22-edit");
            // The textarea takes the current shared tab index, and the counter then moves ahead by
            // 4 for later controls.
            edt.SetTabIndexAttribute(tabIndex);
            tabIndex += 4;

            AddClass("jsobj");
            Attributes["var_name"] = this.JsVarName;

            if (bInsertScript)
                AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            // Both the constructor argument and the assignment target use the resolved JsVarName,
            // including when the name came from the ID fallback.
            string str = Environment.NewLine + this.JsVarName + " = new EditDropdown(" + "\"" + this.JsVarName + "\", \"" + this.ID + "\", " + this.owner.IsMobileBrowser.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ");" + Environment.NewLine;
            str += this.JsVarName + ".okCapt = " + "\"" + System.Web.HttpUtility.JavaScriptStringEncode(Tr.Translate("OK")) + "\"" + ";" + Environment.NewLine;
            str += this.JsVarName + ".cancelCapt = " + "\"" + System.Web.HttpUtility.JavaScriptStringEncode(Tr.Translate("Cancel")) + "\"" + ";" + Environment.NewLine;
            // The handler line comes after okCapt and cancelCapt, so those captions are set first.
            if (onClientValueChanged != "")
                str += Environment.NewLine + this.JsVarName + ".OnValueChanged = " + "\"" + System.Web.HttpUtility.JavaScriptStringEncode(onClientValueChanged) + "\"" + ";" + Environment.NewLine;
            this.owner.AddContentObject("", null, str);
        }

        public override void SetName(string aStr)
        {
            if (edt != null)
                edt.SetName(aStr);
        }
    }
}
