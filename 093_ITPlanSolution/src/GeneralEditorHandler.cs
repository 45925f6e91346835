using System;

using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.Rest;
using PrideRen;

namespace ITPlanSolution {
	//////////////@Handler.Code$1.Begin(cs) - DO NOT EDIT THIS LINE!
	/// <summary>Editor Handler</summary>
	//////////////@Handler.Code$1.End(cs) - DO NOT EDIT THIS LINE!
	[AlfaClass("EditorHandler")]
	public class GeneralEditorHandler : AlfaExecutable {
		
		public GeneralEditorHandler() {
		}
		
		//////////////@Handler.Code$2.Begin(cs) - DO NOT EDIT THIS LINE!
		/// <summary>On enter view</summary>
		//////////////@Handler.Code$2.End(cs) - DO NOT EDIT THIS LINE!
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView) {
		}
		
		//////////////@Handler.Code$3.Begin(cs) - DO NOT EDIT THIS LINE!
		/// <summary>On exit view</summary>
		//////////////@Handler.Code$3.End(cs) - DO NOT EDIT THIS LINE!
		[AlfaMethod("EditorHandler", "OnExitView")]
		public virtual void OnExitView(IAlfaView aView, bool bRes) 
		{
			if (bRes)
			{
				try
				{
					AlfaClass objClass = Cntx.ModelSource.FindClassById(aView.BaseReference.ClassId);
					if (objClass.Name!="InformationFlow" && objClass.Name!="BusinessProcess" && objClass.Name!="BusinessService")
					{
						CommonUtil.CheckKey(Cntx, aView.BaseReference, "Name");
					}
				}
				catch (Exception ex) 
				{
					aView.ErrorState.Set(ex, AppError.Ok);
				}
			}

		}
	}
}
