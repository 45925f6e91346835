/*
 * HTML text input tagged "TextInputHtml", carrying HTML content and an editor indicator CSS class.
 */
namespace MibeNor.Model.Response
{
    public class HtmlInputControlModel : AlfaControlModelBase
    {
        private const string DefaultEditorIndicatorClass = "alfa-htmlinput-editor";

        public HtmlInputControlModel()
        {
            controlModelType = "TextInputHtml";
        }

        public string HtmlContent { get; set; }

        /// <summary>
        /// Read-only; every instance returns the same constant.
        /// </summary>
        public string EditorIndicatorClass => DefaultEditorIndicatorClass;
    }
}
