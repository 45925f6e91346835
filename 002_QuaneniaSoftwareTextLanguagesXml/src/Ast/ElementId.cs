namespace QuaneniaSoftware.Text.Languages.Xml.Ast
{
	/// <summary>Specifies the ids of the XML AST nodes, as the node classes return them from <c>Id</c>.</summary>
	public enum ElementId
	{
		/// <summary>The <c>CompilationUnit</c> node.</summary>
		CompilationUnit = 15000,

		/// <summary>The <c>CDataSection</c> node.</summary>
		CDataSection = 15001,

		/// <summary>The <c>Comment</c> node.</summary>
		Comment = 15002,

		/// <summary>The <c>Element</c> node.</summary>
		Element = 15004,

		/// <summary>The <c>ElementAttribute</c> node.</summary>
		ElementAttribute = 15005,

		/// <summary>The <c>ElementContent</c> node.</summary>
		ElementContent = 15006,

		/// <summary>The <c>EndTag</c> node.</summary>
		EndTag = 15007,
	}
}
