// Stand-in for the syntax-editor framework's HighlightingStyleRegistry: only the members the project
// calls. Registered types are kept by key; the current palette is the light one.
using System.Collections.Generic;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting.Implementation
{
    public class HighlightingStyleRegistry : IHighlightingStyleRegistry
    {
        private readonly Dictionary<string, KeyValuePair<IClassificationType, IHighlightingStyle>> entries =
            new Dictionary<string, KeyValuePair<IClassificationType, IHighlightingStyle>>();
        private readonly HighlightingColorPalette lightColorPalette = new HighlightingColorPalette();
        private readonly HighlightingColorPalette darkColorPalette = new HighlightingColorPalette();

        public HighlightingColorPalette CurrentColorPalette
        {
            get { return this.lightColorPalette; }
        }

        public HighlightingColorPalette DarkColorPalette
        {
            get { return this.darkColorPalette; }
        }

        public HighlightingColorPalette LightColorPalette
        {
            get { return this.lightColorPalette; }
        }

        public IClassificationType GetClassificationType(string key)
        {
            lock (this.entries)
            {
                KeyValuePair<IClassificationType, IHighlightingStyle> entry;
                return key != null && this.entries.TryGetValue(key, out entry) ? entry.Key : null;
            }
        }

        public IHighlightingStyle GetHighlightingStyle(IClassificationType classificationType)
        {
            lock (this.entries)
            {
                KeyValuePair<IClassificationType, IHighlightingStyle> entry;
                return classificationType != null && classificationType.Key != null
                    && this.entries.TryGetValue(classificationType.Key, out entry) ? entry.Value : null;
            }
        }

        public void Register(IClassificationType classificationType, IHighlightingStyle style)
        {
            if (classificationType == null || classificationType.Key == null)
            {
                return;
            }
            lock (this.entries)
            {
                this.entries[classificationType.Key] = new KeyValuePair<IClassificationType, IHighlightingStyle>(classificationType, style);
            }
        }
    }
}
