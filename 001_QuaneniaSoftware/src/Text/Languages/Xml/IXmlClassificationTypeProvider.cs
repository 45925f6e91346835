using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Provides the classification types of the XML language.</summary>
	public interface IXmlClassificationTypeProvider
	{
		/// <summary>Gets the classification type for the XML attribute.</summary>
		IClassificationType XmlAttribute { get; }

		/// <summary>Gets the classification type for the XML attribute value.</summary>
		IClassificationType XmlAttributeValue { get; }

		/// <summary>Gets the classification type for the XML character data section.</summary>
		IClassificationType XmlCDataSection { get; }

		/// <summary>Gets the classification type for the XML comment.</summary>
		IClassificationType XmlComment { get; }

		/// <summary>Gets the classification type for the XML declaration.</summary>
		IClassificationType XmlDeclaration { get; }

		/// <summary>Gets the classification type for the XML delimiter.</summary>
		IClassificationType XmlDelimiter { get; }

		/// <summary>Gets the classification type for the XML entity.</summary>
		IClassificationType XmlEntity { get; }

		/// <summary>Gets the classification type for the XML name.</summary>
		IClassificationType XmlName { get; }

		/// <summary>Gets the classification type for the XML processing instruction.</summary>
		IClassificationType XmlProcessingInstruction { get; }

		/// <summary>Registers all classification types and returns them.</summary>
		IEnumerable<IClassificationType> RegisterAll();
	}
}
