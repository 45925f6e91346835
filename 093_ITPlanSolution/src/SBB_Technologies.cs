/*
 * Shows the technologies linked to the base object through its Technologies relation as a tree
 * grouped by class, and adds or removes those relations. OnGetData clears the grid first, so with
 * no technologies it stays null. Otherwise each class gets a category row holding child rows with
 * name and version, start date and end date.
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
	public class SBB_Technologies : AlfaExecutable
	{
		public SBB_Technologies ()
			: base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;
				AlfaRefArray refs = Cntx.GetRefArrayValue(anObject.BaseReference, "Technologies");
				if(refs.Count == 0)
					return;
				
				AlfaDataSet resDs = Cntx.CreateDataSet();
				resDs.AddColumn("Name", AlfaValueType.String, true);
				resDs.AddColumn("StartDate", AlfaValueType.Time, true);
				resDs.AddColumn("EndDate", AlfaValueType.Time, true);
				
				AlfaDataSetRowInfo categoryInfo = DSStyle.GetCategoryInfo(resDs);

				AlfaStrArray sa = new AlfaStrArray();
				// Class names of all linked technologies are collected and sorted so categories
				// appear alphabetically.
				for(int i=0; i<refs.Count; i++)
					sa.Adjoin(Cntx.GetClassName(refs[i]));
				sa.Sort();
				
				for(int i=0; i<sa.Count; i++)
				{
					AlfaClass cls = Cntx.FindClassByName(sa[i]);
					// Each pass starts from a fresh copy of all references and filters it by the
					// current class id.
					AlfaRefArray clsRefs = new AlfaRefArray(refs);
					clsRefs.RemoveIfClass(cls.Id, false);
					
					// A category row is added only when references remain after filtering.
					if(clsRefs.Count > 0)
					{
						AlfaDataSet ds = Cntx.GetDataSet(clsRefs, "Name,Version,StartDate,EndDate,Description", "Name,Version,StartDate,EndDate");
						// Name and Version are merged into the Name column with " v." between
						// them.
						ds.JoinColumns("Name,Version", "Name", " v.");
						
						AlfaDataSetRow row = resDs.AddEmptyRow();
						row.RowInfo = categoryInfo;
						// The row just added is the last one, so Count - 1 addresses the category
						// row.
						resDs.PutValue(resDs.Count - 1, "Name", Tr.TranslateMM(cls.Caption));
						row.AddRows(ds.Rows);
					}
				}
				// Turning on tree mode makes the child rows nest under their category row, and all
				// of them are expanded.
				resDs.IsTree = true;
				resDs.ExpandAllRows();
				
				resDs.Info = new AlfaDataSetInfo();
				resDs.Info.CreateColInfo(SolTr.Translate("Name"), resDs.GetColIndex("Name"));
				resDs.Info.CreateColInfo(SolTr.Translate("Start Date"), resDs.GetColIndex("StartDate"));
				resDs.Info.CreateColInfo(SolTr.Translate("End Date"), resDs.GetColIndex("EndDate"));
				
				((PageableDataSetBasedPO)anObject).DataSet = resDs;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Adds a relation for every reference in the action's block.
				Cntx.AddRelations(anObject.BaseReference, "Technologies", anInfo.RefBlock);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Removes only the relation to the single selected reference.
				Cntx.RemoveRelation(anObject.BaseReference, "Technologies", anInfo.Reference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
	}
}
