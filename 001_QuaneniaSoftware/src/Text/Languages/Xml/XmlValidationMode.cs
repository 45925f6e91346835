namespace QuaneniaSoftware.Text.Languages.Xml
{
	/// <summary>Specifies what an XML validator checks the document against.</summary>
	public enum XmlValidationMode
	{
		/// <summary>The schemas of the language's schema resolver; document type definitions are ignored.</summary>
		Schema,

		/// <summary>The schemas of the language's schema resolver and the document type definition.</summary>
		SchemaWithDtd,

		/// <summary>The document type definition only.</summary>
		Dtd,
	}
}
