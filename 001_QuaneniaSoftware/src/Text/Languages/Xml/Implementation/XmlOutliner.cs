namespace QuaneniaSoftware.Text.Languages.Xml.Implementation
{
	using QuaneniaSoftware.Internal;
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining;
	using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining.Implementation;

	/// <summary>
	/// Represents an outliner that provides <see cref="IOutliningNode"/> definitions for Xml source code.
	/// </summary>
	public class XmlOutliner : IOutliner
	{
		/// <summary>
		/// Gets an outlining source for the specified text snapshot.
		/// </summary>
		/// <param name="snapshot">The text snapshot to get an outlining source for outlining.</param>
		/// <returns>An outlining source for the specified text snapshot.</returns>
		public IOutliningSource GetOutliningSource(ITextSnapshot snapshot)
		{
			// Returns null when there is no snapshot, no code document or no XML parse data.
			if (snapshot != null)
			{
				// Attempt to get the document
				ICodeDocument document = snapshot.Document as ICodeDocument;
				if (document != null)
				{
					IXmlParseData parseData = document.ParseData as IXmlParseData;
					if (parseData != null)
					{
						var outliningSource = new XmlOutliningSource(parseData);
						// The parse data may come from an older snapshot, so the source is
						// translated to the requested one.
						outliningSource.TranslateTo(snapshot);
						return outliningSource;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the trigger for automatic outlining updates.
		/// </summary>
		/// <value>The <see cref="AutomaticOutliningUpdateTrigger"/> for this outliner.</value>
		public AutomaticOutliningUpdateTrigger UpdateTrigger
		{
			// Outlining is refreshed when the parse data changes, so the nodes follow the latest
			// parse.
			get { return AutomaticOutliningUpdateTrigger.ParseDataChanged; }
		}
	}
}
