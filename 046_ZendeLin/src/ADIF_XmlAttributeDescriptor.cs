namespace ZendeLin;

/// <summary>
/// Descriptor for ADIF_XmlAttribute class.
/// </summary>
public class ADIF_XmlAttributeDescriptor : AlfaObjDescriptor
{
	/// <summary>
	/// Constructs ADIF_XmlAttribute descriptor instance.
	/// </summary>
	/// <param name="aGrid">theGrid</param>
	/// <param name="anObject">a ADIF_XmlAttribute instance</param>
	/// <param name="aParentAttr">the parent ADIF_Attribute instance</param>
	/// <param name="aParent">the parent ADIF_Entry instance</param>
	public ADIF_XmlAttributeDescriptor(IAlfaPropertyGrid aGrid, ADIF_XmlAttribute anObject,
			ADIF_Attribute aParentAttr, ADIF_Entry aParent)
		: base(aGrid, anObject, "ADIF Xml Attribute Description",
		"ZendeLin.ADIF_XmlAttributeTemplate,ZendeLin", false, aParent)
	{
		// The descriptor's base is given the parent entry, not the attribute, so the attribute is
		// kept here.
		parentAttr = aParentAttr;
	}

	#region private data members

	/// <summary>
	/// Set only in the constructor.
	/// </summary>
	private readonly ADIF_Attribute? parentAttr;

	#endregion private data members
}
