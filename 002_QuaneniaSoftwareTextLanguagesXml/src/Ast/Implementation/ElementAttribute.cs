namespace QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation
{
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;

	/// <summary>Defines the syntax of the <c>ElementAttribute</c> AST node: one <c>name="value"</c> of a start tag.</summary>
	public class ElementAttribute : AstNodeBase
	{
		#region Properties

		/// <summary>Gets the id, typically from a constant defined in the related <see cref="IParser"/> implementation.</summary>
		/// <value>The id for the instance.</value>
		public override int Id
		{
			get
			{
				return (int)ElementId.ElementAttribute;
			}
		}

		/// <summary>Gets or sets the attribute name as written.</summary>
		public string Name { get; set; }

		/// <summary>Gets or sets the attribute value without its delimiters.</summary>
		public string TextValue { get; set; }

		#endregion
	}
}
