/*
 * Design-script handler that creates an AEMF_AdifImportEventTemplate named for rescanning
 * application indicators, with no connection type and non-exclusive database access.
 */
using AlfaCore;
using AlfaCore.Events;
using ZendeLin;

namespace ITPlan.TEST_Handlers
{
    [AlfaClass("ScriptHandler")]
	public class TestEvents : AlfaExecutable
	{
        [AlfaMethod("ScriptHandler", "OnExecuteDesignScript")] 
        public void RescanIndicators(AlfaMMDesignHelper aHelper)
		{
			AEMF_AdifImportEventTemplate imp = new AEMF_AdifImportEventTemplate();
			imp.Name = "RescanIndicators for Applications";
			imp.ConnectionType = AEMF_EventTemplate.ConnectionTypes.None;
			imp.ExclusiveDbAccess = false;
		}
	}
}
