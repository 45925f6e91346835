namespace QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation
{
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;

	/// <summary>Defines the syntax of the <c>EndTag</c> AST node: the <c>&lt;/name&gt;</c> that closes an element.</summary>
	public class EndTag : AstNodeBase
	{
		#region Properties

		/// <summary>Gets the id, typically from a constant defined in the related <see cref="IParser"/> implementation.</summary>
		/// <value>The id for the instance.</value>
		public override int Id
		{
			get
			{
				return (int)ElementId.EndTag;
			}
		}

		#endregion
	}
}
