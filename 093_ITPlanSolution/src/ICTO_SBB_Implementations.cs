/*
 * Builds a two-level tree of the system building blocks assigned to the base ICT object. Under
 * each block go the Application, Component and StandardPlatform instances whose SBB points at that
 * block. Both levels share one column layout, with block columns first and implementation columns
 * after, captioned under two header groups. The selector offers instances of the action's class
 * that belong to the base ICT object. The add and detach handlers set or remove the SBB relation
 * on the instance the action targets.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution 
{
	// This class calculates the dataset which is used in the list-sheet for the SBB assignment
	[AlfaClass("PresentationObjectHandler")]
	public class ICTO_SBB_Implementations : ObjectRelationDataSet
	{
		public ICTO_SBB_Implementations () : base()
		{
			bAllowClipboard = false;
		}

		#region Executable Methods


		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData (AlfaPresentationDataSet anObject)
		{
			try
			{
				anObject.DataSet = null;
				
				ReadDefinition (anObject);
				
				// Column names are class-qualified so the caption loop can later split each one at
				// the dot into a class and a property.
				AlfaStrArray classShowProps = new AlfaStrArray(vx.GetClassShowProps("SystemBuildingBlock"), ',');
				classShowProps.AddPrefix("SystemBuildingBlock.");
				
				AlfaSql sql = new AlfaSql("SystemBuildingBlock", classShowProps.ToCommaString(), classShowProps.ToCommaString());
				sql.SetVersion5();
				sql.Where = "SystemBuildingBlock.ICTObject = '" + anObject.BaseReference?.ToString() + "'";

				AlfaDataSet dsImplementations = Cntx.GetDataSet(sql);
					
				// There is no assignment
				if (AlfaDataSet.IsNullOrEmpty(dsImplementations))
					return;
				
				// Translate the stereotype for SBB
				CommonUtil.TranslateStereotype(Cntx, dsImplementations, "SystemBuildingBlock.Stereotype");

				string showProps = vx.GetClassShowProps("Application");

				// All classes which are a SBB
				AlfaStrArray arrClasses = new AlfaStrArray("Application,Component,StandardPlatform", ',');

				// colCount keeps only the block's own column count, taken before any
				// implementation columns are appended.
				int colCount = dsImplementations.Columns.Count;
				
				// Implementation columns are appended to the block table only once, from the first
				// sub-query (the Application one). All three sub-queries use the Application show
				// property list.
				bool bEnterColumns = true;
				
				for (int rowIdx = 0; rowIdx < dsImplementations.Count; rowIdx++)
				{
					AlfaReference sbbRef = dsImplementations[rowIdx].Reference;
					
					for (int classIdx = 0; classIdx < arrClasses.Count; classIdx++)
					{
						AlfaStrArray arrShowProps = new AlfaStrArray(showProps, ',');
						arrShowProps.AddPrefix(arrClasses[classIdx] + ".");

						sql = new AlfaSql(arrClasses[classIdx], arrShowProps.ToCommaString(), arrShowProps.ToCommaString());
						sql.SetVersion5();
						sql.Where = arrClasses[classIdx] + ".SBB = '" + sbbRef?.ToString() + "'";
						
						AlfaDataSet dataset1 = Cntx.GetDataSet(sql);
					
						CommonUtil.TranslateStereotype(Cntx, dataset1, arrClasses[classIdx] + ".Stereotype");
						
						if (bEnterColumns)
						{
							bEnterColumns = false;
							
							for (int colIdx = 0; colIdx < dataset1.Columns.Count; colIdx++)
							{
								AlfaValueType colType = dataset1.GetColumnType(colIdx);							
								dsImplementations.AddColumn(dataset1.Columns[colIdx], colType, false);
							}
						}
						
						// The block's columns are inserted in front of each child table so child
						// rows share the parent layout: block columns first, then implementation
						// columns.
						for (int colIdx = 0; colIdx < colCount; colIdx++)
						{
							AlfaValueType colType = dsImplementations.GetColumnType(colIdx);
							dataset1.InsertColumn(colIdx, dsImplementations.Columns[colIdx], colType, false);
						}				
						
						// The child rows become sub-rows of the current block row, which forms the
						// second tree level.
						dsImplementations[rowIdx].AddRows(dataset1.Rows);
					}					
				}
				
				if (AlfaDataSet.IsNullOrEmpty(dsImplementations))
					return;
					
				dsImplementations.SortColumns.Set(dsImplementations.Columns);
				dsImplementations.IsTree = true;
				dsImplementations.ExpandAllRows();
				
				dsImplementations.Info = new AlfaDataSetInfo();
				dsImplementations.Info.FixedColCount = vx.NumberOfFixedColumns;
				dsImplementations.Info.TreeLevel = 2;
				
				// Both header groups use index -1; the column infos created beneath them carry the
				// real column indexes.
				AlfaDataSetColInfo sbbColInfo = dsImplementations.Info.CreateColInfo(Tr.TranslateMM("Solution Building Block"), -1);
				AlfaDataSetColInfo implementationColInfo = dsImplementations.Info.CreateColInfo(Tr.TranslateMM("Application") + "/" + Tr.TranslateMM("Component") + "/" + Tr.TranslateMM("Standard Platorm"), -1);
				
				for (int colIdx = 0; colIdx < dsImplementations.Columns.Count; colIdx++)
				{
					AlfaStrArray arrColNames = new AlfaStrArray(dsImplementations.Columns[colIdx], '.');
					
					AlfaClass theClass = Cntx.FindClassByName(arrColNames[0]);
					AlfaProperty theProp = theClass.GetProperty(arrColNames[1]);
					
					int colWidth = AlfaDataSet.GetDataSetColDefaultWidth(theProp);

					// The class prefix chooses the group: a SystemBuildingBlock column goes under
					// the first header, and a column such as an Application one goes under the
					// second.
					if (theClass.Name.Equals("SystemBuildingBlock"))
						sbbColInfo.CreateColInfo(Cntx.GetPropertyCaption(theClass, theProp, true), colIdx, colWidth);
					else
						implementationColInfo.CreateColInfo(Cntx.GetPropertyCaption(theClass, theProp, true), colIdx, colWidth);
				}
				
				anObject.DataSet = dsImplementations;
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaRefArray selectedInstances = anObject.GetSelection();
				
				// Exactly one selected instance is required; when none or several are selected,
				// nothing is linked.
				if (selectedInstances.Count != 1)
				{
					return;
				}
				
				Cntx.AddRelation(anInfo.Reference, "SBB", selectedInstances[0]);
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance (AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference sbb = Cntx.GetRefValue(anInfo.Reference, "SBB");
		
				// An SBB link is removed only if one exists; an empty reference leaves the
				// instance unchanged.
				if (!sbb.IsEmpty)
					Cntx.RemoveRelation(anInfo.Reference, "SBB", sbb);
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string actionName = anInfo.Name;
				switch (actionName)
				{
					case "AddApplications":
					case "AddComponents":
					case "AddStandardPlatforms":

						// anInfo.ClassName decides which implementation class is offered; an
						// unknown class name returns without setting a selector.
						AlfaClass theClass = Cntx.FindClassByName(anInfo.ClassName);

						if (theClass == null)
							return;

						AlfaSql sql = new AlfaSql(anInfo.ClassName, "Name,Version", "Name,Version");
						sql.Where = "ICTObject = '" + anObject.BaseReference?.ToString() + "'";

						AlfaDataSet ds = Cntx.GetDataSet(sql);
						
						// no assignment
						if (AlfaDataSet.IsNullOrEmpty(ds))
						{
							throw new AlfaSolutionException(string.Format(SolTr.Translate("A solution building block implementation of the type {0} is not assigned to the ICT object."),
																			Tr.TranslateMM(theClass.Caption)));
						}
	
						anInfo.SelectorInfo.SelectableClasses.Add(theClass.Name);
						anInfo.SelectorInfo.DataSet = ds;
						
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						
						break;						
				}
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		#endregion
	}
}
