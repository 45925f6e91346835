// Stand-in for the syntax-editor framework's highlighting colour palette: only the members the project
// calls. A palette holds foreground colours by classification-type key.
using System.Collections.Generic;
using System.Drawing;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting
{
    public class HighlightingColorPalette
    {
        private readonly Dictionary<string, Color> foregrounds = new Dictionary<string, Color>();

        /// <summary>Sets (or, with null, clears) the foreground colour of a key.</summary>
        public void SetForeground(string key, Color? color)
        {
            if (key == null)
            {
                return;
            }
            lock (this.foregrounds)
            {
                if (color.HasValue)
                {
                    this.foregrounds[key] = color.Value;
                }
                else
                {
                    this.foregrounds.Remove(key);
                }
            }
        }

        /// <summary>Returns the foreground colour set for a key, or null where none is set.</summary>
        public Color? GetForeground(string key)
        {
            if (key == null)
            {
                return null;
            }
            lock (this.foregrounds)
            {
                Color color;
                return this.foregrounds.TryGetValue(key, out color) ? color : (Color?)null;
            }
        }
    }
}
