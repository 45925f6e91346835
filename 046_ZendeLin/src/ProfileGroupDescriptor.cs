using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of a property group of an object profile: the grid shows the members of
	/// ProfileGroupTemplate; the object view is the design-light information.
	/// </summary>
	public class ProfileGroupDescriptor : AlfaObjDescriptor
	{
		public ProfileGroupDescriptor(IAlfaPropertyGrid aGrid, ProfileGroupDef aGroup, AlfaObjectViewDef anObjectView)
			: base(aGrid, aGroup, "Briritor Profile Group", "ZendeLin.ProfileGroupTemplate,ZendeLin", false, anObjectView)
		{
		}
	}
}
