namespace QuaneniaSoftware.Text.Languages.Xml.Ast.Implementation
{
	using System.Collections.Generic;
	using QuaneniaSoftware.Text.Parsing;
	using QuaneniaSoftware.Text.Parsing.Implementation;

	/// <summary>Defines the syntax of the <c>Element</c> AST node: a start tag with its attributes, the content and the end tag.</summary>
	public class Element : AstNodeBase
	{
		#region Fields

		private IList<ElementAttribute> attributes;

		#endregion
		#region Properties

		/// <summary>Gets the id, typically from a constant defined in the related <see cref="IParser"/> implementation.</summary>
		/// <value>The id for the instance.</value>
		public override int Id
		{
			get
			{
				return (int)ElementId.Element;
			}
		}

		/// <summary>Gets or sets the element name as written in the start tag.</summary>
		public string Name { get; set; }

		/// <summary>Gets the attributes of the start tag.</summary>
		public IList<ElementAttribute> Attributes
		{
			get
			{
				if (this.attributes == null)
					this.attributes = new List<ElementAttribute>();
				return this.attributes;
			}
		}

		/// <summary>Gets whether the start tag has attributes.</summary>
		public bool HasAttributes
		{
			get
			{
				return (this.attributes != null) && (this.attributes.Count > 0);
			}
		}

		/// <summary>Gets or sets the content between the start and the end tag; <c>null</c> for an empty element.</summary>
		public ElementContent Content { get; set; }

		/// <summary>Gets or sets the end tag; <c>null</c> for an empty or an unclosed element.</summary>
		public EndTag EndTag { get; set; }

		#endregion
		#region Methods

		/// <summary>Enumerates the attributes, the content and the end tag.</summary>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			IEnumerator<IAstNode> baseChildren = base.GetChildrenEnumerator();
			if (baseChildren != null)
			{
				while (baseChildren.MoveNext())
					yield return baseChildren.Current;
			}

			if (this.attributes != null)
			{
				foreach (ElementAttribute attribute in this.attributes)
				{
					if (attribute != null)
						yield return attribute;
				}
			}

			if (this.Content != null)
				yield return this.Content;

			if (this.EndTag != null)
				yield return this.EndTag;
		}

		#endregion
	}
}
