/*
 * Modal dialog that lets the user pick one of a presentation object's export formats, and turns
 * the choice into an export action on the event. Each format string is split on '|' into the radio
 * button pairs. HandleFormResult maps the client's selected index back to a format value, or takes
 * the first one when the dialog wasn't shown, and then sets an Export button action.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class ExportFormatForm : ModalDialogForm
    {
        private const string JsVarName = "_exportFormatForm";
        private const string FormatSelectorId = "formatSelector";

        public static bool ShouldShow(AlfaPresentationObject anObj)
        {                                   
            // Shown only when there is an export button and at least two formats; Skip(1).Any() is
            // true for two or more.
            return anObj.HasExportButton && anObj.EnumerateExportFormats().Skip(1).Any();
        }

        private AlfaPresentationObject presObj = null;

        public ExportFormatForm(IContentProvider anOwner, AlfaPresentationObject aPresObj)
            : base(anOwner)
        {
            ID = "exportFormatForm";                
            Style["z-index"] = 17201.ToString();
            presObj = aPresObj;
            varName = JsVarName;
        }        

        public override void CreateDlgViewControls(GenericControl aViewDiv)
        {
            Attributes["poID"] = presObj.Id;
            SetDlgCaption(Tr.Translate("Choose Export Format"));
            RadioButtonGroup radioGroup = new RadioButtonGroup(owner);

            radioGroup.ID = presObj.Id + FormatSelectorId;
            // The group id and JS name are prefixed with the object id and the form variable, and
            // the client handler is named after the form variable.
            radioGroup.JsVarName = JsVarName + FormatSelectorId;

            ValuePairArray items = radioGroup.Items;
            foreach (ValuePair pair in GetExportFormatPairs(presObj))
                items.Add(pair);

            radioGroup.TabIndex = TabIndex++;
            radioGroup.ClientOnValueChangedFuncName = JsVarName + ".FormatSelectionChanged";
            radioGroup.CreateContent(true);
            aViewDiv.Controls.Add(radioGroup);
        }

        /// <summary>
        /// A format such as "a|b" becomes a pair of "a" and "b"; one without '|' gives the same
        /// string for both parts, since First and Last then pick the single element.
        /// </summary>
        private static IEnumerable<ValuePair> GetExportFormatPairs(AlfaPresentationObject aPresObj)
            => aPresObj.EnumerateExportFormats().Select(s => new { s, spl = s.Split('|') }).
                Select(a => new ValuePair(a.spl.First(), a.spl.Last())); //str_id+str_val

        public override void CreateFooterControls(GenericControl aFooter)
        {
        }

        public static void HandleFormResult(PresentationEvent ev, bool bDialogShown,
            AlfaPresentationObject aPresObj)
        {
            string[] exportFmtVal = GetExportFormatPairs(aPresObj).Select(vp => vp.Value).ToArray();

            string exportFmt = string.Empty;
            if (!bDialogShown)
            {
                // When no dialog was shown, the first value is taken and splitting it on '|' keeps
                // only its last part; with no formats it stays empty.
                exportFmt = (exportFmtVal.FirstOrDefault() ?? string.Empty).Split('|').Last();
            }
            else
            {
                XmlElement elCrtlVal = ev.XmlDocument.GetElementsByTagName("CtrlVal").Cast<XmlElement>().FirstOrDefault();
                int valInd;
                // The CtrlVal value is a zero-based index into the values; a missing element, a
                // non-number or an out-of-range index leaves exportFmt empty.
                if (elCrtlVal != null && int.TryParse(elCrtlVal.GetAttribute("value"), out valInd) && valInd >= 0 && valInd < exportFmtVal.Length)
                {
                    exportFmt = exportFmtVal[valInd];
                }
            }

            // Only a format actually in the list produces an export action; otherwise the event is
            // left untouched.
            if (!exportFmtVal.Contains(exportFmt))
                return;

            // The chosen format travels as the OperationInfo of a non-transactional Export button
            // applied to "System", which is set as the event's action.
            AlfaButton butt = new AlfaButton(ButtonOperation.Export);
            butt.OperationInfo = exportFmt;
            butt.ApplyTo = "System";
            butt.Transaction = false;
            ev.ActionInfo = new AlfaActionInfo(butt);
        }

        protected override void AddEmbededScripts()
        {
            string jsString = varName + " = new ExportFormatForm(\"" + varName + "\", \"" + ID + "\");"
                + System.Environment.NewLine;
            owner.AddContentObject("", null, jsString);
        }

        protected override Size GetFrameSize()
        {
            return new Size(200, 500);
        }
    }
}
