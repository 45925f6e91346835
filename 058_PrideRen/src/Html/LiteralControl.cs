namespace PrideRen.Html
{
    using System.IO;

    /// <summary>
    /// Markup written to the output as it is, without encoding. Callers encode plain text
    /// themselves (e.g. WebUtility.HtmlEncode) before they pass it.
    /// </summary>
    public class LiteralControl : AlfaHtmlControlCommonBase
    {
        private string text;

        public LiteralControl() : this("")
        {
        }

        public LiteralControl(string aText)
        {
            text = aText ?? "";
        }

        public virtual string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        protected override void Render(TextWriter aWriter)
        {
            aWriter.Write(text);
        }
    }
}
