/*
 * Renders a one-row, three-cell table with a clear icon, the current text and an upload icon, and
 * queues a script that creates the matching PropGridFilePicker client object. Properties are set
 * before CreateContent. CreateContent builds the markup and, when bInsertScript is true, calls
 * AddEmbededScripts to send the constructor call through the owner.
 */
using System;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo {
    public class PropGridFilePickerControl : ViewControl {
        private string jsVarName = "";
        private string onClientValueChanged = "";
        private string text = "";

        public PropGridFilePickerControl(IContentProvider anOwner)
            : base(anOwner, null, "div") {
            this.AddClass("ctrl22");
            this.AddClass("viewctrl");
            this.AddClass("web_pgflpckr");
        }

        public string JsVarName {
            get {
                // Falls back to "_pgflpckr_" plus the control ID when no name was set, so a
                // control with ID "f1" gets "_pgflpckr_f1". The same name goes into the var_name
                // attribute and the script.
                return !string.IsNullOrEmpty(this.jsVarName) ? this.jsVarName : "_pgflpckr_" + this.ID;
            }
            set {
                this.jsVarName = value;
            }
        }

        public string Text {
            get {
                return this.text;
            }
            set {
                this.text = value;
            }
        }

        public string OnClientValueChanged {
            get {
                return this.onClientValueChanged;
            }
            set {
                this.onClientValueChanged = value;
            }
        }

        public override void CreateContent(bool bInsertScript) {
            base.CreateContent(bInsertScript);

            // Three columns: the outer two are fixed at 22px for the icons, and the middle one has
            // no width, so it takes the rest for the text.
            GenericControl tbl = this.CreateControl("table");
            GenericControl col = tbl.CreateControl("col");
            col.Style["width"] = "22px";
            col = tbl.CreateControl("col");
            col = tbl.CreateControl("col");
            col.Style["width"] = "22px";

            GenericControl row = tbl.CreateControl("tr");
            GenericControl cell = row.CreateControl("td");
            GenericControl img = cell.CreateControl("img");
            img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("ClearField.gif");
            cell.Attributes["title"] = Tr.Translate("Clear");

            GenericControl spnText = row.CreateControl("td");
            // Empty text leaves the middle cell blank and without a title. Otherwise the title
            // repeats the text as a tooltip.
            if (!string.IsNullOrEmpty(this.text)) {
                spnText.InnerText = this.text;
                spnText.Attributes["title"] = text;
            }


            cell = row.CreateControl("td");
            GenericControl span = cell.CreateControl("span");
            span.AddClass("ico22");
            span.AddClass("ico22-upload");

            this.AddClass("jsobj");
            // Marks the element and records the variable name that the embedded script assigns.
            base.Attributes["var_name"] = this.JsVarName;

            if (bInsertScript) this.AddEmbededScripts();
        }

        private void AddEmbededScripts() {
            string script = Environment.NewLine + this.JsVarName + " = new PropGridFilePicker(\"" + this.JsVarName + "\", \"" + this.ID + "\");" + Environment.NewLine;

            // The handler is passed as a quoted name inside the script. The line is left out while
            // the property is empty.
            if (this.onClientValueChanged != "")
                script += Environment.NewLine + this.JsVarName + ".OnValueChanged = \"" + this.onClientValueChanged + "\";" + Environment.NewLine;

            owner.AddContentObject("", null, script);
        }
    }
}
