/*
 * Manages cost centres and their allocation objects; each allocation object links one cost centre
 * to one object with a percentage. CreateCCAllocationDataSet puts the stored percentages in
 * DBAllocation and the effective ones in Allocation. SynchronizeEqualAllocationObjects compares
 * these two columns before it writes anything back. CreateCCAllocationPresentationDataSet builds a
 * display dataset on top of it, with object names resolved, and keeps the source dataset in Tag.
 * The remaining methods create, delete or rewrite allocation objects, or list the cost centres of
 * one object.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	public class CostCentreManager
	{
		protected IAlfaContext cntx;

		public CostCentreManager(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		public void CreateCostCentre(AlfaReference aCostCentreRef, AlfaReference aCostCentreType)
		{
			// Call this right after a new cost centre has been created.

			if (!aCostCentreType.IsEmpty)
			{
				// The cost centre gets the type relation, plus one CostTypes relation for each
				// cost type of that type. An empty type skips both.
				cntx.AddRelation(aCostCentreRef, SolDef.CostCentreType, aCostCentreType);

				AlfaRefArray refArr = cntx.GetRefArrayValue(aCostCentreType, SolDef.CostTypes);

				for (int i = 0; i < refArr.Count; i++)
				{
					cntx.AddRelation(aCostCentreRef, SolDef.CostTypes, refArr[i]);
				}
			}
			// The dates are set even when no type is given: from today to the same day three years
			// later.
			cntx.PutValue(aCostCentreRef, SolDef.StartDate, DateTime.Today);
			cntx.PutValue(aCostCentreRef, SolDef.EndDate, DateTime.Today.AddYears(3));
		}

		public AlfaReference CreateCCAllocationObject(AlfaReference aCostCentre, AlfaReference anObjRef)
		{
			AlfaInstance instCCA = cntx.CreateInstance(SolDef.CostCentreAllocation);
			cntx.AddRelation(instCCA.Reference, SolDef.CostCentre, aCostCentre);
			cntx.AddRelation(instCCA.Reference, SolDef.Object, anObjRef);

			return instCCA.Reference;
		}

		public void DeleteCCAllocationObject(AlfaReference ccaRef)
		{
			cntx.DeleteInstance(ccaRef);
		}

		public AlfaDataSet CreateObjectCostCentresDataSet(AlfaReference anObjRef)
		{
			AlfaSql dbSql = new AlfaSql(SolDef.CostCentreAllocation,
				"CostCentre.Name,CostCentre.ERPCostCentreID,CostCentre.ERPInstanceID,CostCentreAllocation.CostCentre",
				"CostCentre.Name");

			dbSql.Join = "INNERJOIN CostCentre ON CostCentreAllocation.CostCentre = CostCentre.RefStr";

			// Selects the allocations whose Object matches, joined to their cost centre for its
			// name and ERP IDs, and ordered by cost centre name.
			dbSql.Where = "CostCentreAllocation.Object Contains " + anObjRef.ToSqlString();

			//lets create ds that contains Name, ERPCostCentreID and ERPInstanceID columns

			AlfaDataSet ds = cntx.GetDataSet(dbSql);

			ds.RenameColumn("CostCentre.Name", SolDef.Name); //Name of CostCentre
			ds.RenameColumn("CostCentre.ERPCostCentreID", SolDef.ERPCostCentreID); //Init column contains ERP Cost Centre ID
			ds.RenameColumn("CostCentre.ERPInstanceID", SolDef.ERPInstanceID); //Init column contains ERP Instance ID
			ds.RenameColumn("CostCentreAllocation.CostCentre", SolDef.CCA); //Init column contains Cost Centre reference

			//In this ctx CostCentre should be put instead of CostCentreAllocation
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference ccaRef = ds[i].Reference; //Cost Centre Allocation reference
				AlfaReference repRef = ds.GetReference(i, SolDef.CCA); //CCA is actually CostCentre reference

				// After the swap, each row's Reference is the cost centre and the CCA column holds
				// the allocation object. A row read as (allocation A, CCA = centre C) becomes (C,
				// CCA = A), so callers select cost centres and can still reach the allocation.
				ds[i].Reference = repRef;
				ds.SetValue(i, SolDef.CCA, ccaRef);
			}

			// Only Name and the two ERP ID columns get column info with translated captions.
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(SolTr.Translate(SolDef.Name), ds.GetColIndex(SolDef.Name));

			ds.Info.CreateColInfo(SolTr.Translate("ERP Cost Center ID"), ds.GetColIndex(SolDef.ERPCostCentreID));

			ds.Info.CreateColInfo(SolTr.Translate("ERP Instance ID"), ds.GetColIndex(SolDef.ERPInstanceID));

			return ds;
		}

		public AlfaDataSet CreateCCAllocationDataSet(AlfaReference aCostCentre)
		{
			AlfaSql dbSql = new AlfaSql(SolDef.CostCentreAllocation, SolDef.Object + "," + SolDef.Allocation, "");

			string where = SolDef.CostCentre + " Contains " + aCostCentre.ToSqlString();
			dbSql.Where = where;

			AlfaDataSet ds = cntx.GetDataSet(dbSql);
			// The stored value is kept as DBAllocation. A new Allocation column holds the
			// effective value, which SynchronizeEqualAllocationObjects compares against it later.
			ds.RenameColumn(SolDef.Allocation, SolDef.DBAllocation);
			ds.AddColumn(SolDef.Allocation, AlfaValueType.Real, false);

			// With equal allocation, each row gets 100 divided by the row count, so 3 objects get
			// 33.333... each. With no rows, nothing is set.
			if (cntx.GetBoolValue(aCostCentre, SolDef.EqualAllocation))
			{
				double allocation = 0;

				if (ds.Count > 0)
				{
					allocation = 100.0 / ds.Count;
				}

				for (int i = 0; i < ds.Count; i++)
				{
					ds.SetValue(i, SolDef.Allocation, allocation);
				}
			}
			else
			{
				// Otherwise Allocation is the stored value, unchanged.
				for (int i = 0; i < ds.Count; i++)
				{
					AlfaValue dbAllocation = ds.GetValue(i, SolDef.DBAllocation);
					ds.SetValue(i, SolDef.Allocation, dbAllocation);
				}
			}

			return ds;
		}

		public void UpdateEqualAllocationObjects(AlfaRefArray ccaRefs)
		{
			if (ccaRefs.Count == 0)
			{
				return;
			}

			AlfaInstRefArray ccaArr = new AlfaInstRefArray(ccaRefs);

			cntx.ModelSource.GetInstancesForUpdate(ccaArr);
			// References left without an instance after loading are removed before the share is
			// computed. Four references with one missing give 33.333... to each of the remaining
			// three.
			ccaArr.RemoveNullInstances();

			double allocation = 0;

			if (ccaArr.Count > 0)
			{
				allocation = 100.0 / ccaArr.Count;
			}

			AlfaInstance instCCA;
			for (int i = 0; i < ccaArr.Count; i++)
			{
				instCCA = ccaArr[i].Instance;

				instCCA.PutValue(SolDef.Allocation, allocation);
			}
		}

		public void SynchronizeEqualAllocationObjects(AlfaDataSet dsCCA)
		{
			bool bSynchNeeded = false;
			// An exact double comparison looks for any row whose effective Allocation differs from
			// DBAllocation. If no row differs, nothing is written.
			for (int i = 0; i < dsCCA.Count; i++)
			{
				double rowAllocation = dsCCA.GetReal(i, SolDef.Allocation);
				double dbAllocation = dsCCA.GetReal(i, SolDef.DBAllocation);

				if (rowAllocation != dbAllocation)
				{
					bSynchNeeded = true;
					break;
				}
			}

			if (!bSynchNeeded)
			{
				return;
			}

			AlfaReference ccaRef;
			double allocation;
			bool bRes = false;

			cntx.StartTransaction();
			try
			{
				// Once any row differs, every row is rewritten, not only the changed ones. Each
				// row gets its own update, keyed by the row's allocation object reference.
				for (int i = 0; i < dsCCA.Count; i++)
				{
					ccaRef = dsCCA[i].Reference;
					allocation = dsCCA.GetReal(i, SolDef.Allocation);

					AlfaObjectUpdateSql dbSql = new AlfaObjectUpdateSql(SolDef.CostCentreAllocation, ccaRef);

					dbSql.Update = SolDef.Allocation + " = " + AlfaSql.GetRealNumberSql(allocation);
					cntx.ModelSource.ExecuteCommandSql(dbSql);
				}

				// bRes becomes true only after all updates have run, so an exception passes false
				// to EndTransaction.
				bRes = true;
			}
			finally
			{
				cntx.EndTransaction(bRes);
			}
		}

		public AlfaDataSet CreateCCAllocationPresentationDataSet(AlfaReference aCostCentre)
		{
			AlfaDataSet ds = CreateCCAllocationDataSet(aCostCentre);

			AlfaRefArray objRefs = ds.GetColumnRefArray(SolDef.Object);
			AlfaRefImageArray objImages = new AlfaRefImageArray();
			AlfaRefImageArray imgTemp = null;

			// Objects are named in groups: projects by Name and Stereotype, deployments and
			// networks by Name, and any others by Name and Version. Each resolved group is removed
			// from objRefs, so later queries cover only what is left.
			int clId = cntx.GetClassId(SolDef.Project);
			AlfaRefArray refArr = objRefs.GetArrayIfClass(clId, true);

			if (refArr.Count > 0)
			{
				AlfaSelectSql dbSql = new AlfaSelectSql(SolDef.Project, refArr, SolDef.Name + "," + SolDef.Stereotype, SolDef.Name);

				// The project query assigns objImages outright, and later groups are appended to
				// it.
				objImages = cntx.GetDataSet(dbSql).GetRefImages();
				objRefs.RemoveIfClass(clId, true);
			}

			clId = cntx.GetClassId(SolDef.Deployment);
			refArr = objRefs.GetArrayIfClass(clId, true);

			if (refArr.Count > 0)
			{
				AlfaSelectSql dbSql = new AlfaSelectSql(SolDef.Deployment, refArr, SolDef.Name, SolDef.Name);

				imgTemp = cntx.GetDataSet(dbSql).GetRefImages();
				objImages.Add(imgTemp);
				objRefs.RemoveIfClass(clId, true);
			}

			clId = cntx.GetClassId(SolDef.Network);
			refArr = objRefs.GetArrayIfClass(clId, true);

			if (refArr.Count > 0)
			{
				AlfaSelectSql dbSql = new AlfaSelectSql(SolDef.Network, refArr, SolDef.Name, SolDef.Name);

				imgTemp = cntx.GetDataSet(dbSql).GetRefImages();
				objImages.Add(imgTemp);
				objRefs.RemoveIfClass(clId, true);
			}

			if (objRefs.Count > 0)
			{
				imgTemp = cntx.GetDataSet(objRefs, SolDef.Name + "," + SolDef.Version, SolDef.Name + "," + SolDef.Version).GetRefImages();
				objImages.Add(imgTemp);
				objRefs.RemoveIfClass(clId, true);
			}

			string strAllocationCaption = cntx.GetPropertyCaption(SolDef.CostCentreAllocation, SolDef.Allocation, false);

			// create new ds as presentation
			AlfaDataSet dsNew = cntx.CreateDataSet("", "");

			dsNew.AddColumn(SolDef.Name, AlfaValueType.Text, true);
			dsNew.AddColumn(SolDef.Type, AlfaValueType.Text, false);
			dsNew.AddColumn(SolDef.Allocation, AlfaValueType.Real, false);
			dsNew.AddColumn(SolDef.CCA, AlfaValueType.Reference, false);

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow rowNew = dsNew.AddEmptyRow();
				AlfaReference objRef = ds.GetReference(i, SolDef.Object);
				double allocation = ds.GetReal(i, SolDef.Allocation);
				int iIndex = objImages.IndexOf(objRef);
				// An object that cannot be resolved shows a translated placeholder and an empty
				// type, and keeps the allocation object as its row Reference. A resolved object
				// takes its own reference and image, and its translated class caption as the type.
				string objName = SolTr.Translate("Unknown object");
				rowNew.Reference = ds[i].Reference;
				string strType = "";

				if (iIndex != -1)
				{
					objName = objImages[iIndex].Image;
					rowNew.Reference = objImages[iIndex].Reference;

					string strClassName = cntx.GetClassName(rowNew.Reference);

					if (strClassName != "")
					{
						strType = CommonUtil.GetClassTrCaption(cntx, strClassName);
					}
				}

				// Values go to the row just added, which is always the last one.
				dsNew.SetValue(dsNew.Count - 1, SolDef.Name, objName);
				dsNew.SetValue(dsNew.Count - 1, SolDef.Type, strType);
				dsNew.SetValue(dsNew.Count - 1, SolDef.Allocation, allocation);
				// CCA stores the allocation object's reference as a string. UpdateCCAllocation
				// reads it back to choose which object to update.
				dsNew.SetValue(dsNew.Count - 1, SolDef.CCA, ds[i].Reference.ToString());
			}

			dsNew.Info = new AlfaDataSetInfo();
			// Name, Type and Allocation get widths of 80, 30 and 10, and CCA gets no column info.
			// The allocation caption falls back to fixed English text when the property has no
			// caption.
			dsNew.Info.CreateColInfo(SolTr.Translate(SolDef.Name), 0, 80);
			dsNew.Info.CreateColInfo(SolTr.Translate(SolDef.Type), 1, 30);
			dsNew.Info.CreateColInfo(!string.IsNullOrWhiteSpace(strAllocationCaption)
				? Tr.TranslateMM(strAllocationCaption)
				: "Cost Allocation Percentage",
				2, 10);

			// Tag keeps the source dataset, with its Object, DBAllocation and Allocation columns
			// and its allocation-object row references.
			dsNew.Tag = ds;

			return dsNew;
		}

		/// <summary>
		/// Writes each row's Allocation to the allocation object named in its CCA column, one
		/// update per row. It uses no transaction and does not check whether anything changed.
		/// </summary>
		public void UpdateCCAllocation(AlfaDataSet ds)
		{
			if (ds.Count == 0)
			{
				return;
			}

			AlfaReference ccaObjRef;
			AlfaValue oldAllocation;

			for (int i = 0; i < ds.Count; i++)
			{
				oldAllocation = ds.GetValue(i, SolDef.Allocation);
				ccaObjRef = ds.GetReference(i, SolDef.CCA);

				AlfaObjectUpdateSql dbSql = new AlfaObjectUpdateSql(SolDef.CostCentreAllocation, ccaObjRef);

				dbSql.Update = SolDef.Allocation + " = " + oldAllocation.ToString();
				cntx.ModelSource.ExecuteCommandSql(dbSql);
			}
		}
	}
}
