namespace QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation
{
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using QuaneniaSoftware.Text.Parsing.Implementation;
	using QuaneniaSoftware.Text.Parsing;
	
	/// <summary>Defines the syntax of the <c>CompilationUnit</c> AST node.</summary>
	[GeneratedCode("LanguageDesigner", "14.1.602.0")]
	public class CompilationUnit : AstNodeBase
	{
		#region Fields

		private IList<IAstNode> nodes;

		#endregion
		#region Properties

		/// <summary>Gets the id, typically from a constant defined in the related <see cref="IParser"/> implementation.</summary>
		/// <value>The id for the instan.</value>
		/// <remarks>Node ids are used to quickly identify and compare the type of AST node instances.</remarks>
		public override int Id
		{
			get
			{
				return 15000;
			}
		}

		/// <summary>Gets the nodes.</summary>
		/// <value>The nodes.</value>
		/// <remarks>The <c>Nodes</c> collection may be empty, but it is never <c>null</c>.</remarks>
		public IList<IAstNode> Nodes
		{
			get
			{
				if (this.nodes == null)
					this.nodes = new List<IAstNode>();
				return nodes;
			}
		}

		/// <summary>Gets whether the instance contains an enumerable collection of child AST nodes.</summary>
		/// <value><c>true</c> if the instance contains an enumerable collection of child AST nodes; otherwise, <c>false</c>.</value>
		public bool HasNodes
		{
			get
			{
				if (this.nodes != null)
				{
					if (this.nodes.Count > 0)
						return true;
				}
				return false;
			}
		}

		#endregion
		#region Methods

		/// <summary>Gets an enumerator that iterated through all the children of an AST node.</summary>
		/// <returns>
		///   The <see cref="IEnumerator{T}"/>, where <c>T</c> is <see cref="IAstNode"/>.
		/// </returns>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			// Enumerate base children
			IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null)
			{
				while (baseChildren.MoveNext())
					yield return baseChildren.Current;
			}

			// Enumerate nodes
			if (nodes != null)
			{
				foreach (IAstNode node in this.nodes)
				{
					if (node != null) 
						yield return node;
				}
			}
		}

		#endregion
	}
}
