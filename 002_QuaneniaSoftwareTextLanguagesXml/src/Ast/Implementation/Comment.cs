namespace QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation
{
	using System.CodeDom.Compiler;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;

	/// <summary>Defines the syntax of the <c>Comment</c> AST node.</summary>
	[GeneratedCode("LanguageDesigner", "14.1.602.0")]
	public class Comment : AstNodeBase
	{
		#region Properties

		/// <summary>Gets the id, typically from a constant defined in the related <see cref="IParser"/> implementation.</summary>
		/// <value>The id for the instan.</value>
		/// <remarks>Node ids are used to quickly identify and compare the type of AST node instances.</remarks>
		public override int Id
		{
			get
			{
				return 15002;
			}
		}

		#endregion
	}
}
