/*
 * Editor hooks for a component object. On exit, a new component is either filled from a base
 * component or given a default platform, and an existing one has a name or version change passed
 * on to ComponentManager. OnEnterView records the name and version so OnExitView can tell whether
 * either changed. OnGetICTObjects fills the ICT object picker.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class COM_SOL_EditorHandler : ArtifactEditorHandler
	{
		/// <summary>
		/// Name and version as they stood when the view opened. OnExitView compares against them
		/// for existing instances.
		/// </summary>
		private AlfaValue oldName;
		private string oldVersion = "";

		public COM_SOL_EditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			base.OnEnterView(aView);
			
			try {
				// remember old name and version for possible rename
				this.oldName = this.Cntx.GetValue(aView.BaseReference, "Name").GetCopy();
				this.oldVersion = this.Cntx.GetStrValue(aView.BaseReference, "Version");
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public virtual void OnGetICTObjects(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				
				// Get the current ICT Object
				AlfaReference objRef = this.Cntx.GetRefValue(aView.BaseReference, "ICTObject");
			
				// The choices are the as-is ICT objects for components of the instance's Project.
				AlfaRefArray ictArr = ArchitecturePlanManager.GetAsIsICTObjectsForComponents(this.Cntx, this.Cntx.GetRefValue(aView.BaseReference, "Project"));
				// adjoin needed to make sure the current object is included
				if (!objRef.IsEmpty)
					ictArr.Adjoin(objRef);
				
				// Builds a data set of the references using the Name attribute. A row is inserted
				// at position 0 ahead of them, and then the current ICT object is selected.
				AlfaDataSet ds = this.Cntx.GetDataSet(ictArr, "Name", "Name");
				ds.InsertRow(0);
				ds.Select(objRef, true);

				aCtrl.DataSet = ds;
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes)
				return;
			
			base.OnExitView(aView, bRes);
			if (aView.ErrorState.IsError)
				return;
			
			try {
				// A new instance is copied from its Base unless it is marked Deleted, and a new
				// instance without a Base gets a default platform instead. A new instance that has
				// a Base and is Deleted gets neither.
				if (this.Cntx.IsInstanceNew(aView.BaseReference)) {
					// in case this is a copy from an existing component
					AlfaReference fromComponent = this.Cntx.GetRefValue(aView.BaseReference, "Base");
					bool deleted = this.Cntx.GetBoolValue(aView.BaseReference, "Deleted");
					if (!fromComponent.IsEmpty) {
						// We have a base component, if not deleted copy stuff from base component to new one
						if (!deleted) {
							// The Updating flag chooses the copy routine: CopyUpdatingComponent
							// when set, CopyComponent otherwise.
							if (Cntx.GetBoolValue(aView.BaseReference, "Updating"))
								ArchitecturePlanManager.CopyUpdatingComponent(Cntx, fromComponent, aView.BaseReference, null);
							else
								ArchitecturePlanManager.CopyComponent(Cntx, fromComponent, aView.BaseReference);
						}
					} else
						// create initial platform
						PlatformManager.CreateDefaultPlatform(Cntx, aView.BaseReference);
				} else {
					AlfaValue newName = this.Cntx.GetValue(aView.BaseReference, "Name");
					string newVersion = Cntx.GetStrValue(aView.BaseReference, "Version");
					// For an existing instance, ChangeComponentName runs when either the Name
					// value or the Version string differs from the OnEnterView snapshot. For
					// example, a version changed from "1.0" to "2.0" with the same name still
					// triggers it.
					if (!AlfaTrValue.CompareValues(newName, this.oldName, null, null, false) || newVersion != oldVersion) {
						ComponentManager.ChangeComponentName(Cntx, aView.BaseReference);
					}
				}
			} catch (Exception ex) {
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
