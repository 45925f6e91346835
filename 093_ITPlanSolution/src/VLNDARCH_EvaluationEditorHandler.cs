/*
 * Builds the HTML header shown above an evaluation editor, naming the value node and the evaluated
 * object that the edited record references. The text comes from a translated format string, is
 * HTML-encoded and is styled with the application font and the subcaption color. On any exception
 * the error goes to the view, and the string "None" is returned instead of HTML.
 */
using System;

using AlfaCore;
using QuanoLix;
using QuanoLix.Cryptography;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class VLNDARCH_EvaluationEditorHandler : ObjectEvaluationEditorHandler
    {
        public VLNDARCH_EvaluationEditorHandler()
            : base()
        {
        }

        #region Event Handlers

        /// <summary>
        /// [EditorHandler] OnGetHeader event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <returns>Header HTML.</returns>
        [AlfaMethod("EditorHandler", "OnGetHeader")]
        public override string OnGetHeader(IAlfaView aView)
        {
            try
            {
                // Both names are read through references stored on the edited record under
                // ValueNode and Object.
                AlfaReference valueNodeRef = Cntx.GetRefValue(aView.BaseReference, "ValueNode");
                AlfaReference objectRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                string valueNodeName = Cntx.GetStrValue(valueNodeRef, "Name");
                string objectName = Cntx.GetStrValue(objectRef, "Name");
                string headerMes = string.Format(SolTr.Translate("Evaluation for {0} : {1}"), valueNodeName, objectName);

                TextAttributes headerTextAttr = new TextAttributes(Cntx.ModelSource.GuiScheme.AppFont);
                headerTextAttr.Color = Cntx.ModelSource.GuiScheme.ViewSubcaptionFontColor;

                string headerHtml = "<html>";
                headerHtml += "<body>\r\n";
                headerHtml += "<div style=\"width:100%;height:100%;overflow:auto;\">\r\n";

                headerHtml += "<p style=\"" + headerTextAttr.ToHtmlStyleString() + "\">";
                // Encoding keeps markup characters in names from breaking the generated page.
                headerHtml += System.Net.WebUtility.HtmlEncode(headerMes) + "\r\n";
                headerHtml += "</p>\r\n";

                headerHtml += "</div></body></html>";
                return headerHtml;

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
                return "None";
            }
        }

        #endregion Event Handlers
    }
}
