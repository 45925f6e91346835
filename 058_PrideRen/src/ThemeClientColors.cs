using System.Drawing;

namespace PrideRen
{
    /// <summary>
    /// The colours of the UI theme the web client shows, as it sends them with a request for a
    /// rendered page. The primary and secondary colours come from the client; Window, WindowFrame,
    /// WindowText, Control, ActiveBorder and ControlText name the roles the server-side renderers
    /// (see MatrixConverter.AlignWithTheme) draw with, in place of the matching SystemColors.
    /// Colours the client does not send stay Color.Empty.
    /// </summary>
    public class ThemeClientColors
    {
        public Color BackColor_Primary { get; set; } = Color.Empty;
        public Color BackColor_Secondary { get; set; } = Color.Empty;
        public Color BorderColor_Primary { get; set; } = Color.Empty;
        public Color BorderColor_Secondary { get; set; } = Color.Empty;
        public Color TextColor_Primary { get; set; } = Color.Empty;
        public Color TextColor_Secondary { get; set; } = Color.Empty;

        /// <summary>The type of the user's current UI theme, or null when it is not known.</summary>
        public string ThemeType { get; set; }

        /// <summary>Background of the content.</summary>
        public Color Window { get; set; } = Color.Empty;
        /// <summary>Grid lines and frames of the content.</summary>
        public Color WindowFrame { get; set; } = Color.Empty;
        /// <summary>Text on the content background.</summary>
        public Color WindowText { get; set; } = Color.Empty;
        /// <summary>Background of headers.</summary>
        public Color Control { get; set; } = Color.Empty;
        /// <summary>Borders of headers.</summary>
        public Color ActiveBorder { get; set; } = Color.Empty;
        /// <summary>Text on headers.</summary>
        public Color ControlText { get; set; } = Color.Empty;
    }
}
