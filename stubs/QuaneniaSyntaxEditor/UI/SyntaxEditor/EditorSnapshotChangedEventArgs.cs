// Stand-in for the Quanenia framework's EditorSnapshotChangedEventArgs (not served by NuGet): the
// snapshots before and after a change; TypedText is the text typed in a view (null for deletions and
// changes made by code).
using System;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public class EditorSnapshotChangedEventArgs : EventArgs
    {
        public EditorSnapshotChangedEventArgs(ITextSnapshot oldSnapshot, ITextSnapshot newSnapshot, ITextChange textChange, string typedText)
        {
            this.OldSnapshot = oldSnapshot;
            this.NewSnapshot = newSnapshot;
            this.TextChange = textChange;
            this.TypedText = typedText;
        }

        public ITextSnapshot OldSnapshot { get; private set; }

        public ITextSnapshot NewSnapshot { get; private set; }

        public ITextChange TextChange { get; private set; }

        public string TypedText { get; private set; }
    }
}
