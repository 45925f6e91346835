/*
 * Declares the grid members of a task event template, a re-register interval and an OnExecute code
 * handler, and binds the descriptor to them by type name. The descriptor also keeps its own typed
 * reference to the template.
 */
using QuanoLix;
using PrideRen;
using AlfaCore.Events;
using System.Drawing.Design;
using AlfaCore;
using System.ComponentModel;

namespace ZendeLin
{
	public class AEMF_TaskEventDesignTemplate : AlfaCore.Events.EventDesignTemplate
	{
		[AlfaDMember("Reregister in Min", "ReregisterMin", EditInExpand = ExpandEditModes.All)]
		public int					min;

		[AlfaDMethod("EvenCodeHandler", "OnExecute", "Methods", Description = ".")]
		public void					OnExecute()
		{
		}
	}

	public class AEMF_TaskEventDescriptor : AlfaCore.Events.EventDesignDescriptor
	{
		private AEMF_TaskEventTemplate template;

		public AEMF_TaskEventDescriptor(IAlfaPropertyGrid aGrid, AEMF_TaskEventTemplate anObj)
		:base(aGrid, anObj, "Adif Task Event Template", "ZendeLin.AEMF_TaskEventDesignTemplate,ZendeLin", true, null)
		{
			template = anObj;
		}
	}
}
