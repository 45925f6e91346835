namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Specifies how <see cref="Implementation.XmlTextFormatter"/> lays out the attributes of a start tag.</summary>
	public enum XmlAttributeSpacingMode
	{
		/// <summary>Attributes stay on the line of the tag, wrapping only past the tag wrap length.</summary>
		Inline,

		/// <summary>Attributes stay inline, with the whitespace between them made single spaces.</summary>
		NormalizeWhitespace,

		/// <summary>Each attribute goes on its own line.</summary>
		SeparateLines,
	}
}
