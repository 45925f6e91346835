namespace QuaneniaSoftware.Internal
{
	using QuaneniaSoftware.Text;
	using QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Outlining.Implementation;

	/// <summary>
	/// Represents an <see cref="IOutliningSource"/> that provides <see cref="IOutliningNode"/> definitions for XML source code.
	/// </summary>
	internal partial class XmlOutliningSource : RangeOutliningSourceBase
	{
		// AST node ids
		private const int ElementNodeId = 15004;

		// Define ourlining node definitions
		private static OutliningNodeDefinition bodyNodeDefinition = new XmlOutliningDefinition();
		/// <summary>
		/// Elements at level 0 use this non-implementation definition, and deeper elements use the
		/// body definition.
		/// </summary>
		private static OutliningNodeDefinition elementNodeDefinition = new XmlNonImplementationOutliningNodeDefinition();

		/// <summary>
		/// Adds an outlining node for each element that has child content and both a start offset
		/// and an end tag, then recurses. Children are processed even when the element itself gets
		/// no node.
		/// </summary>
		private void AppendElement(IAstNode astNode, int level)
		{
			// Only process regular Xml element nodes
			if ((astNode != null) && (astNode.Id == ElementNodeId))
			{
				var element = astNode as Element;
				if (element != null)
				{
					// Make sure we have content to outline
					if ((element.Content != null) && (element.Content.HasNodes))
					{
						// Make sure the element has a start and an end tag
						if ((element.StartOffset != null) && (element.EndTag != null) && (element.EndTag.EndOffset != null))
						{
							// Get the locations
							int bodyStart = element.StartOffset.Value + 1 + (element.Name != null ? element.Name.Length : 0);
							// Example: element "root" starting at 0 gives bodyStart 0 + 1 + 4 = 5,
							// just after the name, so attributes fold with the body. bodyEnd stops
							// one before the end tag's end offset.
							int bodyEnd = element.EndTag.EndOffset.Value - 1;

							// Add the node
							this.AddNode(new TextRange(bodyStart, bodyEnd), (level != 0 ? bodyNodeDefinition : elementNodeDefinition));
						}

						// Process the element content
						foreach (IAstNode node in element.Content.Nodes)
						{
							// Children are one level deeper, so they use the body definition.
							this.AppendElement(node, level + 1);
						}
					}
				}
			}
		}
	}
}
