using System;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining.Implementation;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Represents a outlining node definition for cropping a XmlElement.
	/// </summary>
	internal class XmlOutliningDefinition : OutliningNodeDefinition
	{
		/// <summary>
		/// Gets the display string used when the specified node is in a collapsed state.
		/// </summary>
		/// <param name="node">The <see cref="IOutliningNode"/> for which to get the display string.</param>
		public override object GetCollapsedContent(IOutliningNode node)
		{
			if (node != null)
			{
				var snapshotRange = node.SnapshotRange;

				// Include the attributes
				var endOffset = snapshotRange.StartLine.EndOffset;

				var text = snapshotRange.Snapshot.GetSubstring(new TextRange(snapshotRange.StartOffset, Math.Min(snapshotRange.EndOffset, endOffset)));

				// Determine the index of the end of the start tag
				var index = text.IndexOf('>');
				// Cuts at the first '>', so "<a b='1'>text" shows as "<a b='1'...>".
				if (index != -1)
				{
					// Truncate the text
					return text.Substring(0, index) + "...>";
				}

				// Build the default display string
				return text + "...>";
			}

			return base.GetCollapsedContent(node);
		}
	}
}
