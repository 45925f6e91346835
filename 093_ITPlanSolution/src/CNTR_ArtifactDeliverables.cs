/*
 * Lists the contract deliverables attached to one architecture element and adds duplicate and
 * navigate hooks for that list. OnGetData runs two queries. The first gets deliverables whose
 * Contract points straight at a contract. The second gets deliverables tied to a contract item,
 * joined through the item to its contract. The results are merged into one data set with contract,
 * item and deliverable columns. OnDuplicateInstance and OnBeforeNavigate both work from the
 * deliverable's Contract link.
 */
using System;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CNTR_ArtifactDeliverables : ObjectRelationDataSet
    {
		public CNTR_ArtifactDeliverables() : base()
		{
		}

		#region PresentationObject Functions

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition(anObject);

				// Each list holds the class's shown properties prefixed with the class name. For
				// example, shown properties "Name,Status" become "Contract.Name" and
				// "Contract.Status", so the caption loop below can split each column into class
				// and property.
				AlfaStrArray colsContract = new AlfaStrArray(vx.GetClassShowProps("Contract"), ',');
				colsContract.AddPrefix("Contract.");

				AlfaStrArray colsContractItems = new AlfaStrArray(vx.GetClassShowProps("ContractItem"), ',');
				colsContractItems.AddPrefix("ContractItem.");

				AlfaStrArray colsContractDeliverables = new AlfaStrArray(vx.GetClassShowProps("ContractDeliverable"), ',');
				colsContractDeliverables.AddPrefix("ContractDeliverable.");

				// If any of the three classes shows no properties, the handler returns without
				// assigning a data set.
				if (colsContract.Count == 0 || colsContractItems.Count == 0 || colsContractDeliverables.Count == 0)
					return;

				AlfaClass contractDeliverableClass = Cntx.FindClassByName("ContractDeliverable");
				if (contractDeliverableClass == null)
					return;

				// The first query has only contract and deliverable columns, because these
				// deliverables link straight to a contract and have no item.
				AlfaStrArray cols = new AlfaStrArray(colsContract);
				cols.Add(colsContractDeliverables);
				AlfaSql sql = new AlfaSql("ContractDeliverable", cols.ToCommaString(), cols.ToCommaString());
				sql.Join = "INNERJOIN Contract ON ContractDeliverable.Contract = Contract.REFSTR";
				sql.Where = "ContractDeliverable.ArchitectureElement = '" + anObject.BaseReference + "'";
				AlfaDataSet dataSet = Cntx.GetDataSet(sql);

				// The item columns are inserted before the first deliverable column so this data
				// set lines up with the second query. With columns Contract.Name, Contract.Status,
				// ContractDeliverable.Name, the start index is 2 and ContractItem.Name goes to
				// index 2.
				int colStartIndex = dataSet.GetColIndex(colsContractDeliverables[0]);

				// Contract Item
				for (int i = 0; i < colsContractItems.Count; i++)
				{
					cols = new AlfaStrArray(colsContractItems[i], '.');
					// Each column name is split at the dot and its class is looked up so the
					// inserted column gets that property's type.
					contractDeliverableClass = Cntx.FindClassByName(cols[0]);
					AlfaProperty prop = contractDeliverableClass.GetProperty(cols[1]);
					dataSet.InsertColumn(colStartIndex + i, (string)colsContractItems[i], prop.Type, false);
				}

				cols = new AlfaStrArray(colsContract);
				cols.Add(colsContractItems);
				cols.Add(colsContractDeliverables);
				sql = new AlfaSql("ContractDeliverable", cols.ToCommaString(), cols.ToCommaString());
				// This query keeps only deliverables whose Contract reference is a contract item,
				// then reaches the owning contract through the item.
				sql.Join = "INNERJOIN ContractItem ON ContractDeliverable.Contract = ContractItem.REFSTR\r\n" +
					"INNERJOIN Contract ON ContractItem.Contract = Contract.REFSTR";
				sql.Where = "ContractDeliverable.ArchitectureElement = '" + anObject.BaseReference + "'";
				AlfaDataSet ds = Cntx.GetDataSet(sql);

				dataSet.AddDataSet(ds, false);
				// Every column becomes a sort key, in column order, so contract values sort first.
				dataSet.SortColumns.Set(dataSet.Columns);

				// ---- FIX COLUMN INFO ----
				dataSet.Info = new AlfaDataSetInfo();
				dataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
				for (int i = 0; i < dataSet.Columns.Count; i++)
				{
					AlfaStrArray splitName = new AlfaStrArray(dataSet.Columns[i], '.');
					if (splitName.Count == 2)
					{
						AlfaClass cls = Cntx.FindClassByName(splitName[0]);
						AlfaProperty prop = cls.GetProperty(splitName[1]);
						// The header has two lines: the translated class caption, then the
						// property caption.
						dataSet.Info.CreateColInfo(Tr.TranslateMM(cls.Caption) + "\r\n" + Cntx.GetPropertyCaption(cls, prop, true),
							i, AlfaDataSet.GetDataSetColDefaultWidth(prop));
					}
				}

				((PageableDataSetBasedPO)anObject).DataSet = dataSet;
			}
			catch (Exception e)
			{
				anObject.CaptionBarException = e;
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				// The new deliverable is linked to the reference passed as aSrcRef and to the
				// element this view shows.
				anInfo.Instance.PutValue("Contract", aSrcRef);
				anInfo.Instance.PutValue("ArchitectureElement", anObject.BaseReference);
			}
			catch (Exception exception)
			{
				anObject.ErrorState.Set(exception, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Navigating from a row opens whatever the deliverable's Contract property points
				// to, not the deliverable itself.
				AlfaReference contractRef = Cntx.GetRefValue(anInfo.Reference, "Contract");
				anInfo.Reference = contractRef;
			}
			catch (Exception exception)
			{
				anObject.ErrorState.Set(exception, AppError.Error);
			}
		}

		#endregion PresentationObject Functions
	}
}
