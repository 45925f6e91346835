using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary> This class implements the handler of the requirement editor.
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class RequirementEditorHandler : AlfaExecutable
	{    		   
		/// <summary>
		/// Editor handler for requirements. The view hooks are registered but do nothing.
		/// </summary>
		public RequirementEditorHandler()
			: base()
		{
		}
        
     		
		#region View handling  
		    
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
		}
        
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
		}
		#endregion
	}
}
