namespace QuaneniaSoftware.Internal
{
	using QuaneniaSoftware.Text.Languages.Xml;
	using QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation;
	using QuaneniaSoftware.Text.Parsing;

	/// <summary>
	/// Constructor part of <see cref="XmlOutliningSource"/>: walks the parse data's syntax tree and adds the
	/// outlining nodes of its elements.
	/// </summary>
	internal partial class XmlOutliningSource
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlOutliningSource"/> class.
		/// </summary>
		/// <param name="parseData">The XML parse data whose syntax tree is outlined; the ranges refer to its snapshot.</param>
		public XmlOutliningSource(IXmlParseData parseData) : base(parseData?.Snapshot)
		{
			if (parseData == null)
				return;

			// Each node of the root compilation unit is a top-level node (level 0)
			var compilationUnit = parseData.Ast as CompilationUnit;
			if ((compilationUnit != null) && (compilationUnit.HasNodes))
			{
				foreach (IAstNode node in compilationUnit.Nodes)
					this.AppendElement(node, 0);
			}
		}
	}
}
