/*
 * Renders a text input that becomes a div wrapping a textarea when MultiLine is set, and registers
 * a client-side Edit object for it. Most setters only store values, which CreateContent applies to
 * whichever element holds the text, so they must be set before it runs. The placeholder and
 * tooltip setters also forward to a textarea that is already built. The input type attribute is
 * the EditType name in lower case.
 */
using System;
using AlfaCore;
using QuanoLix;
using System.Globalization;
using PrideRen;
using System.Drawing;
using PrideRen.Html;

namespace TelbeVo
{
    public class Edit : ViewControl
	{
		public enum EditType
		{
			Text,
			Password,
			Url,
			Email,
			Tel
		}

		private string text = "";
		private bool bMultiLine = false;
        private string _jsVarName = "";

		private EditType type = EditType.Text;
		private bool bReadOnly = false;
		private string pattern = "";
		/// <summary>
		/// -1 means no maxlength attribute is written.
		/// </summary>
		private int maxLength = -1;
		private string onClientValueChanged = "";
		private GenericControl txtArea = null;
		private string _title = "";
		/// <summary>
		/// Color.Empty means no color style is written. Colors that are set are written with
		/// !important.
		/// </summary>
		private Color backColor = Color.Empty;
		private Color foreColor = Color.Empty;

		public Edit(IContentProvider anOwner, AlfaControl aControl) : 
            base(anOwner, aControl, "input")
		{
            AddClass("viewctrl");
            AddClass("_globalViewCtrl");
            AddClass("web_edt");
            alfaControl = aControl;
        }

		public Edit(IContentProvider anOwner)
			: this(anOwner, null)
		{
		}

		public string JsVarName
		{
			// Falls back to "_edt_" plus the current ID, so the default name follows later ID
			// changes.
			get
			{
				if (!string.IsNullOrEmpty(_jsVarName))
					return _jsVarName;
				else
                    return GetDefaultVarName(((AlfaHtmlControlCommonBase)this).ID);
			}
			set
			{
				_jsVarName = value;
			}
		}

		public EditType Type
		{
			get { return type; }
			set { type = value; }
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public bool MultiLine
		{
			get { return bMultiLine; }
			set { bMultiLine = value; }
		}

		public bool ReadOnly
		{
			get { return bReadOnly; }
			set 
			{ 
				// Turning read-only on clears any placeholder. Turning it off does not restore the
				// placeholder.
				if (value)
				    SetPlaceholderAttribute("");
				bReadOnly = value; 
			}
		}

		public int MaxLength
		{
			get { return maxLength; }
			set { maxLength = value; }
		}

		public string Pattern
		{
			get { return pattern; }
			set { pattern = value; }
		}

		public override void SetPlaceholderAttribute(string aStr)
		{
			// In multi-line mode the placeholder belongs on the textarea. Before CreateContent
			// builds the textarea, the call has no effect.
			if (MultiLine)
			{
				if (txtArea != null)
					txtArea.SetPlaceholderAttribute(aStr);
			}
			else
				base.SetPlaceholderAttribute (aStr);
		}

		public override string Tooltip
		{

			get { return _title; }
			set
			{
				_title = value;
				// An empty tooltip is stored but not forwarded, so it does not clear a tooltip
				// already on the element.
				if (_title != "")
				{
					if (MultiLine)
					{
						if (txtArea != null)
							txtArea.Tooltip = _title;
					}
					else
					{
						base.Tooltip = _title;
					}
				}
			}
		}

		public string OnClientValueChanged
		{
			get { return onClientValueChanged; }
			set { onClientValueChanged = value; }
		}

		public Color BackColor
		{
			get { return backColor; }
			set { backColor = value; }
		}

		public Color ForeColor
		{
			get { return foreColor; }
			set { foreColor = value; }
		}

		public static string GetDefaultVarName(string anId)
		{
			return "_edt_" + anId;
		}

        public override void SetName(string aStr)
		{
            // Once a textarea exists the name goes on it, because that is the element that carries
            // the value.
            if (txtArea != null)
                txtArea.Name = aStr;
            else
                Name = aStr;
		}

		public override void CreateContent(bool bInsertScript)
		{
            // Cleared first so that the later txtArea checks reflect only this render.
            txtArea = null;
            if (bMultiLine)
			{
                base.Attributes["multi"] = "true";
                base.TagName = "div";
				txtArea = CreateControl("textarea");

                txtArea.SetPlaceholderAttribute(placeholder);

				if (_title != "")
					txtArea.Tooltip = _title;
				if (backColor != System.Drawing.Color.Empty)
                    ((HtmlGenericControl)txtArea).Style["background-color"] = System.Drawing.ColorTranslator.ToHtml(backColor) + " !important";
				if (foreColor != System.Drawing.Color.Empty)
                    ((HtmlGenericControl)txtArea).Style["color"] = System.Drawing.ColorTranslator.ToHtml(foreColor) + " !important";
			}
			else
			{
                SetPlaceholderAttribute(placeholder);

				// Example: EditType.Email yields type="email".
				base.Attributes["type"] = Type.ToString().ToLowerInvariant();
				if (pattern.Trim() != "")
					base.Attributes["pattern"] = pattern;
				if (maxLength != -1)
					base.Attributes["maxlength"] = maxLength.ToString(CultureInfo.InvariantCulture);
				if (backColor != System.Drawing.Color.Empty)
					base.Style["background-color"] = System.Drawing.ColorTranslator.ToHtml(backColor) + " !important";
				if (foreColor != System.Drawing.Color.Empty)
					base.Style["color"] = System.Drawing.ColorTranslator.ToHtml(foreColor) + " !important";
			}
			if (bReadOnly)
			{
                if (txtArea != null)
                    ((HtmlGenericControl)txtArea).Attributes["readonly"] = "readonly";
                else
                    base.Attributes["readonly"] = "readonly";
			}
			// Text goes into the textarea body in multi-line mode and into the value attribute
			// otherwise. One tab index is used either way.
			if (bMultiLine)
			{
				((HtmlGenericControl)txtArea).InnerText = text;

				txtArea.SetTabIndexAttribute(tabIndex);
			}
			else
			{
				base.Attributes["value"] = text;
                AddClass("ctrl22");

				SetTabIndexAttribute(tabIndex);
			}
			tabIndex++;

            AddClass("jsobj");
            base.Attributes["var_name"] = JsVarName;

            if (bInsertScript)
                AddEmbededScripts();
		}

		private void AddEmbededScripts()
		{
            // Example: for ID "e1" with no custom name this emits _edt_e1 = new Edit("_edt_e1",
            // "e1"); between newlines.
            string s = Environment.NewLine + JsVarName + " = new Edit(\"" + JsVarName + "\", \"" + ((AlfaHtmlControlCommonBase)this).ID + "\");" + Environment.NewLine;
			
            if (onClientValueChanged != "")
                s += Environment.NewLine + JsVarName + ".OnValueChanged = \"" + onClientValueChanged + "\";" + Environment.NewLine;

            owner.AddContentObject("", null, s);
		}
	}
}
