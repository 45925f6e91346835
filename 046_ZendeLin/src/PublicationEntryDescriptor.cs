/*
 * Lets the property grid edit a publication entry. The descriptor hands the entry and
 * PublicationEntryTemplate's type name to the shorter base constructor. The template's attributed
 * fields pair grid captions with the entry's members.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of an entry of a publication: the grid shows the members of
	/// PublicationEntryTemplate.
	/// </summary>
	public class PublicationEntryDescriptor : AlfaObjDescriptor
	{
		public PublicationEntryDescriptor(IAlfaPropertyGrid aGrid, AlfaPublicationEntry anEntry)
			: base(aGrid, anEntry, "Publication entry", "ZendeLin.PublicationEntryTemplate,ZendeLin")
		{
		}
	}

	[AlfaClassAttribute("AlfaDesignTemplate")]
	public class PublicationEntryTemplate
	{
		[AlfaDMemberAttribute("(Name)", "Name")]
		public string name;

		[AlfaDMemberAttribute("Source Type", "SourceType")]
		public SourceType sourceType;

		[AlfaDMemberAttribute("Source", "SourceValue")]
		public string sourceValue;

		[AlfaDMemberAttribute("Parameter", "ParameterName")]
		public string parameterName;

		[AlfaDMemberAttribute("Separate Page", "SeparatePage")]
		public bool bSeparatePage;

		/// <summary>
		/// The template name is flagged IsReadOnly, so it is shown but not edited.
		/// </summary>
		[AlfaDMemberAttribute("Template", "TemplateName", IsReadOnly = true)]
		public string templateName;

		public PublicationEntryTemplate()
		{ }
	}
}
