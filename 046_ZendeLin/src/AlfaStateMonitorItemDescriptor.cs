using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
	/// <summary>
	/// Descriptor of State Monitor Item: the grid shows the members of AlfaStateMonitorItemTemplate; the monitor is the design-light information.
	/// </summary>
	public class AlfaStateMonitorItemDescriptor : AlfaObjDescriptor
	{
		public AlfaStateMonitorItemDescriptor(IAlfaPropertyGrid aGrid, AlfaStateMonitorItemDef anObject, AlfaStateMonitorDef aMonitor)
			: base(aGrid, anObject, "Briritor State Monitor Item", "ZendeLin.AlfaStateMonitorItemTemplate,ZendeLin", false, aMonitor)
		{
		}
	}
}
