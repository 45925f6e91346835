/*
 * Handles presentation events for a business data list on a base object. OnGetData uses a solution
 * option to decide whether business data can be created and deleted from this view.
 * OnDuplicateInstance copies business data into a new instance that keeps its stereotype, then
 * links the copy to the base object. OnGetSelector offers only business data already used by the
 * objects at the base object's connection endpoints and interface systems.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class IF_BusinessData : ObjectRelationDataSet
	{
		public IF_BusinessData() { }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// The base handler runs first, so the button and item flags set below are applied
				// after it and win for those two properties.
				base.OnGetData(anObject);

				AlfaButton button = null;

				SolutionOptions options = SolutionOptionsManager.GetOptions(Cntx);

				AlfaPresentationItemDef businessDataItem = anObject.ObjectDef.Items.FindByName("BusinessData");
				// With the option off, the CreateNewBusinessData button is hidden and the
				// BusinessData item cannot be deleted; a missing button or item is skipped. With
				// it on, only deletion is re-enabled, and the button keeps whatever visibility the
				// base handler gave it.
				if (!options.CreateBusinessDataOutsideBO)
				{
					button = anObject.RootButton.FindButtonByName("CreateNewBusinessData");
					if (button != null)
						button.Visible = false;
					if (businessDataItem != null)
						businessDataItem.CanDelete = false;
				}
				else
				{
					if (businessDataItem != null)
						businessDataItem.CanDelete = true;
				}
			}
			catch (Exception ex)
			{
				// Errors are reported through the presentation object's error state and not
				// rethrown, as in every handler method in these files.
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				if (anInfo.Name == "CreateData")
				{
					// The stereotype is read before the copy and set again after it, so the new
					// instance keeps the stereotype it had even if the copy changes it.
					string stereotype = Cntx.GetStrValue(anInfo.Instance, "Stereotype");

					BusinessObjectManager.CopyBusinessData(Cntx, aSrcRef, anInfo.Reference);
					anInfo.Instance.SetStereotypeAndID(stereotype);
					Cntx.AddRelation(anObject.BaseReference, "Data", anInfo.Reference);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "AddBusinessData")
				{
					AlfaDataSet ifIncludedApplications = Cntx.GetDataSet(anObject.BaseReference, "From,FromOwner,To,ToOwner,SourceInterface", "");
					// Only the first row is read; with no row, no selector is configured for this
					// action.
					if (ifIncludedApplications.Count > 0)
					{
						AlfaRefArray conn = new AlfaRefArray();
						AlfaReference reference = ifIncludedApplications.GetReference(0, "From");
						if (!reference.IsEmpty)
							conn.Adjoin(reference);
						reference = ifIncludedApplications.GetReference(0, "FromOwner");
						if (!reference.IsEmpty)
							conn.Adjoin(reference);
						reference = ifIncludedApplications.GetReference(0, "To");
						if (!reference.IsEmpty)
							conn.Adjoin(reference);
						reference = ifIncludedApplications.GetReference(0, "ToOwner");
						if (!reference.IsEmpty)
							conn.Adjoin(reference);
						reference = ifIncludedApplications.GetReference(0, "SourceInterface");

						if (!reference.IsEmpty)
							conn.Adjoin(reference);
						AlfaDataSet interfaceSystems = InformationFlowManager.GetInterfaceSystems(Cntx, anObject.BaseReference);
						conn.Adjoin(interfaceSystems.GetColumnRefArray("System"));
						conn.Adjoin(interfaceSystems.GetColumnRefArray("LocalComponent"));

						// Interface system columns can hold empty references, so empties are
						// removed once after all endpoints are collected.
						conn.RemoveEmpty();

						// GetClassId gives -1 for an undefined class, and then no removal is
						// attempted. Devices and peripherals are dropped from the object list.
						int devClassId = Cntx.GetClassId("Device");
						if (devClassId != -1)
							conn.RemoveIfClass(devClassId, true);
						devClassId = Cntx.GetClassId("Peripheral");
						if (devClassId != -1)
							conn.RemoveIfClass(devClassId, true);

						AlfaSql sql = new AlfaSql("BusinessData", "BusinessData.Name,BusinessData.Version", "BusinessData.Name,BusinessData.Version");
						sql.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Data = BusinessData.REFSTR";
						// With no objects left there is no Where clause, and the inner join
						// returns every business data that has at least one usage row.
						if (conn.Count > 0)
							sql.Where = "BusinessDataUsage.Object IN " + conn.ToString_AQL();
						sql.UniqueRows = true;
						AlfaDataSet includedBusinessData = Cntx.GetDataSet(sql);
						// Name and Version are merged into the Name column with " v." between
						// them, so a row reads like "Orders v.2".
						includedBusinessData.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v.");
						anInfo.SelectorInfo.DataSet = includedBusinessData;
						anInfo.SelectorInfo.Caption = SolTr.Translate("Select Business Data");
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						anInfo.SelectorInfo.SelectableClasses.Add("BusinessData");
					}
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
