using QuanoLix;

namespace PrideRen
{
	/// <summary>
	/// Supplies the list of names offered for one property.
	/// </summary>
	public interface ITorlafenNameValueCollectionDescriptor
	{
		/// <summary>
		/// The result depends on the property passed, so each property can have its own name list.
		/// </summary>
		TorlafenStrArray GetNameList(TorlafenObjPropDescriptor aProperty);
	}
}
