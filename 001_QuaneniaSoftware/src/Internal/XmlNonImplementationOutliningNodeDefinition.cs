namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Represents an XML outlining node definition that is not treated as an implementation node.
	/// </summary>
	internal class XmlNonImplementationOutliningNodeDefinition : XmlOutliningDefinition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlNonImplementationOutliningNodeDefinition"/> class.
		/// </summary>
		public XmlNonImplementationOutliningNodeDefinition()
		{
			// Cleared so that nodes using this definition are not treated as implementation nodes.
			this.IsImplementation = false;
		}
	}
}
