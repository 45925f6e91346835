namespace QuanoLix
{
	/// <summary>
	/// The custom toolbox buttons of a diagram definition (those built from shape templates): the
	/// button array under a tag of its own, "CustomButtonArray", so that the designer tree tells it
	/// from the standard buttons and both can stand in one definition's XML.
	/// </summary>
	public class CustomButtonDescriptionArray : AlfaButtonDescriptionArray
	{
		public const string XMLTAG = "CustomButtonArray";

		public CustomButtonDescriptionArray()
		{
		}

		public CustomButtonDescriptionArray(int capacity) : base(capacity)
		{
		}

		public override string XmlElementTag { get { return XMLTAG; } }
	}
}
