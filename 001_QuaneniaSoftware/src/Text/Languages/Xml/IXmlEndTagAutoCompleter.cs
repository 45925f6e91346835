using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor;

namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Provides the insertion of end tags while XML is typed.</summary>
	public interface IXmlEndTagAutoCompleter
	{
		/// <summary>Inserts the end tag that belongs to the tag just typed at the caret of <paramref name="view"/>.</summary>
		/// <param name="view">The view to examine.</param>
		void AutoComplete(IEditorView view);
	}
}
