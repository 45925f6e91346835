/*
 * Renders a div that holds a single text input, a script element and a hidden dropdown container,
 * and can register the browser-side EditLookahead object. Properties such as Type, MaxLength,
 * Pattern, colors and ReadOnly are only stored until CreateContent turns them into attributes and
 * styles on the input. Tooltip, ReadOnly and SetName act on the input at once only when it already
 * exists. The static helpers build the same "_edt_" + id variable name that the generated script
 * assigns, so callback scripts can reach that object.
 */
using System;
using System.Drawing;
using System.Globalization;
using AlfaCore;
using TelbeVo;
using PrideRen;

namespace TelbeVo
{
    public class EditLookahead : ViewControl
    {
        /// <summary>
        /// aControl must not be null here, because its View and Id are read to fill viewId and
        /// ctrlId for the client constructor.
        /// </summary>
        public EditLookahead(IContentProvider anOwner, AlfaControl aControl) : base(anOwner, aControl, "div")
        {
            viewId = aControl.View.Id;
            ctrlId = aControl.Id;
            AddClass("viewctrl");
            AddClass("_globalViewCtrl");
            AddClass("web_edt");
            alfaControl = aControl;
        }

        public string JsVarName
        {
            get
            {
                return GetJsVarName(ID);
            }
        }

        /// <summary>
        /// Static so callers without an instance can build the client variable name, e.g. "c7"
        /// gives "_edt_c7".
        /// </summary>
        public static string GetJsVarName(string ctrlId)
        {
            return "_edt_" + ctrlId;
        }


        private string text = "";

        private Edit.EditType type = Edit.EditType.Text;
        public Edit.EditType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }


        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        private bool bReadOnly = false;
        public bool ReadOnly
        {
            get { return bReadOnly; }
            // Clearing the placeholder reaches the input only if it already exists; before
            // CreateContent, the placeholder field is applied unchanged later on.
            set
            {
                if (value)
                    SetPlaceholderAttribute("");
                bReadOnly = value;
            }
        }

        private int maxLength = -1;
        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }

        private string pattern = "";
        public string Pattern
        {
            get { return pattern; }
            set { pattern = value; }
        }

        GenericControl edtLookAhead = null;
        /// <summary>
        /// Only passes the text to the inner input; before CreateContent builds it, the call does
        /// nothing.
        /// </summary>
        public override void SetPlaceholderAttribute(string aStr)
        {
            if (edtLookAhead != null)
                edtLookAhead.SetPlaceholderAttribute(aStr);
        }

        string _title = "";
        public override string Tooltip
        {
            get { return _title; }
            // The title is always stored, but it is pushed to the input only when it is non-empty
            // and the input exists; CreateContent applies it again.
            set
            {
                _title = value;

                if (_title != "" && edtLookAhead != null)
                {
                    edtLookAhead.Tooltip = _title;
                }
            }
        }

        string onClientValueChanged = "";
        public string OnClientValueChanged
        {
            get { return onClientValueChanged; }
            set { onClientValueChanged = value; }
        }

        private Color backColor = Color.Empty;
        public Color BackColor
        {
            get { return backColor; }
            set
            {
                backColor = value;
            }
        }

        private Color foreColor = Color.Empty;
        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }

        string ctrlId = "";
        string viewId = "";
        public override void SetName(string aStr)
        {
            if (edtLookAhead != null)
                edtLookAhead.Name = aStr;
        }

        /// <summary>
        /// Returns a call on the client object: "1" gives UpdateDD(), "2" gives CheckSelection(),
        /// and any other value gives an empty string.
        /// </summary>
        public static string GetCallbackScript(string ctrlId, string which)
        {
            string str = "";
            switch (which)
            {
                case "1":
                    str = "_edt_" + ctrlId + ".UpdateDD()";
                    break;
                case "2":
                    str = "_edt_" + ctrlId + ".CheckSelection()";
                    break;
            }
            return str;
        }

        public override void CreateContent(bool bInsertScript)
        {
            // Resetting the field first means a rebuild never reaches a stale input, and the outer
            // tag is forced back to div.
            edtLookAhead = null;
            TagName = "div";

            var tiles = CreateControl("table");
            var tilesRow = tiles.CreateControl("tr");

            var tilesCell = tilesRow.CreateControl("td");
            edtLookAhead = tilesCell.CreateControl("input");
            edtLookAhead.ID = ID + "_edt";
            edtLookAhead.AddClass("composite");
            edtLookAhead.Attributes["aria-autocomplete"] = "list";

            // With a suggestor present, aria-autocomplete is changed to "none" and browser
            // autocomplete is turned off, replacing the "list" default.
            if (alfaControl != null && alfaControl.Suggestor != null)
            {
                edtLookAhead.Attributes["aria-autocomplete"] = "none";
                edtLookAhead.Attributes["autocomplete"] = "off";
            }

            edtLookAhead.Attributes["aria-readonly"] = "false";
            edtLookAhead.Attributes["aria-describedby"] = "ariaedtsrch";

            if (_title != "")
                edtLookAhead.Tooltip = _title;

            edtLookAhead.SetPlaceholderAttribute(placeholder);

            // The enum name is lowercased to form the HTML input type, e.g. EditType.Text gives
            // "text".
            edtLookAhead.Attributes["type"] = Type.ToString().ToLowerInvariant();

            // A pattern made of only whitespace counts as empty, so no attribute is written.
            if (pattern.Trim() != "")
                edtLookAhead.Attributes["pattern"] = pattern;

            // -1 marks no limit, so maxlength is written only for other values, in
            // invariant-culture digits.
            if (maxLength != -1)
                edtLookAhead.Attributes["maxlength"] = maxLength.ToString(CultureInfo.InvariantCulture);

            // Color.Empty leaves the style unset; any other color is turned into HTML form, e.g.
            // FromArgb(255,0,0) gives "#FF0000", and marked !important.
            if (backColor != Color.Empty)
                edtLookAhead.Style["background-color"] = System.Drawing.ColorTranslator.ToHtml(backColor) + " !important";
            if (foreColor != Color.Empty)
                edtLookAhead.Style["color"] = System.Drawing.ColorTranslator.ToHtml(foreColor) + " !important";

            if (bReadOnly)
            {
                edtLookAhead.Attributes["readonly"] = "readonly";
            }
            // The current Text is written as the value attribute, so the input shows it as soon as
            // it renders.
            edtLookAhead.Attributes["value"] = text;
            edtLookAhead.AddClass("ctrl22");
            edtLookAhead.SetTabIndexAttribute(tabIndex);

            // The script element's ID is built from this control's ID by
            // GenericControl.GetScriptControlId.
            var script = CreateControl("script");
            script.ID = GenericControl.GetScriptControlId(ID);

            var div = CreateControl("div");
            div.AddClass("dtlstdd");
            div.AddClass("dtlstcont");
            // The dropdown container starts hidden; on mobile browsers it also gets touch
            // scrolling.
            div.Style["display"] = "none";

            if (owner.IsMobileBrowser)
            {
                div.Style["-webkit-overflow-scrolling"] = "touch";
                div.Style["overflow"] = "scroll";
            }
            // The input took the current tab index above, and the shared counter then moves ahead
            // by one.
            tabIndex++;

            AddClass("jsobj");
            Attributes["var_name"] = this.JsVarName;

            if (bInsertScript)
                AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            // The constructor gets the variable name, element ID, view ID and control ID, in that
            // order.
            string str = Environment.NewLine + this.JsVarName + " = new EditLookahead(" + "\"" + JsVarName + "\", \"" + this.ID + "\", \"" + viewId + "\", \"" + ctrlId + "\" );" + Environment.NewLine;
            // Unlike EditDropdown, the handler text is inserted between the quotes as it is,
            // without JavaScript string encoding.
            if (onClientValueChanged != "")
                str += Environment.NewLine + this.JsVarName + ".OnValueChanged = " + "\"" + onClientValueChanged + "\"" + ";" + Environment.NewLine;
            this.owner.AddContentObject("", null, str);
        }
    }
}
