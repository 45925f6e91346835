// Stand-in for the Quanenia framework's EditorSnapshotChangingEventArgs (not served by NuGet): the
// snapshot about to be replaced and the change to be made.
using System;
using QuaneniaSoftware.Text;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor
{
    public class EditorSnapshotChangingEventArgs : EventArgs
    {
        public EditorSnapshotChangingEventArgs(ITextSnapshot snapshot, ITextChange textChange)
        {
            this.Snapshot = snapshot;
            this.TextChange = textChange;
        }

        public ITextSnapshot Snapshot { get; private set; }

        public ITextChange TextChange { get; private set; }
    }
}
