/*
 * Lists the service contracts whose OrgaUnit contains the base object, with each contract's
 * template name inserted as the second column. New service contracts are created from a selected
 * source through ServiceContractManager when a duplicate action runs. Errors from either handler
 * go to the presentation object's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using ITPlanSolution;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ORG_ServiceContractsDataSet : AlfaExecutable
	{
		public ORG_ServiceContractsDataSet()
		{
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaSql sql = new AlfaSql("ServiceContract", "ID,Active,StartDate,Usage,FirstTimeUsage,EndDate,Template");
				sql.Where = "OrgaUnit CONTAINS " + anObject.BaseReference.ToSqlString();
				AlfaDataSet dataSet = Cntx.GetDataSet(sql);
				
				AlfaRefArray templRefs = dataSet.GetColumnRefArray("Template");
				// Contracts often share a template, so each template is read only once.
				templRefs.RemoveDuplications();
				AlfaDataSet templDs = Cntx.GetDataSet(templRefs, "Name","");
							
				// Inserting Name at position 1 shifts the queried columns right, so the captions
				// below use positions that already count it; only the first six columns get
				// captions.
				dataSet.InsertColumn(1, "Name", AlfaValueType.String, true);
				
				for(int i = 0; i < dataSet.Count; i++)
				{
					AlfaReference templRef = dataSet.GetReference(i, "Template");
					int index = templDs.Rows.IndexOf(templRef);
					// A contract whose template is not found keeps its Name cell unset.
					if(index != -1)
					{
						dataSet.SetValue(i, "Name", templDs.GetValue(index, "Name"));
					}
				}
				
				dataSet.Info = new AlfaDataSetInfo();
				dataSet.Info.CreateColInfo(SolTr.Translate("ID"), 0, 10);
				dataSet.Info.CreateColInfo(SolTr.Translate("Name"), 1, 10);
				dataSet.Info.CreateColInfo(SolTr.Translate("Active"), 2, 8);
				dataSet.Info.CreateColInfo(SolTr.Translate("Start Date"), 3, 10);
				dataSet.Info.CreateColInfo(SolTr.Translate("Usage"), 4, 10);
				dataSet.Info.CreateColInfo(SolTr.Translate("First Time Usage"), 5, 10);	
				
				dataSet.Sort();
				
				((PageableDataSetBasedPO)anObject).DataSet = dataSet;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// Passes the source reference, the organization unit and the action's reference to
				// the manager, which creates the contract.
				ServiceContractManager.CreateServiceContract(Cntx, aSrcRef, anObject.BaseReference, anInfo.Reference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
