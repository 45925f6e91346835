/*
 * Design-menu script that replaces widget references inside widget reports and saves the report
 * manager only when something changed.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.Widget;
using ZendeLin;

namespace ITPlanMigration
{
	[AlfaClass("ScriptHandler")]
	public class WidgetManager_Migration : AlfaExecutable
	{
		[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
		public void UpdateWidgetXmlDef(AlfaMMDesignHelper aHelper)
		{
			bool hasChanged = AlfaWidgetManager.ReplaceWidgetRefsInWidgetReports(Cntx.ModelSource);
			if(hasChanged)
				Cntx.ModelSource.ReportManager.SaveIntoDatabase(true);
		}
	}
}
