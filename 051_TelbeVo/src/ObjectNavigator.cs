/*
 * Builds the hidden popup div for the object navigator. The constructor fixes its id, position,
 * z-index and rt_tabindex, then queues the script at once. That script creates the client
 * ObjectNavigator "_navigator" on "_navigatorDiv" and sets the provider and method codes from
 * AjaxReflectionMap. RenderChildren writes fixed markup directly: a pointer, a close link with an
 * optional translated aria-label, and a 700 px panel with an empty fieldset and an empty toolbar
 * list. Two tab_capture divs, marked dir -1 and 1, wrap these.
 */
using System;
using System.Globalization;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class ObjectNavigator : GenericControl
    {
        public ObjectNavigator(IContentProvider anOwner)
            : base(anOwner, "div")
        {
            this.ID = "_navigatorDiv";
            this.Style["visibility"] = "hidden";
            ClassName = "popup";
            Style["top"] = "260px";
            Style["left"] = "0px";
            Style["z-index"] = 19000.ToString(CultureInfo.InvariantCulture);
            // This is 15000 for any owner, written with invariant culture.
            Attributes["rt_tabindex"] = GetRtTabIndex(Owner).ToString(CultureInfo.InvariantCulture);
           

            // The script is queued during construction, so each new instance queues it again.
            AddEmbededScripts();
        }

        public static int GetRtTabIndex(IContentProvider anOwner)
        {
            int maxVal = 15000;
            return maxVal;
        }

        protected void AddEmbededScripts()
        {
            string varName = "_navigator";
            // "{0}Div" expands to "_navigatorDiv", which matches the ID set in the constructor.
            string emb = String.Format("{0} = new ObjectNavigator(\"{0}\", \"{0}Div\");", varName) + Environment.NewLine;
            emb += varName + ".providerName = '" + TelbeVo.AjaxReflection.AjaxReflectionMap.GetProviderCode(ContentProvidersEnum.PreviewProvider) + "';" + Environment.NewLine;
            emb += varName + ".ceateMethodName = '" + TelbeVo.AjaxReflection.AjaxReflectionMap.GetMethodCode("CreateContent") + "';" + Environment.NewLine;

            owner.AddContentObject("", null, emb);
        }

        public virtual JsFiles GetJsFileNames()
        {
            // Both file lists start out empty.
            return new JsFiles();
        }

        public CssFiles GetCssFileNames()
        {
            return new CssFiles();
        }

        protected override void RenderChildren(TextWriter wr)
        {
            wr.WriteLine("<div id=\"onavPointer\" class=\"pointer pointer-l-wh\"></div>");

            wr.WriteLine("<div class=\"tab_capture\" style=\"width:1px;height:1px;\" dir=\"-1\"></div>");
            // The aria-label is added only when the owner's UseAria is set.
            wr.WriteLine("<a id=\"objNavClose\" class=\"close fcs\"" + (owner.UseAria ? " aria-label=\"" + AlfaCore.Tr.Translate("Close button") + "\"" : "") + "><span class=\"ico18 ico18-delete\"></span></a>");
            wr.WriteLine("<div id=\"onavPanel\" class=\"panel\" style=\"width:700px;\">");
            wr.WriteLine("<div class=\"form-wrapper\">");
            wr.WriteLine("<fieldset id=\"navigator_content\">");
            wr.WriteLine("</fieldset>");
            wr.WriteLine("</div>");

            wr.WriteLine("<div id=\"onavToolBar\" class=\"functions-wrapper\">");
            wr.WriteLine("<ul class=\"functions\">");
            wr.WriteLine("</ul>");
            wr.WriteLine("</div>");

            // Matching tab_capture divs sit at the start and end of the popup, with opposite dir
            // values.
            wr.WriteLine("<div class=\"tab_capture\" style=\"width:1px;height:1px;\" dir=\"1\"></div>");
            wr.WriteLine("</div>");
        }
    } 
}
