/*
 * Builds a modal dialog that asks for a single name: a caption, a prompt line, a three-row text
 * area with a placeholder, and a hidden error label, followed by Cancel and OK buttons. The
 * constructor derives the dialog's ID and client variable name from the owning view's Id.
 * AddEmbededScripts passes those names and the view Id as JSON to a client-side SetNameForm
 * constructor. Caption, Prompt, Text and ErrorMessage are read only while the markup is built, so
 * they must be set before the controls are created.
 */
using System;
using System.Drawing;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class SetNameForm : ModalDialogForm
    {
        readonly string poID;

        /// <summary>
        /// Write-only; the enum member's name is stored in the "close_event" attribute, not in a
        /// field.
        /// </summary>
        public PresentationEventType CloseEvemt
        {
            set { Attributes["close_event"] = value.ToString(); }
        }

        public string Caption { get; set; } = null;

        public string Prompt { get; set; } = null;

        public string Text { get; set; } = null;

		public string ErrorMessage { get; set; } = null;

		/// <summary>
		/// For a view with Id "v1", ID becomes "SetNameForm_v1" and varName becomes
		/// "var_SetNameForm_v1".
		/// </summary>
		public SetNameForm(IContentProvider anOwner, AlfaView aView) : base(anOwner)
        {
            poID = aView.Id;
            ID = String.Join("_", new string[] {"SetNameForm", aView.Id});
            varName = String.Join("_", new string[] { "var", "SetNameForm", aView.Id });
        }

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            SetDlgCaption(Caption != null ? Caption : Tr.Translate("Set name"));
            GenericControl aTextDiv = aViewDiv.CreateControl("span");
            AlfaCssStylesCollection aStyleBuider = aTextDiv.Style;
            aStyleBuider["display"] = "inline-block";
            aStyleBuider["float"] = "left";
            aStyleBuider["margin"] = "4px";

            // Falls back to the caption when no prompt is given; if both are null the span has no
            // text.
            aTextDiv.InnerText = Prompt ?? Caption;

            aViewDiv.Controls.Add(GenericControl.CreateClearDiv());     // Finish Text div

            aTextDiv = aViewDiv.CreateControl("textarea");
            aTextDiv.ClassName = FocusMarkerClass;
            aStyleBuider = aTextDiv.Style;
            aStyleBuider["display"] = "inline-block";
            aStyleBuider["float"] = "left";
            aStyleBuider["margin"] = "4px";
            aStyleBuider["width"] = "400px";

            // The post-increment gives the text area the current counter value and advances it for
            // any focusable control created later.
            aTextDiv.SetTabIndexAttribute(tabIndex++);

            AlfaHtmlAttributesCollection aCnd = aTextDiv.Attributes;
            aCnd["rows"] = "3";
            aCnd["placeholder"] = Placeholder ?? Tr.Translate("Type Name");
            // Existing text is copied in only when HasContent accepts it; otherwise the area
            // starts empty and the placeholder shows.
            if(QuanoLix.Utilities.StringExtensions.HasContent(Text))
                aTextDiv.InnerText = Text;

            // Special attribute for TAB proccessing
            aCnd["data-briritorvalue"] = "1";

            aViewDiv.Controls.Add(GenericControl.CreateClearDiv());     // Finish Name div

            aTextDiv = aViewDiv.CreateControl("span");
            aTextDiv.ClassName = "error_label";
            // Hidden with visibility rather than display, so the label keeps its space and the
            // layout does not shift when it becomes visible.
            aTextDiv.Style["visibility"] = "hidden";
            aTextDiv.InnerText = ErrorMessage ?? Tr.Translate("Name must be defined.");

            aViewDiv.Controls.Add(GenericControl.CreateClearDiv()); // Finish Error Div            
        }

        public override void CreateFooterControls(GenericControl aFooter)
        {
            CreateButton(aFooter, DlgResCancel, Tr.Translate("Cancel"));

            // OK is created after Cancel and is the only button given the primary style.
            WebButton owbPrimary = CreateButton(aFooter, DlgResOk, Tr.Translate("OK"));
            owbPrimary.SetPrimaryStyle();
        }

        protected override void AddEmbededScripts()
        {
            using (TemporaryCultureSwitcher switcher = new TemporaryCultureSwitcher((System.Globalization.CultureInfo)null))
            {
                JObject json = new JObject();
                json.Add("varName", varName);
                json.Add("ID", ID);
                json.Add("poID", poID);

                // For view "v1" this yields var_SetNameForm_v1 = new
                // SetNameForm({"varName":"var_SetNameForm_v1","ID":"SetNameForm_v1","poID":"v1"});
                string description = varName + " = new SetNameForm(" + JsonConvert.SerializeObject(json) + ");";
                owner.AddContentObject(string.Empty, null, description);
            }
        }

        protected override Size GetFrameSize() 
        {
            return new Size(440, 200);
        }
    }
}
