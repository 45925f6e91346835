using AlfaCore;
using ZendeLin;
using System;
using System.Linq;

namespace ITPlan.Test
{
	[AlfaClass("ScriptHandler")]
	public class MetaModel : AlfaExecutable
	{
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void HelloWorldTest(AlfaMMDesignHelper aHelper)
		{

			var app = Cntx.FindClassByName("Application");

			aHelper.DesignManager.Tracer.WriteLogInfo($"Class {app.Name} has ID: {app.Id}, Caption: {app.Caption} and Parents {app.ParentNames}");
						
			// Loop through Own Properties and print them out
			aHelper.DesignManager.Tracer.WriteLogInfo($"Class {app.Name} has {app.Properties.Count} Own Properties:");
			// Properties holds only the properties declared on this class itself.
			foreach (var p in app.Properties.ToList<AlfaProperty>())
			{
				aHelper.DesignManager.Tracer.WriteLogInfo($"Own Property {p.Name} of type {p.Type}");
			}

			// Loop through Inherited Properties and print them out :
			aHelper.DesignManager.Tracer.WriteLogInfo($"Class {app.Name} has {app.GlobalProperties.Count-app.Properties.Count} Inherited Properties:");
			// GlobalProperties holds own and inherited properties together, so inherited ones are
			// those not found in Properties. For example, 10 global and 4 own properties give 6
			// inherited.
			foreach (var p in app.GlobalProperties.ToList<AlfaProperty>())
			{
                if (!app.Properties.Contains(p)) // if it is not in the list of own properties it is an inherited property
				{
					aHelper.DesignManager.Tracer.WriteLogInfo($"Inherited Property {p.Name} of type {p.Type}");
				}
			}
		}
	}
}
