/*
 * Lets the property grid edit a publication. The descriptor hands the base class the publication
 * and PublicationDefTemplate's type name, written in the "type, assembly" form. The template's
 * fields carry attributes that pair each grid caption with a member of the publication.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of a publication: the grid shows the members of PublicationDefTemplate; the
	/// publication is its own design-light information.
	/// </summary>
	public class PublicationDefDescriptor : AlfaObjDescriptor
	{
		public PublicationDefDescriptor(IAlfaPropertyGrid aGrid, AlfaPublicationDef aPublication)
			: base(aGrid, aPublication, "Publication description", "ZendeLin.PublicationDefTemplate,ZendeLin", false, aPublication)
		{
		}
	}

	[AlfaClassAttribute("AlfaDesignTemplate")]
	public class PublicationDefTemplate
	{
		[AlfaDMemberAttribute("(Name)", "Name")]
		public string name;

		[AlfaDMemberAttribute("Caption", "Caption")]
		public string caption;

		[AlfaDMemberAttribute("Comments", "Comments", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
		public string comments;

		[AlfaDMemberAttribute("Group", "Group")]
		public string group;

		[AlfaDMemberAttribute("Document Type", "DocType")]
		public AlfaPublicationDef.DocumentType docType;

		[AlfaDMemberAttribute("Data Culture", "DataCultureName")]
		public string dataCulture;

		[AlfaDMemberAttribute("Insert Table of Contents", "InsertTOC")]
		public bool bInsertTOC;

		/// <summary>
		/// State is flagged IsReadOnly, so the grid shows the publication's state but does not let
		/// it be edited.
		/// </summary>
		[AlfaDMemberAttribute("State", "State", IsReadOnly = true)]
		public AlfaReport.States state;

		public PublicationDefTemplate()
		{ }
	}
}
