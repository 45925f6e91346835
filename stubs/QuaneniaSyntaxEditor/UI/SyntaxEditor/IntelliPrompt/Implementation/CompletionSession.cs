// Stand-in for the syntax-editor framework's CompletionSession (not served by NuGet): only the members this product calls.
// A completion list opened in a view for a context. Commit raises Committed and closes the session
// (the host that shows the list inserts the item); Cancel closes it; text typed while it is open
// reaches OnViewTextInput.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class CompletionSession
    {
        private readonly List<ICompletionItem> items = new List<ICompletionItem>();

        public event EventHandler Committed;

        public event EventHandler Closed;

        public IEditorView View { get; private set; }

        public object Context { get; set; }

        public IList<ICompletionItem> Items
        {
            get { return this.items; }
        }

        public CompletionSelection Selection { get; set; }

        public bool IsOpen { get; private set; }

        public virtual void Open(IEditorView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            this.View = view;
            this.IsOpen = true;
        }

        public void Commit()
        {
            if (!this.IsOpen)
            {
                return;
            }
            this.OnCommitted(EventArgs.Empty);
            this.Close();
        }

        public void Cancel()
        {
            this.Close();
        }

        /// <summary>Called by the view with text typed while the session is open.</summary>
        public void NotifyViewTextInput(TextCompositionEventArgs e)
        {
            if (this.IsOpen)
            {
                this.OnViewTextInput(this.View, e);
            }
        }

        protected virtual void OnCommitted(EventArgs e)
        {
            this.Committed?.Invoke(this, e);
        }

        protected virtual void OnViewTextInput(IEditorView view, TextCompositionEventArgs e)
        {
        }

        private void Close()
        {
            if (!this.IsOpen)
            {
                return;
            }
            this.IsOpen = false;
            this.Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
