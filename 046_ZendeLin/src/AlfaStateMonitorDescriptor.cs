using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of State Monitor: the grid shows the members of AlfaStateMonitorTemplate.
	/// </summary>
	public class AlfaStateMonitorDescriptor : AlfaObjDescriptor
	{
		public AlfaStateMonitorDescriptor(IAlfaPropertyGrid aGrid, AlfaStateMonitorDef anObject)
			: base(aGrid, anObject, "Briritor State Monitor", "ZendeLin.AlfaStateMonitorTemplate,ZendeLin", false, anObject)
		{
		}
	}
}
