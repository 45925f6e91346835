namespace QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation
{
	using System.Collections.Generic;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;

	/// <summary>Defines the syntax of the <c>ElementContent</c> AST node: the nodes between a start and an end tag.</summary>
	public class ElementContent : AstNodeBase
	{
		#region Fields

		private IList<IAstNode> nodes;

		#endregion
		#region Properties

		/// <summary>Gets the id, typically from a constant defined in the related <see cref="IParser"/> implementation.</summary>
		/// <value>The id for the instance.</value>
		public override int Id
		{
			get
			{
				return (int)ElementId.ElementContent;
			}
		}

		/// <summary>Gets the child nodes (elements, comments, character data sections).</summary>
		public IList<IAstNode> Nodes
		{
			get
			{
				if (this.nodes == null)
					this.nodes = new List<IAstNode>();
				return this.nodes;
			}
		}

		/// <summary>Gets whether there are child nodes.</summary>
		public bool HasNodes
		{
			get
			{
				return (this.nodes != null) && (this.nodes.Count > 0);
			}
		}

		#endregion
		#region Methods

		/// <summary>Enumerates the child nodes.</summary>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null)
			{
				while (baseChildren.MoveNext())
					yield return baseChildren.Current;
			}

			if (this.nodes != null)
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
