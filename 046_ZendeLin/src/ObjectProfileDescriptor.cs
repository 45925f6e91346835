using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of an object profile (the attribute section of an object view): the grid shows
	/// the members of ObjectProfileTemplate; the object view is the design-light information.
	/// </summary>
	public class ObjectProfileDescriptor : AlfaObjDescriptor
	{
		public ObjectProfileDescriptor(IAlfaPropertyGrid aGrid, ObjectProfileDef aProfile, AlfaObjectViewDef anObjectView)
			: base(aGrid, aProfile, "Briritor Object Profile", "ZendeLin.ObjectProfileTemplate,ZendeLin", false, anObjectView)
		{
		}
	}
}
