// Stand-in for the syntax-editor framework's TextCompositionEventArgs (not served by NuGet): only the members this product calls.
// The text a view is about to insert from typing; Handled stops the insertion.
using System;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public class TextCompositionEventArgs : EventArgs
    {
        public TextCompositionEventArgs(string text)
        {
            this.Text = text;
        }

        public string Text { get; private set; }

        public bool Handled { get; set; }
    }
}
