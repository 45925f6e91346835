namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Specifies where in XML text an <see cref="IXmlContext"/> stands.</summary>
	/// <remarks>
	/// The values from <see cref="StartTagName"/> to <see cref="StartTagOther"/> are the parts of a start tag and keep that order,
	/// since callers test a start-tag context as a range.
	/// </remarks>
	public enum XmlContextType
	{
		/// <summary>Element content, outside any tag.</summary>
		Default,

		/// <summary>The name of a start tag.</summary>
		StartTagName,

		/// <summary>An attribute name in a start tag.</summary>
		StartTagAttributeName,

		/// <summary>An attribute value in a start tag.</summary>
		StartTagAttributeValue,

		/// <summary>Elsewhere in a start tag.</summary>
		StartTagOther,

		/// <summary>The name of an end tag.</summary>
		EndTagName,
	}
}
