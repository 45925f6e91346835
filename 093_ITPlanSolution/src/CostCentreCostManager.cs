/*
 * Builds cost datasets for single cost centres and for cost centre group trees, and moves monetary
 * values between cost centres, their allocation records and the objects those records point to.
 * Every read goes through a MonetaryManager, limited to the startYear and endYear fields when they
 * are not Int32.MinValue. Rows from separate reads are matched through Hashtables keyed by
 * CreateSemObjectCostHashKey or CreateCostHashKey strings. UpdateCCAValues splits a cost centre's
 * values onto its allocation records by percentage, using ReadCCAValues to find rows to update or
 * delete. The two AllocateCosts overloads then sum allocation record values per object and write
 * those sums onto the objects.
 */
using System;
using System.Drawing;
using AlfaCore;
using ZendeLin;
using System.Collections;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Builds on MonetaryObjectManager; the inherited mm supplies the monetary unit and default
	/// currency written into new values.
	/// </summary>
	public class CostCentreCostManager : MonetaryObjectManager
	{
		public CostCentreCostManager(IAlfaContext aCntx) : base(aCntx)
		{
			// Set in the constructor, so the flag is already on before any method of an instance
			// runs.
			bUnifyCurrency = true;
		}

		public AlfaDataSet CreateCostDataSet(AlfaReference aCCRef, bool bReadOnly,
											bool bAllCosts, AlfaReference aTotalCurrency)
		{
			// An empty read-write or read-only dataset is the result for an empty reference or a
			// cost centre without cost types.
			AlfaDataSet ldsO = CreateEmptyCostDataSet(bReadOnly, bAllCosts, false);
			if (aCCRef.IsEmpty)
			{
				return ldsO;
			}

			AlfaRefArray larMonTypes = cntx.GetRefArrayValue(aCCRef, "CostTypes");
			if (larMonTypes.Count == 0)
			{
				return ldsO;
			}

			MonetaryManager lmmg = new MonetaryManager(cntx);
			// The type configuration is built only from the cost centre's own CostTypes, so the
			// columns and type rows follow that list.
			MonetaryTypeConfig tnc = lmmg.GetMonetaryTypeConfig(larMonTypes, "");
			AlfaRefArray larCCs = new AlfaRefArray(aCCRef);
			// Delegates to the overload that takes several cost centres, passing a one-element
			// array.
			ldsO = CreateCostDataSet(larCCs, tnc, bReadOnly, bAllCosts, aTotalCurrency, false, false);
			return ldsO;
		}

		// The Groups which are referenced by the cost centre group structure
		// must all have the same CostCentreType.
		public AlfaDataSet CreateGroupHierarchyCostDataSet(AlfaReference aGroupRef, AlfaReference aCCType,
                                                           AlfaReference aTotalSumCurrency)
		{
			mm.SetDefaultCurrency(aTotalSumCurrency);

			// The dataset is always read-only and shows all costs, since the rows are aggregates
			// and not editable values.
			AlfaDataSet ldsO = CreateEmptyCostDataSet(true, true, false);
			ldsO.IsTree = true;

			AlfaDataTree ltm = new AlfaDataTree();
			// The tree follows ConsistsOf from each CostCentreGroup and loads only Name and
			// CostCentres for each node.
			ltm.AddClassEntry("CostCentreGroup", "ConsistsOf", "Name,CostCentres");
			cntx.GetDataTree(aGroupRef, ltm);
			AlfaDataTreeNodeArray ldtnaAll = ltm.GetAllNodes();

			// Int32.MinValue marks an unset year bound, so mm keeps its own range in that case.
			if (startYear != Int32.MinValue)
			{
				mm.StartYear = startYear;
			}
			if (endYear != Int32.MinValue)
			{
				mm.EndYear = endYear;				
			}

			AlfaDataSet ldsAllValues = null;
			Hashtable lhtRowOwnerToRow = new Hashtable();
			Hashtable lhtResultHash = new Hashtable();

			Font lfntStartFont = cntx.ModelSource.GuiScheme.CaptionBarFont.CreateFont();

            AlfaDataSetRow ldsrAdd = null;
			// lNull is passed where no monetary type applies, and lFix is passed as the owner of
			// the summary rows; they are used only as markers in the hash keys.
			AlfaReference lNull = new AlfaReference(-1, -1);
			AlfaReference lFix = new AlfaReference(-1, -1);			
            // wnc collects the cost types of every node, so the summary block at the top can show
            // one merged structure.
            MonetaryTypeConfig wnc = new MonetaryTypeConfig();
			for (int li = 0; li < ldtnaAll.Count; li++)
			{
				AlfaDataTreeNode ltnCC = ldtnaAll[li];
				string lsName = ltnCC.GetString("Name");
				AlfaReference lrObjectRef = ltnCC.Reference;

				AlfaRefArray larAllObjects = ltnCC.GetRefArray("CostCentres");
                AlfaDataSet ldsObjects = cntx.GetDataSet(larAllObjects, "CostCentreType,CostTypes", "");
                if (!aCCType.IsEmpty)
                {
                    // Iterates backwards so RemoveAt does not shift rows that are still to be
                    // checked.
                    for (int i = ldsObjects.Count - 1; i >= 0; i--)
                    {
                        AlfaReference lrTypeRef = ldsObjects.GetReference(i, "CostCentreType");
                        if (!lrTypeRef.Equals(aCCType))
                        {
                            ldsObjects.Rows.RemoveAt(i);
                            continue;
                        }
                    }
                }
                // References are taken after filtering, so only centres of the requested type are
                // read below.
                larAllObjects = ldsObjects.GetRowsReferences();
                // Example: centres with CostTypes {T1,T2} and {T2, empty} give {T1,T2} after
                // removing empties and duplicates.
                AlfaRefArray larMonTypes = ldsObjects.GetColumnRefArray("CostTypes");
                larMonTypes.RemoveEmpty();
                larMonTypes.RemoveDuplications();
                // Each node gets a caption-font heading row that is registered in the result hash
                // under the node reference with no type.
                ldsrAdd = ldsO.AddEmptyRow();
				ldsO.SetValue(ldsrAdd, "Name", lsName);
				ldsrAdd.RowInfo = new AlfaDataSetRowInfo(lfntStartFont);
				AddRowToValueHash(lNull, ldsO, ldsrAdd, lrObjectRef, lhtResultHash);

				MonetaryTypeConfig ltnc = mm.GetMonetaryTypeConfig(larMonTypes, "");
				// One row structure per root type is added under the heading, and each row is
				// recorded in lhtRowOwnerToRow for the value loop below.
				for (int lj = 0; lj < ltnc.RootTypes.Count; lj++)
				{
					MonetaryType lmt = ltnc.RootTypes[lj];				
					ldsrAdd = ldsO.AddEmptyRow();
					CreateTypeRowStructure(lmt, ldsO, ldsrAdd, lrObjectRef, lhtRowOwnerToRow);
				}
                // Do the same for the global structure summary
                wnc.Merge(ltnc);

                // A node whose centres were all filtered out adds rows but no values.
                if (larAllObjects.Count > 0)
				{
					// Set replaces the objects of the previous node, so each read covers only the
					// current node's centres.
					mm.Objects.Set(larAllObjects);
					AlfaDataSet lds = mm.ReadValues();
					// Values conversion is necessary, because otherwise
					// the Values are all in the different units of the
					// Objects and will be added up in these different units!
					mm.ConvertValuesToCurrency(lds, mm.DefaultCurrency.Reference);

					// The owner of each value is overwritten with the group node, so values of all
					// centres in the node add up on that node's rows; centres A and B in node G
					// both end up with Owner=G.
					int liOwnerIndex = lds.GetColIndex("Owner");
					for (int ll = 0; ll < lds.Count; ll++)
					{
						lds[ll].Values[liOwnerIndex].Set(lrObjectRef);
					}
					// Values of all nodes are gathered into one dataset and distributed to rows in
					// a single pass at the end.
					if (ldsAllValues == null)
					{
						ldsAllValues = lds;
					}
					else
					{
						ldsAllValues.AddDataSet(lds, false);
					}
				}
			}

            {   // now set the summary cost structure
                // Summary type rows are inserted at indexes 0, 1, and so on, so they stay in front
                // of all node rows.
                for (int li = 0; li < wnc.RootTypes.Count; li++)
                {
                    MonetaryType lmt = wnc.RootTypes[li];
                    ldsrAdd = ldsO.InsertRow(li);
                    CreateRowStructureWithValueHash(lmt, ldsO, ldsrAdd, lFix, lhtResultHash);
                }
				string lsGroupName = cntx.GetStrValue(aGroupRef, "Name");
				lsGroupName = lsGroupName + " (" + SolTr.Translate("Summary") + ")";
				// Inserting at 0 pushes the summary type rows down by one; with two root types the
				// heading is row 0 and the types are rows 1 and 2.
				ldsrAdd = ldsO.InsertRow(0);
				ldsO.SetValue(ldsrAdd, "Name", lsGroupName);
				ldsrAdd.RowInfo = new AlfaDataSetRowInfo(lfntStartFont);
				AddRowToValueHash(lNull, ldsO, ldsrAdd, lFix, lhtResultHash);
			}

			// With no values read, the dataset is returned with its row structure only.
			if (ldsAllValues == null)
			{
				return ldsO;
			}

			for(int i = 0; i < ldsAllValues.Count; i++)
			{
				AlfaReference lref = ldsAllValues[i].Reference;
				
				// Rows with an undefined year or value cannot be placed in a year column and are
				// skipped.
				int liYear = ldsAllValues.GetInt(i, "Year");
				if (liYear == Int32.MinValue)
				{
					continue;
				}
				
				double lrValue = ldsAllValues.GetReal(i, "Value");
				if (lrValue == Double.MinValue)
				{
					continue;
				}
				
				AlfaReference SemObjectRef = ldsAllValues.GetReference(i, "Owner");
				AlfaReference lrMonetaryTypeRef = ldsAllValues.GetReference(i, "MonetaryType");
				string SemObjectCodeId = ldsAllValues.GetString(i, "MonetaryCodeId");
				
				// The column is found from the code id and year; values outside the dataset's
				// columns give -1 and are dropped.
				int liColIndex = GetColumnIndex(ldsO, SemObjectCodeId, liYear);
				if (liColIndex == -1)
					continue;
				
				// The key pairs the group node with the monetary type, matching the keys stored
				// while the type rows were created.
				string lsHashKey = CreateSemObjectCostHashKey(SemObjectRef, lrMonetaryTypeRef);
				ldsrAdd = (AlfaDataSetRow) lhtRowOwnerToRow[lsHashKey];
				if (ldsrAdd != null)
				{
					AlfaRealValue lrvalColumnValue = (AlfaRealValue) ldsrAdd[liColIndex];
					// The first value sets the cell; later values for the same node, type and year
					// are added, e.g. 100 and 40 give 140.
					if (!lrvalColumnValue.Defined())
					{
						lrvalColumnValue.Set(lrValue);
					}
					else
					{
						lrvalColumnValue.Datum += lrValue;
					}
				}

				// Three totals are kept: the node total without type, the summary per type, and
				// the summary total without type.
				AddHashValue(lhtResultHash, SemObjectRef, SemObjectCodeId, liYear, lNull, lrValue);
				AddHashValue(lhtResultHash, lFix, SemObjectCodeId, liYear, lrMonetaryTypeRef, lrValue);
				AddHashValue(lhtResultHash, lFix, SemObjectCodeId, liYear, lNull, lrValue);
			}

			return ldsO;
		}

		public void AllocateCosts(AlfaReference aCostCentre, AlfaDataSet dsCCAValues, MonetaryCode aMonetaryCode)
		{
			// Finds the allocation records that belong to the given cost centre.
			AlfaSql asSqlAllocations = new AlfaSql("CostCentreAllocation", "Object", "");
			asSqlAllocations.Where = "CostCentre Contains " + aCostCentre.ToSqlString();
			AlfaDataSet ldsAllocations = cntx.GetDataSet(asSqlAllocations);
			AlfaRefArray larSemObjects = ldsAllocations.GetColumnRefArray("Object");
			if (larSemObjects.Count == 0)
			{
				return;
			}
			
			// Reads every allocation record of those objects, including records of other cost
			// centres, because an object's value is the sum over all its records.
			asSqlAllocations = new AlfaSql("CostCentreAllocation", "Object", "");
			string Where = "Object ContainsOR " + larSemObjects.ToSqlString();
			asSqlAllocations.Where = Where;
			AlfaDataSet ldsSemObjects = cntx.GetDataSet(asSqlAllocations);
			Hashtable lhtRowToObject = new Hashtable();
			for(int i = 0; i < ldsSemObjects.Count; i++)
			{
				AlfaReference lCCARef = ldsSemObjects[i].Reference;
				AlfaReference SemObjectRef = ldsSemObjects.GetReference(i, "Object");
				// Maps each allocation record to its object so values owned by a record can be
				// regrouped by object.
				lhtRowToObject.Add(lCCARef, SemObjectRef);
			}

			AlfaRefArray larSemObjects1 = ldsSemObjects.GetRowsReferences();
			if (dsCCAValues != null)
			{
				RefHashArray rha = new RefHashArray(larSemObjects1);
				RefHashArray rha1 = new RefHashArray(ldsAllocations.GetRowsReferences());
				larSemObjects1 = rha.Difference(rha1).RefArray;
			}
			// Nothing is written when the cost centre has no cost types.
			AlfaRefArray larMonetaryTypes = cntx.GetRefArrayValue(aCostCentre, "CostTypes");
			if (larMonetaryTypes.Count == 0)
			{
				return;
			}
			MonetaryManager mm = new MonetaryManager(cntx);
			mm.MonetaryCodeIds.Set(ToMonetaryCodeIds(aMonetaryCode), ',');

			if (startYear != Int32.MinValue)
			{
				mm.StartYear = startYear;
			}
			if (endYear != Int32.MinValue)
			{
				mm.EndYear = endYear;
			}

			// All types of the configuration are taken, not only the root types.
			AlfaRefArray ltypes = mm.GetMonetaryTypeConfig(larMonetaryTypes, "").GetAllTypeReferences();
			// Really clear out MonetaryTypes, because
			// ltypes might be empty!
			((ArrayList)mm.MonetaryTypes).Clear();
			mm.MonetaryTypes.Add(ltypes);

			AlfaDataSet ldsAllValues = null;
			// When nothing is left to read, an empty values dataset of the same layout still lets
			// the supplied rows be appended.
			if (larSemObjects1.Count > 0)
			{
				mm.Objects.Add(larSemObjects1);
				ldsAllValues = mm.ReadValues();
				UnifyDataSetCurrency(ldsAllValues);
				// We mustn't convert values here! Otherwise
				// key hashing below (row to object relationship)
				// does not work.
			}
			else
			{
				ldsAllValues = mm.CreateEmptyValuesDataSet();
			}
			if (dsCCAValues != null)
			{
				ldsAllValues.AddDataSet(dsCCAValues, false);
			}

			// Groups row indexes by object, code id, year and type; rows whose owner is not a
			// known allocation record, including supplied rows with other owners, are ignored.
			Hashtable lRowMap = new Hashtable();
			for(int i = 0; i < ldsAllValues.Count; i++)
			{
				AlfaReference lrMonType = ldsAllValues.GetReference(i, "MonetaryType");
				string lrMonCode = ldsAllValues.GetString(i, "MonetaryCodeId");
				int lrYear = ldsAllValues.GetInt(i, "Year");
				AlfaReference lValueRef = ldsAllValues.GetReference(i, "Owner");
				AlfaReference lSemObject = (AlfaReference)lhtRowToObject[lValueRef];
                if (lSemObject != null)
                {
                    string lsKey = CreateSemObjectCostHashKey(lSemObject, lrMonCode, lrYear, lrMonType);
                    AlfaIntArray laiRows = (AlfaIntArray)lRowMap[lsKey];
                    if (laiRows == null)
                    {
                        laiRows = new AlfaIntArray();
                        lRowMap.Add(lsKey, laiRows);
                    }
                    laiRows.Add(i);
                }
            }

			((ArrayList)mm.Objects).Clear();
			// The manager now reads the objects' own values, still limited to the cost centre's
			// types set above, so values of other types are neither matched nor deleted.
			mm.Objects.Add(larSemObjects);
			AlfaDataSet ldsCostValues = mm.ReadValues();
			UnifyDataSetCurrency(ldsCostValues);
			// Only the first stored row per key is kept as the one to update.
			Hashtable lhtObjectCost = new Hashtable();
			for(int i = 0; i < ldsCostValues.Count; i++)
			{
				AlfaReference lrMonType = ldsCostValues.GetReference(i, "MonetaryType");
				string lrMonCode = ldsCostValues.GetString(i, "MonetaryCodeId");
				int lrYear = ldsCostValues.GetInt(i, "Year");
				string lsKey = CreateSemObjectCostHashKey(ldsCostValues.GetReference(i, "Owner"), lrMonCode, lrYear, lrMonType);
				if (lhtObjectCost[lsKey] == null)
				{
					lhtObjectCost.Add(lsKey, i);
				}
			}

			// Object values whose key has no allocation source any more are collected for
			// deletion.
			AlfaIntArray ldelrows = new AlfaIntArray();
			IDictionaryEnumerator ime1 = lhtObjectCost.GetEnumerator();
			while(ime1.MoveNext())
			{
				string lsKey = (string) ime1.Key;
				object obj = ime1.Value;
				if (lRowMap[lsKey] == null)
				{
					ldelrows.Add((int) obj);
				}
			}

			// One MonetaryValue is reused; each field, including Reference, is assigned again per
			// key, so nothing carries over.
			MonetaryValue lmv = new MonetaryValue();
			ime1 = lRowMap.GetEnumerator();
			while(ime1.MoveNext())
			{
				string lsMonKey = (string) ime1.Key;
				AlfaIntArray ialRows = (AlfaIntArray) lRowMap[lsMonKey];
				if (ialRows.Count == 0)
				{
					continue;
				}
				
				// Type, code, year and currency are taken from the first row of the group; all
				// rows in it share the first three through the key.
				int lrSemObjRow = (int) ialRows[0];
				AlfaReference lSemObject = ldsAllValues.GetReference(lrSemObjRow, "Owner");
                AlfaReference lObject = (AlfaReference)lhtRowToObject[lSemObject];
                if (lObject == null)
                {
                    continue;
                }
                AlfaReference lrMonType = ldsAllValues.GetReference(lrSemObjRow, "MonetaryType");
                string lrMonCode = ldsAllValues.GetString(lrSemObjRow, "MonetaryCodeId");
                int lrYear = ldsAllValues.GetInt(lrSemObjRow, "Year");

                AlfaReference lMonCurrency = ldsAllValues.GetReference(lrSemObjRow, "Currency");
                // Undefined values are skipped; rows 120, undefined and 30 give 150.
                double lrAllValue = 0;
				for(int j = 0; j < ialRows.Count; j++)				
				{
					double lrValue = ldsAllValues.GetReal(ialRows[j], "Value");
					if (lrValue != Double.MinValue)
					{
						lrAllValue += lrValue;
					}
				}
				
				lmv.MonetaryCodeId = lrMonCode;
				lmv.MonetaryType = lrMonType;
				lmv.Year = lrYear;
				lmv.MonetaryUnit = this.mm.MonetaryUnit;
				lmv.Owner = lObject;
				lmv.Value = lrAllValue;
				lmv.Currency = lMonCurrency;

				// An existing object value is updated through its reference; otherwise an empty
				// reference is passed.
				if (lhtObjectCost[lsMonKey] != null)
				{
					int ldelRow = (int) lhtObjectCost[lsMonKey];
					AlfaReference lref = ldsCostValues[ldelRow].Reference;
					lmv.Reference = lref;
				}
				else
				{
					lmv.Reference = AlfaReference.Empty;
				}
				lmv.Update(cntx);
			}


			if (ldelrows.Count > 0)
			{
				// Indexes are sorted and removed from the highest down, so each RemoveAt leaves
				// the pending smaller indexes valid; [2,5] deletes 5 first, then 2.
				ldelrows.Sort();
				for(int i = ldelrows.Count - 1; i >= 0; i--)
				{
					int rowi = ldelrows[i];
					AlfaReference lref = ldsCostValues[rowi].Reference;
					cntx.DeleteInstance(lref);
					ldsCostValues.Rows.RemoveAt(rowi);
				}
			}
		}

		public AlfaDataSet UpdateCCAValues(AlfaReference aCCRef, AlfaDataSet dsCCValues, MonetaryCode aMonetaryCode)
		{
			CostCentreManager ccm = new CostCentreManager(cntx);
			// Each row of this dataset is an allocation record with its Allocation percentage.
			AlfaDataSet ccalDS = ccm.CreateCCAllocationDataSet(aCCRef);

			Hashtable lhtObjectPercent = new Hashtable();
			for(int i = 0; i < ccalDS.Count; i++)
			{
				AlfaReference ObjectRef = ccalDS[i].Reference;
				double lrAllocation = ccalDS.GetReal(i, "Allocation");
				lhtObjectPercent.Add(ObjectRef, lrAllocation);
			}

			MonetaryManager mm = new MonetaryManager(cntx);
			// Without supplied values, the cost centre's own stored values are read with the same
			// code and year limits.
			if (dsCCValues == null)
			{
				mm.MonetaryCodeIds.Set(ToMonetaryCodeIds(aMonetaryCode), ',');
				mm.Objects.Add(aCCRef);
				if (startYear != Int32.MinValue)
				{
					mm.StartYear = startYear;
				}
				if (endYear != Int32.MinValue)
				{
					mm.EndYear = endYear;
				}
				dsCCValues = mm.ReadValues();
				UnifyDataSetCurrency(dsCCValues);
			}

			// Only the first row per code, year and type is distributed; later rows with the same
			// key are ignored.
			Hashtable lhtDataHash = new Hashtable();
			for(int i = 0; i < dsCCValues.Count; i++)
			{
				AlfaReference lrMonType = dsCCValues.GetReference(i, "MonetaryType");
				string lrMonCode = dsCCValues.GetString(i, "MonetaryCodeId");
				int lrYear = dsCCValues.GetInt(i, "Year");
				string lsKey = CreateCostHashKey(lrMonCode, lrYear, lrMonType);
				if (lhtDataHash[lsKey] == null)
				{
					lhtDataHash.Add(lsKey, i);
				}
			}

			RefHashArray CCARefs = new RefHashArray(ccalDS.GetRowsReferences());

			AlfaDataSet ldsOldValues = ReadCCAValues(CCARefs, aMonetaryCode);

			// The Tag holds, per key, one row index per allocation record, with -1 where that
			// record has no value.
			Hashtable lhtOldRows = (Hashtable) ldsOldValues.Tag;
			AlfaIntArray ldelrows = new AlfaIntArray();
			IDictionaryEnumerator ime1 = lhtOldRows.GetEnumerator();
			while(ime1.MoveNext())
			{
				string lsKey = (string) ime1.Key;
				AlfaIntArray laobj = (AlfaIntArray) ime1.Value;
				// Keys the cost centre no longer has lead to deletion of every existing record
				// value for them.
				if (lhtDataHash[lsKey] == null)
				{
					for(int i = 0; i < laobj.Count; i++)
					{
						int objindex = laobj[i];
						if (objindex >= 0)
						{
							ldelrows.Add(objindex);
						}
					}
				}
			}

			MonetaryValue lmv = new MonetaryValue();
			ime1 = lhtDataHash.GetEnumerator();
			while(ime1.MoveNext())
			{
				string lsKey = (string) ime1.Key;
				object obj = (object) ime1.Value;
				int rowi = (int) obj;
				AlfaReference lrMonType = dsCCValues.GetReference(rowi, "MonetaryType");
				string lrMonCode = dsCCValues.GetString(rowi, "MonetaryCodeId");
				int lrYear = dsCCValues.GetInt(rowi, "Year");
				double lrValue = dsCCValues.GetReal(rowi, "Value");
				AlfaReference lrCurrency = dsCCValues.GetReference(rowi, "Currency");

				lmv.MonetaryCodeId = lrMonCode;
				lmv.MonetaryType = lrMonType;
				lmv.Year = lrYear;
				lmv.MonetaryUnit = this.mm.MonetaryUnit;
				lmv.Currency = lrCurrency;

				AlfaIntArray laobj = (AlfaIntArray) lhtOldRows[lsKey];
				if (laobj == null)
				{
					// A key with no old rows gets an array of -1, so every allocation record
					// receives a new value.
					laobj = new AlfaIntArray(System.Linq.Enumerable.Repeat(-1, CCARefs.Count));
				}
				for(int i = 0; i < laobj.Count; i++)
				{
					AlfaReference lrSemObject = CCARefs.RefArray[i];
					// The value is split by percentage; 1000 with an allocation of 25 gives 250.
					double percent = (double) lhtObjectPercent[lrSemObject];
					double lrNewValue = lrValue * (percent / 100.0);
					lmv.Owner = lrSemObject;
					lmv.Value = lrNewValue;
					int objindex = laobj[i];
					if (objindex >= 0)
					{
						// The cached dataset is updated too, so the returned rows match what was
						// written.
						lmv.Reference = ldsOldValues[objindex].Reference;
						lmv.Update(cntx);
						ldsOldValues.SetValue(objindex, "Value", lrNewValue);
					}
					else
					{
						lmv.Reference = AlfaReference.Empty;
						lmv.Update(cntx);
						// Appended rows come after every index in ldelrows, so the deletion
						// indexes below still point at the old rows.
						lmv.AddValueRow(ldsOldValues);
					}
				}
			}

			if (ldelrows.Count > 0)
			{
				ldelrows.Sort();
				// Deletes from the highest index down, so earlier removals do not shift the
				// remaining indexes.
				for(int i = ldelrows.Count - 1; i >= 0; i--)
				{
					int rowi = ldelrows[i];
					AlfaReference lref = ldsOldValues[rowi].Reference;
					cntx.DeleteInstance(lref);
					ldsOldValues.Rows.RemoveAt(rowi);
				}
			}
			// The result holds the record-level values after updates, additions and deletions.
			return ldsOldValues;
		}

		/// <summary>
		/// Reads the monetary data for a hashed list of SemObjects of a cost centre
		/// and organizes the result by the keys in ccaRefs, so that the indexes can
		/// be used to reorder the result
		/// </summary>
		/// <param name="ccaRefs">SemObjects for which the monetary data should be read</param>
		private AlfaDataSet ReadCCAValues(RefHashArray ccaRefs, MonetaryCode aMonetaryCode)
		{
			MonetaryManager mm = new MonetaryManager(cntx);
			mm.MonetaryCodeIds.Set(ToMonetaryCodeIds(aMonetaryCode), ',');
			// Only the given allocation records are read, within the same code and year limits as
			// the callers.
			mm.Objects.Add(ccaRefs.RefArray);
			if (startYear != Int32.MinValue)
			{
				mm.StartYear = startYear;
			}
			if (endYear != Int32.MinValue)
			{
				mm.EndYear = endYear;
			}
			AlfaDataSet lds = mm.ReadValues();
			UnifyDataSetCurrency(lds);

			Hashtable lhtDataHash = new Hashtable();
			for(int i = 0; i < lds.Count; i++)
			{
				AlfaReference lrMonType = lds.GetReference(i, "MonetaryType");
				string lrMonCode = lds.GetString(i, "MonetaryCodeId");
				int lrYear = lds.GetInt(i, "Year");
				string lsKey = CreateCostHashKey(lrMonCode, lrYear, lrMonType);
				AlfaReference lrRef = lds.GetReference(i, "Owner");
				// Rows whose owner is not in ccaRefs have no slot and are skipped.
				int liRefIndex = ccaRefs.GetRefIndex(lrRef);
				if (liRefIndex < 0)
				{
					continue;
				}
				AlfaIntArray laobj = (AlfaIntArray) lhtDataHash[lsKey];
				if (laobj == null)
				{
					// Each key gets one slot per reference, with -1 meaning no row yet.
					laobj = new AlfaIntArray(System.Linq.Enumerable.Repeat(-1, ccaRefs.Count));
					lhtDataHash.Add(lsKey, laobj);
				}
				// Example: ccaRefs [R1,R2] and row 4 owned by R2 with key K give K -> [-1,4]; a
				// second row for R2 and K would overwrite the 4.
				laobj[liRefIndex] = i;
			}
			// The index map travels with the dataset in Tag, which UpdateCCAValues casts back to a
			// Hashtable.
			lds.Tag = lhtDataHash;
			return lds;
		}

		public void AllocateCosts(MonetaryCode aMonetaryCode)
		{
			AlfaSql asSqlAllocations = new AlfaSql("CostCentreAllocation", "Object", "");
			// Takes every allocation record with an object, across all cost centres, without a
			// type filter.
			asSqlAllocations.Where = "Object IS NOT NULL";
			AlfaDataSet ldsAllocations = cntx.GetDataSet(asSqlAllocations);
			AlfaRefArray larSemObjects = ldsAllocations.GetColumnRefArray("Object");
			if (larSemObjects.Count == 0)
			{
					return;
			}

			Hashtable lhtRowToObject = new Hashtable();
			for(int i = 0; i < ldsAllocations.Count; i++)
			{
				AlfaReference lCCARef = ldsAllocations[i].Reference;
				AlfaReference SemObjectRef = ldsAllocations.GetReference(i, "Object");
				// Maps each allocation record to its object for regrouping the values below.
				lhtRowToObject.Add(lCCARef, SemObjectRef);
			}

			AlfaRefArray larSemObjects1 = ldsAllocations.GetRowsReferences();

			MonetaryManager mm = new MonetaryManager(cntx);
			mm.MonetaryCodeIds.Set(ToMonetaryCodeIds(aMonetaryCode), ',');
			// The allocation records themselves are the owners read first.
			mm.Objects.Add(larSemObjects1);
			if (startYear != Int32.MinValue)
			{
				mm.StartYear = startYear;
			}
			if (endYear != Int32.MinValue)
			{
				mm.EndYear = endYear;
			}
			AlfaDataSet ldsAllValues = mm.ReadValues();
			UnifyDataSetCurrency(ldsAllValues);

			Hashtable lRowMap = new Hashtable();
			// Groups row indexes by object, code id, year and type, so each group sums into one
			// object value.
			for(int i = 0; i < ldsAllValues.Count; i++)
			{
				AlfaReference lrMonType = ldsAllValues.GetReference(i, "MonetaryType");
				string lrMonCode = ldsAllValues.GetString(i, "MonetaryCodeId");
				int lrYear = ldsAllValues.GetInt(i, "Year");
				AlfaReference lValueRef = ldsAllValues.GetReference(i, "Owner");
				AlfaReference lSemObject = (AlfaReference)lhtRowToObject[lValueRef];
                if (lSemObject != null)
                {
                    string lsKey = CreateSemObjectCostHashKey(lSemObject, lrMonCode, lrYear, lrMonType);
                    AlfaIntArray laiRows = (AlfaIntArray)lRowMap[lsKey];
                    if (laiRows == null)
                    {
                        laiRows = new AlfaIntArray();
                        lRowMap.Add(lsKey, laiRows);
                    }
                    laiRows.Add(i);
                }
            }

			AlfaRefArray SemObjectRefs = larSemObjects;
			((ArrayList)mm.Objects).Clear();
			// Clearing before adding makes the second read cover only the objects, not the
			// allocation records.
			mm.Objects.Add(SemObjectRefs);
			AlfaDataSet ldsCostValues = mm.ReadValues();
			UnifyDataSetCurrency(ldsCostValues);
			// The first object value row per key is the one updated later.
			Hashtable lhtObjectCost = new Hashtable();
			for(int i = 0; i < ldsCostValues.Count; i++)
			{
				AlfaReference lrMonType = ldsCostValues.GetReference(i, "MonetaryType");
				string lrMonCode = ldsCostValues.GetString(i, "MonetaryCodeId");
				int lrYear = ldsCostValues.GetInt(i, "Year");
				string lsKey = CreateSemObjectCostHashKey(ldsCostValues.GetReference(i, "Owner"), lrMonCode, lrYear, lrMonType);
				if (lhtObjectCost[lsKey] == null)
				{
					lhtObjectCost.Add(lsKey, i);
				}
			}

			AlfaIntArray ldelrows = new AlfaIntArray();

			// Object values without any allocation source under their key are marked for deletion.
			IDictionaryEnumerator ime1 = lhtObjectCost.GetEnumerator();
			while(ime1.MoveNext())
			{
				string lsKey = (string) ime1.Key;
				object obj = ime1.Value;
				if (lRowMap[lsKey] == null)
				{
					ldelrows.Add((int) obj);
				}
			}

			MonetaryValue lmv = new MonetaryValue();
			ime1 = lRowMap.GetEnumerator();
			while(ime1.MoveNext())
			{
				string lsMonKey = (string) ime1.Key;
				AlfaIntArray ialRows = (AlfaIntArray) lRowMap[lsMonKey];
				if (ialRows.Count == 0)
				{
					continue;
				}
				
				// The first row of the group supplies currency, type, code and year for the summed
				// value.
				int lrSemObjRow = (int) ialRows[0];
				AlfaReference lSemObject = ldsAllValues.GetReference(lrSemObjRow, "Owner");
                AlfaReference lObject = (AlfaReference)lhtRowToObject[lSemObject];
                if (lObject == null)
                {
                    continue;
                }
                AlfaReference lrMonType = ldsAllValues.GetReference(lrSemObjRow, "MonetaryType");
                string lrMonCode = ldsAllValues.GetString(lrSemObjRow, "MonetaryCodeId");
                int lrYear = ldsAllValues.GetInt(lrSemObjRow, "Year");

                AlfaReference lMonCurrency = ldsAllValues.GetReference(lrSemObjRow, "Currency");
                // Undefined values are skipped in the sum, as in the other overload.
                double lrAllValue = 0;
				for(int j = 0; j < ialRows.Count; j++)				
				{
					double lrValue = ldsAllValues.GetReal(ialRows[j], "Value");
					if (lrValue != Double.MinValue)
					{
						lrAllValue += lrValue;
					}
				}
				
				lmv.Currency = lMonCurrency;
				lmv.MonetaryCodeId = lrMonCode;
				lmv.MonetaryType = lrMonType;
				lmv.Year = lrYear;
				lmv.MonetaryUnit = this.mm.MonetaryUnit;
				lmv.Owner = lObject;
				lmv.Value = lrAllValue;
				// An existing object value is updated through its reference; otherwise an empty
				// reference is passed.
				if (lhtObjectCost[lsMonKey] != null)
				{
					int ldelRow = (int) lhtObjectCost[lsMonKey];
					AlfaReference lref = ldsCostValues[ldelRow].Reference;
					lmv.Reference = lref; 
				}
				else
				{
					lmv.Reference = AlfaReference.Empty;
				}
				lmv.Update(cntx);
			}


			if (ldelrows.Count > 0)
			{
				// Sorted and removed from the end so the row indexes stay valid while deleting.
				ldelrows.Sort();
				for(int i = ldelrows.Count - 1; i >= 0; i--)
				{
					int rowi = ldelrows[i];
					AlfaReference lref = ldsCostValues[rowi].Reference;
					cntx.DeleteInstance(lref);
					ldsCostValues.Rows.RemoveAt(rowi);
				}
			}
		}
	}
}
