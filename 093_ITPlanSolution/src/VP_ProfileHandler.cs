/*
 * Controls two assignment buttons on an object profile and, when one of them is used, moves the
 * explorer to the object. The buttons are shown or hidden on the first data load, depending on
 * whether the TechnopediaManager is active; when it is active, the profile's base reference is
 * also stored in the SubstituteBaseObject global. The assignment actions build a reference path
 * from the object's Category and that category's BelongsTo parent, then navigate the presentation
 * explorer to it.
 */
using System;

using QuanoLix;
using AlfaCore;
using ITPlanSolution;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class VP_ProfileHandler : ObjectProfileHandler_30
	{
		private TechnopediaManager tpMngr = null;
		public VP_ProfileHandler() { }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetProfileData(AlfaPresentationProfile anObject)
		{
			base.OnGetProfileData(anObject);
			// tpMngr also acts as a first-call flag, so button visibility is set only once per
			// handler instance.
			if (tpMngr == null)
			{
				tpMngr = new TechnopediaManager(Cntx);
				EnableButtons(anObject, tpMngr.IsActive);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string name = anInfo.Name;
				if (name == "AssignToTechnopedia_HW" || name == "AssignToTechnopedia")
				{
					string path = "";

					AlfaReference psRef = Cntx.GetRefValue(anObject.BaseReference, "Category");
					// With no Category the path stays empty and no navigation happens.
					if (!psRef.IsEmpty)
					{
						AlfaReference cpRef = Cntx.GetRefValue(psRef, "BelongsTo");
						if (!cpRef.IsEmpty)
						{
							path = ExplorerPathHelper.GetRefPath(System.Linq.Enumerable.Select(new AlfaReference[] { cpRef, psRef, anObject.BaseReference }, r => r.ToRefString()));
						}
						else
						{
							path = ExplorerPathHelper.GetRefPath(System.Linq.Enumerable.Select(new AlfaReference[] { psRef, anObject.BaseReference }, r => r.ToRefString()));
						}
						AlfaPresentationExplorer exp = anObject.View.Explorer as AlfaPresentationExplorer;
						if (exp != null)
						{
							exp.NavigateToNodeByRefPath(path);
						}
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		internal static void EnableButtons(AlfaPresentationObject anObj, bool bIsActive)
		{
			AlfaButton btnApp = anObj.FindButtonByName("AssignToTechnopedia");
			AlfaButton btnHw = anObj.FindButtonByName("AssignToTechnopedia_HW");
			if (btnApp != null || btnHw != null)
			{
				if(btnApp != null) btnApp.Visible = bIsActive;
				if(btnHw != null)btnHw.Visible = bIsActive;
				if(bIsActive) anObj.Globals["SubstituteBaseObject"] = anObj.BaseReference;
			}
		}
	}
}
