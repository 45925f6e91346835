namespace QuanoLix
{
	/// <summary>
	/// The default object queries of a diagram definition. A typed ArrayList: the indexer casts,
	/// queries are equal by name, and the XML form is a "QueryArray" element holding "Query"
	/// elements.
	/// </summary>
	public class AlfaDiagramQueryDescriptionArray : AlfaDescriptionArray<AlfaDiagramQueryDescription>
	{
		public AlfaDiagramQueryDescriptionArray()
		{
		}

		public AlfaDiagramQueryDescriptionArray(int capacity) : base(capacity)
		{
		}

		public override string XmlElementTag { get { return XmlConstants.QueryDescriptionArray; } }

		protected override string GetShowName(AlfaDiagramQueryDescription anItem)
		{
			return anItem.ShowName;
		}
	}
}
