using System;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	/// <summary>
	/// Represents an XML completion session.
	/// </summary>
	public class XmlCompletionSession : CompletionSession
	{
		/// <summary>
		/// Called when the session is committed.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> that provides the event data.</param>
		protected override void OnCommitted(EventArgs e)
		{
			base.OnCommitted(e);

			// A null view or a context that is not an XML context skips the follow-up request.
			var context = this.View != null ? (this.Context as IXmlContext) : null;
			if (context != null)
			{
				if (context.Type == XmlContextType.StartTagAttributeName)
				{
					// Instantly trigger completion of the attribute value when choosing an attribute name in the popup window
					this.View.IntelliPrompt.RequestCompletionSession();
				}
			}
		}

		/// <summary>
		/// Allows a session to respond to when the view's TextInput event is fired.
		/// </summary>
		/// <param name="view">The <see cref="IEditorView"/> for which to respond.</param>
		/// <param name="e">The <see cref="TextCompositionEventArgs"/> instance containing the event data.</param>
		protected override void OnViewTextInput(IEditorView view, TextCompositionEventArgs e)
		{
			if (e != null)
			{
				switch (e.Text)
				{
					case ">":
						if ((this.Selection != null) && (this.Selection.Item != null) && (this.Selection.State == CompletionSelectionState.Default))
						{
							// Swallows the typed '>' only when the committed text already ends
							// with one, so the tag gets exactly one bracket.
							e.Handled = ((this.Selection.Item.AutoCompletePreText != null) && this.Selection.Item.AutoCompletePreText.EndsWith(">", StringComparison.Ordinal));
							this.Commit();
						}
						else
						{
							// A '>' typed with no default selection closes the popup and leaves
							// the character to be typed as usual.
							this.Cancel();
						}

						return;
					case "\"":
						var context = this.Context as IXmlContext;
						if ((context != null) && (context.Type == XmlContextType.StartTagAttributeName))
						{
							if ((this.Selection != null) && (this.Selection.State == CompletionSelectionState.Default))
							{
								// A quote while naming an attribute commits the default selection
								// and is swallowed, since the inserted text already has its
								// quotes.
								e.Handled = true;
								this.Commit();
							}
							else
							{
								this.Cancel();
							}

							return;
						}

						break;
				}
			}

			// Every other character, and quotes outside attribute names, goes to the base
			// handling.
			base.OnViewTextInput(view, e);
		}
	}
}
