/*
 * Reads, filters and reshapes budget values stored as BudgetValue rows of owner, monetary type,
 * year, code id, value and currency. Callers set the filter state (objects, monetary types, code
 * ids, start and end year) and then call ReadValues, which turns that state into one WHERE query;
 * Reset clears it before the next query. The returned data sets can be scaled by a per-owner cost
 * allocation, converted to one currency through the shared CurrencyManager, and summed by type,
 * year or owner. Monetary type hierarchies are loaded from class configuration into
 * MonetaryTypeConfig trees and turned into nested or indented data sets, whose real columns can be
 * rolled up from child rows into parents. In these values double.MinValue marks an empty cell and
 * int.MinValue an unset year.
 */
namespace ITPlanSolution
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;

	using QuanoLix;
	using AlfaCore;
	
	
	public class MonetaryManager
	{
		/// <summary>
		/// Builds its own CurrencyManager from the context; the default currency and monetary unit
		/// are both taken from the context's managers, so the field default of the unit is replaced
		/// here.
		/// </summary>
		public MonetaryManager(IAlfaContext aCntx)
		{
			cntx = aCntx;
			columns = defaultColumns;
			monetaryUnit = cntx.CustomUnitManager.MonetaryUnit;
			curManager = new CurrencyManager(aCntx);
			defaultCurrency = curManager.DefaultCurrency;
		}

		/// <summary>
		/// Uses the given currency manager, so currency lookups and conversions go through the
		/// caller's instance.
		/// </summary>
		public MonetaryManager(IAlfaContext aCntx, CurrencyManager aCurMngr)
		{
			cntx = aCntx;
			columns = defaultColumns;
			monetaryUnit = cntx.CustomUnitManager.MonetaryUnit;
			curManager = aCurMngr;
			defaultCurrency = curManager.DefaultCurrency;
		}

		/// <summary>
		/// Takes over only the context, currency manager and default currency; filters, years and
		/// cost allocation start fresh from the field initializers, and the monetary unit is read
		/// again from the context rather than taken from aManager.
		/// </summary>
		public MonetaryManager(MonetaryManager aManager)
		{
			cntx = aManager.cntx;
			columns = defaultColumns;
			monetaryUnit = cntx.CustomUnitManager.MonetaryUnit;
			curManager = aManager.curManager;
			defaultCurrency = aManager.defaultCurrency;
		}

		public CurrencyManager CurrencyManager
		{
			get { return curManager; }
			set { curManager = value; }
		}

		public Currency DefaultCurrency
		{
			get { return defaultCurrency; }
			set { defaultCurrency = value; }
		}

		public string MonetaryUnit
		{
			get { return monetaryUnit; }
			set { monetaryUnit = value; }
		}


		public int StartYear
		{
			get { return startYear; }
			set { startYear = value; }
		}

		public int EndYear
		{
			get { return endYear; }
			set { endYear = value; }
		}

		public AlfaRefArray Objects
		{
			get { return refObjects; }
			set { refObjects = value; }
		}

		public AlfaRefArray MonetaryTypes
		{
			get { return monetaryTypes; }
			set { monetaryTypes = value; }
		}

		public AlfaStrArray MonetaryCodeIds
		{
			get { return monetaryCodeIds; }
		}

		/// <summary>
		/// The setter copies the entries into a new table keyed by AlfaReference, so later changes
		/// to the caller's table do not reach this one; null clears the allocation. Values must be
		/// doubles, since GetObjectAllocation casts them.
		/// </summary>
		public Hashtable CostAllocation
		{
			get { return costAllocation; }
			set
			{
				if (value != null)
				{
					costAllocation = new Hashtable();
					IDictionaryEnumerator e = value.GetEnumerator();
					while (e.MoveNext())
					{
						AlfaReference key = e.Key as AlfaReference;
						costAllocation[key] = e.Value;
					}
				}
				else
				{
					costAllocation = null;
				}
			}
		}


		/// <summary>
		/// Returns double.MinValue when the owner has no entry, which ApplyCostAllocation treats as
		/// no allocation.
		/// </summary>
		public double GetObjectAllocation(AlfaReference aRef)
		{
			object val = costAllocation[aRef];
			if (val == null)
				return double.MinValue;

			return (double) val;
		}

		/// <summary>
		/// Restores the filter state to its initial values so the next ReadValues call is
		/// unfiltered; int.MinValue marks both years as unset.
		/// </summary>
		public void Reset()
		{
			refObjects.Clear();
			monetaryTypes.Clear();
			monetaryCodeIds.Clear();
			startYear = int.MinValue;
			endYear = int.MinValue;
			columns = defaultColumns;
			if (costAllocation != null)
				costAllocation.Clear();
		}

		/// <summary>
		/// Builds a prefix-style condition in which every active filter adds one term inside (AND
		/// ...). For code ids A and B and a start year of 2020 the WHERE becomes (AND (OR
		/// MonetaryCodeId = 'A' MonetaryCodeId = 'B' ) Year &gt;= '2020'), while a single code id
		/// is added without the OR wrapper.
		/// </summary>
		public AlfaDataSet ReadValues()
		{
			AlfaSql sql = new AlfaSql("BudgetValue", columns, "Owner");
			string whereQuery = "(AND ";
			if (refObjects.Count > 0)
				whereQuery = whereQuery + " Owner CONTAINSOR " + refObjects.ToSqlString();
			if (monetaryTypes.Count > 0)
				whereQuery = whereQuery + " MonetaryType CONTAINSOR " + monetaryTypes.ToSqlString();
			if (monetaryCodeIds.Count > 0)
			{
				if (monetaryCodeIds.Count > 1)
					whereQuery += " (OR ";
				for (int i = 0; i < monetaryCodeIds.Count; i++)
				{
					// Single quotes are doubled so the code id stays inside its quoted literal; a
					// null entry becomes an empty code.
					string codeId = monetaryCodeIds[i] == null ? "" : monetaryCodeIds[i].Replace("'", "''");
					whereQuery = whereQuery + " MonetaryCodeId = '" + codeId + "'";
				}
				if (monetaryCodeIds.Count > 1)
					whereQuery += " ) ";
			}
			if (startYear != int.MinValue)
				whereQuery = whereQuery + " Year >= '" + startYear.ToString() + "'";
			if (endYear != int.MinValue)
				whereQuery = whereQuery + " Year <= '" + endYear.ToString() + "'";
			whereQuery += ")";
			sql.Where = whereQuery;

			return cntx.GetDataSet(sql);
		}
		
		/// <summary>
		/// An empty reference, or one the currency manager cannot find, falls back to the manager's
		/// default currency.
		/// </summary>
		public void SetDefaultCurrency(AlfaReference aRef)
		{
			if (AlfaReference.IsNullOrEmpty(aRef))
			{
				defaultCurrency = curManager.DefaultCurrency;
				return;
			}

			Currency cur = curManager.FindCurrency(aRef);
			if (cur == null)
			{
				cur = curManager.DefaultCurrency;
			}

			defaultCurrency = cur;
		}

		/// <summary>
		/// Same six columns, in the same order, as defaultColumns selects in ReadValues.
		/// </summary>
		public AlfaDataSet CreateEmptyValuesDataSet()
		{
			AlfaDataSet ds = cntx.CreateDataSet();
			ds.AddColumn("Owner", AlfaValueType.Reference, false);
			ds.AddColumn("MonetaryType", AlfaValueType.Reference, false);
			ds.AddColumn("Year", AlfaValueType.Integer, false);
			ds.AddColumn("MonetaryCodeId", AlfaValueType.String, false);
			ds.AddColumn("Value", AlfaValueType.Real, false);
			ds.AddColumn("Currency", AlfaValueType.Reference, false);
			return ds;
		}

		/// <summary>
		/// Scales each row's Value by its owner's allocation percentage in place: a value of 200
		/// with an allocation of 25 becomes 200 * 25 / 100 = 50. Empty and zero values, and owners
		/// without an entry, are left unchanged.
		/// </summary>
		public void ApplyCostAllocation(AlfaDataSet ds)
		{
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;
			if (costAllocation == null || costAllocation.Count == 0)
				return;

			for (int i = 0; i < ds.Count; i++)
			{
				double value = ds.GetReal(i, "Value");
				if (value == double.MinValue || value == 0)
					continue;
				AlfaReference ownerRef = ds.GetReference(i, "Owner");
				if (costAllocation[ownerRef] == null)
					continue;
				double allocation = GetObjectAllocation(ownerRef);
				if (allocation == double.MinValue)
					continue;

				value *= allocation / 100.0;
				ds.PutValue(i, "Value", value);
			}
		}

		public MonetaryTypeConfig GetInvestmentCostTypes(string aClassName)
		{
			return GetMonetaryTypeConfig(aClassName, "CostTypes");
		}

		public MonetaryTypeConfig GetMaintenanceCostTypes(string aClassName)
		{
			return GetMonetaryTypeConfig(aClassName, "MaintenanceCostTypes");
		}

		/// <summary>
		/// The maintenance types are merged into the investment config, so the result keeps the
		/// name CostTypes; both configs are loaded fresh on each call, so no cached config is
		/// changed.
		/// </summary>
		public MonetaryTypeConfig GetCostTypesUnion(string aClassName)
		{
			MonetaryTypeConfig invCostTypes = GetInvestmentCostTypes(aClassName);
			MonetaryTypeConfig maintCostTypes = GetMaintenanceCostTypes(aClassName);
			invCostTypes.Merge(maintCostTypes);
			return invCostTypes;
		}
				
		public MonetaryTypeConfig GetIncomeTypes(string aClassName)
		{
			return GetMonetaryTypeConfig(aClassName, "IncomeTypes");
		}

		/// <summary>
		/// Reads the list of monetary type references stored under aPropName in the class
		/// configuration of aClassName, then builds the type tree from it.
		/// </summary>
		public MonetaryTypeConfig GetMonetaryTypeConfig(string aClassName, string aPropName)
		{
			ClassConfigurationManager confManager = new ClassConfigurationManager(cntx);
			AlfaRefArray mtRefs = confManager.GetConfRefArray(aClassName, aPropName);

			return GetMonetaryTypeConfig(mtRefs, aPropName);
		}

		/// <summary>
		/// Returns a config named aConfigName in every case, left empty when there are no
		/// references or the first one has no class name.
		/// </summary>
		public MonetaryTypeConfig GetMonetaryTypeConfig(AlfaRefArray mtRefs, string aConfigName)
		{
			MonetaryTypeConfig toRet = new MonetaryTypeConfig(aConfigName);
			if (mtRefs.Count == 0)
				return toRet;

			// The class of the first reference drives the whole tree query, so all references are
			// expected to be of that class.
			string entryClassName = cntx.GetClassName(mtRefs[0]);
			if (entryClassName == "")
				return toRet;

			AlfaDataTree dataTree = new AlfaDataTree();
			// Each node loads Name, Auto and BelongsTo and follows ConsistsOf to its children.
			dataTree.AddClassEntry(entryClassName, "ConsistsOf", "Name,Auto,BelongsTo");
			cntx.GetDataTree(mtRefs, dataTree);

			// All roots are registered before any children are built, so a root that also appears
			// below another root is not added a second time as a child. Hashtable.Add throws if
			// two roots share a reference.
			Hashtable refNodeHash = new Hashtable();
			for (int i = 0; i < dataTree.Roots.Count; i++)
			{
				AlfaDataTreeNode rootNode = dataTree.Roots[i];
				refNodeHash.Add(rootNode.Reference, rootNode);
				string name = rootNode.GetString("Name");
				bool bAuto = rootNode.GetBool("Auto");
				MonetaryType mType = new MonetaryType(name, rootNode.Reference, bAuto);
				toRet.RootTypes.Add(mType);
			}

			// Roots[i] and RootTypes[i] match by index because RootTypes was filled in the same
			// order; sorting must therefore come only after this loop.
			for (int i = 0; i < dataTree.Roots.Count; i++)
			{
				AlfaDataTreeNode rootNode = dataTree.Roots[i];
				MonetaryType mType = toRet.RootTypes[i];
				if (rootNode.Nodes.Count > 0)
					CreateTypeStructure(mType, rootNode, refNodeHash);
			}

			toRet.SortByName();
			return toRet;
		}

		/// <summary>
		/// Depth-first walk that adds each child node as a child type. The shared hash makes a type
		/// reachable through several parents appear only under the first one visited, and stops the
		/// recursion on cycles.
		/// </summary>
		void CreateTypeStructure(MonetaryType aParentType, AlfaDataTreeNode aParentNode, Hashtable rnHash)
		{
			for (int i = 0; i < aParentNode.Nodes.Count; i++)
			{
				AlfaDataTreeNode node = aParentNode.Nodes[i];
				if (rnHash[node.Reference] != null)
					continue;
				rnHash.Add(node.Reference, node);

				string name = node.GetString("Name");
				bool bAuto = node.GetBool("Auto");
				MonetaryType chType = aParentType.CreateChild(name, node.Reference, bAuto);
				if (node.Nodes.Count > 0)
					CreateTypeStructure(chType, node, rnHash);
			}
		}

		/// <summary>
		/// Deletes the owner's BudgetValue rows whose year lies outside the inclusive range: with
		/// 2020 and 2024, years 2019 and 2025 are removed while 2020 to 2024 stay.
		/// </summary>
		public static void DeleteIrrelevantValues(IAlfaContext aCntx, AlfaReference aSemRef, int aStartYear, int anEndYear)
		{
			AlfaDeleteSql delSql = new AlfaDeleteSql("BudgetValue");
			delSql.Where = "(AND Owner Contains " + aSemRef.ToSqlString() +
				" (OR Year < '" + aStartYear.ToString(CultureInfo.InvariantCulture) + "' Year > '" + anEndYear.ToString(CultureInfo.InvariantCulture) + "' ) )";
			aCntx.ModelSource.ExecuteCommandSql(delSql);
		}

		/// <summary>
		/// Moves all years of the owner's values by the offset in one update: an offset of -3 gives
		/// Year = Year - 3. The sign becomes the operator and the number is written as its absolute
		/// value; zero skips the database call.
		/// </summary>
		public static void ShiftValuesYear(IAlfaContext aCntx, AlfaReference aSemRef, int anYearOffset)
		{
			if (anYearOffset == 0)
				return;
			string mathStr = anYearOffset > 0 ? " + " : " - ";
			AlfaUpdateSql updSql = new AlfaUpdateSql("BudgetValue");
			updSql.Update = "Year = Year" + mathStr + Math.Abs(anYearOffset).ToString(CultureInfo.InvariantCulture);
			updSql.Where = "Owner Contains " + aSemRef.ToSqlString();
			aCntx.ModelSource.ExecuteCommandSql(updSql);
		}

		/// <summary>
		/// Adds the Value of the given rows whose monetary type is in mtRefs and, when ownerRefs is
		/// not null, whose owner is in it; empty values are skipped. A missing column makes the sum
		/// 0.
		/// </summary>
		double GetRowsMonetaryTypesSum(AlfaDataSet ds, AlfaDataSetRowArray rows, AlfaRefArray mtRefs, RefHashArray ownerRefs)
		{
			int valueColInd = ds.Columns.IndexOf("Value");
			if (valueColInd == -1)
				return 0;
			int mtColInd = ds.Columns.IndexOf("MonetaryType");
			if (mtColInd == -1)
				return 0;
			int ownerColInd = ds.Columns.IndexOf("Owner");
			if (ownerColInd == -1)
				return 0;

			double toRetVal = 0;
			for (int i = 0; i < rows.Count; i++)
			{
				AlfaReference curTypeRef = rows[i].GetReference(mtColInd);
				if (mtRefs.IndexOf(curTypeRef) == -1)
					continue;
				if (ownerRefs != null)
				{
					AlfaReference ownerRef = rows[i].GetReference(ownerColInd);
					if (!ownerRefs.Contains(ownerRef))
						continue;
				}

				double val = rows[i].GetReal(valueColInd);
				if (val != double.MinValue)
					toRetVal += val;
			}

			return toRetVal;
		}

		/// <summary>
		/// Sums only the rows of one year, found by value lookup on the Year column; a null data
		/// set or a missing column gives 0.
		/// </summary>
		public double GetYearMonetaryTypesSum(AlfaDataSet ds, int iYear, AlfaRefArray mtRefs, RefHashArray ownerRefs)
		{
			if (ds == null)
				return 0;
			if (ds.Columns.IndexOf("Year") == -1)
				return 0;
			if (ds.Columns.IndexOf("Value") == -1)
				return 0;
			if (ds.Columns.IndexOf("MonetaryType") == -1)
				return 0;

			AlfaDataSetRowArray rows = ds.FindRowsByValue("Year", new AlfaIntValue(iYear));
			return GetRowsMonetaryTypesSum(ds, rows, mtRefs, ownerRefs);
		}

		public double GetMonetaryTypesSum(AlfaDataSet ds, AlfaRefArray mtRefs, RefHashArray ownerRefs)
		{
			return GetRowsMonetaryTypesSum(ds, ds.Rows, mtRefs, ownerRefs);
		}

		/// <summary>
		/// Sums one owner's values; int.MinValue for the year and an empty string for the code id
		/// each mean no filter on that column. Rows are found through the Owner column first, then
		/// filtered in the loop.
		/// </summary>
		public double GetObjectSum(AlfaDataSet ds, AlfaReference aRef, int aYear, string aMonetaryCodeId)
		{
			if (ds == null)
				return 0;

			int valueColInd = ds.Columns.IndexOf("Value");
			if (valueColInd == -1)
				return 0;
			int yearColInd = ds.Columns.IndexOf("Year");
			if (yearColInd == -1)
				return 0;
			int ownerColInd = ds.Columns.IndexOf("Owner");
			if (ownerColInd == -1)
				return 0;
			int monCodeColInd = ds.Columns.IndexOf("MonetaryCodeId");
			if (monCodeColInd == -1)
				return 0;

			double toRetVal = 0;
			AlfaDataSetRowArray ownerRows = ds.FindRowsByValue("Owner", new AlfaRefValue(aRef));
			for (int i = 0; i < ownerRows.Count; i++)
			{
				if (aYear != int.MinValue && ownerRows[i].GetInt(yearColInd) != aYear)
					continue;
				if (aMonetaryCodeId != "")
				{
					string monetaryCode = ownerRows[i].GetString(monCodeColInd);
					if (monetaryCode != aMonetaryCodeId)
						continue;
				}

				double val = ownerRows[i].GetReal(valueColInd);
				if (val != double.MinValue)
					toRetVal += val;
			}

			return toRetVal;
		}

		/// <summary>
		/// Builds a nested data set: each root type becomes a top row and its descendants become
		/// sub rows, with the type reference on every row and the name in column 0.
		/// </summary>
		public AlfaDataSet CreateTreeDataSet(MonetaryTypeConfig aConfig, string aNameCaption)
		{
			AlfaDataSet ds = cntx.CreateDataSet("", "");
			ds.AddColumn("Name", AlfaValueType.String, false);

			for (int i = 0; i < aConfig.RootTypes.Count; i++)
			{
				MonetaryType type = aConfig.RootTypes[i];
				AlfaDataSetRow row = ds.AddEmptyRow(type.Reference);
				CreateTreeDataSet(row, type, 0);
			}

			ds.IsTree = true;
			ds.Info = new AlfaDataSetInfo();
			ds.Info.CreateColInfo(aNameCaption, 0);
			ds.Info.TreeLevel = ds.EnumerateLevels() + 1;

			return ds;
		}

		void CreateTreeDataSet(AlfaDataSetRow aRow, MonetaryType aType, int aLevel)
		{
			aRow.Reference = aType.Reference;
			string name = aType.Name;
			aRow[0].Set(name);

			for (int i = 0; i < aType.Children.Count; i++)
			{
				MonetaryType chType = (MonetaryType) aType.Children[i];
				AlfaDataSetRow chRow = aRow.CreateSubRow();
				CreateTreeDataSet(chRow, chType, aLevel + 1);
			}
		}
		
		public AlfaDataSet CreateTreeStyleDataSet(MonetaryTypeConfig aConfig)
		{
			return CreateTreeStyleDataSet(aConfig, false);
		}

		/// <summary>
		/// Builds a flat list instead of a tree: types appear depth-first, each name prefixed by
		/// one ". " per level, so a grandchild of a root reads ". . Name". The optional empty row
		/// comes before all types.
		/// </summary>
		public AlfaDataSet CreateTreeStyleDataSet(MonetaryTypeConfig aConfig, bool bAddEmptyRow)
		{
			AlfaDataSet ds = cntx.CreateDataSet("", "");
			ds.AddColumn("Name", AlfaValueType.String, false);
			if (bAddEmptyRow)
				ds.AddEmptyRow();

			for (int i = 0; i < aConfig.RootTypes.Count; i++)
			{
				MonetaryType type = aConfig.RootTypes[i];
				CreateTreeStyleDataSet(ds, type, 0);
			}

			return ds;
		}

		void CreateTreeStyleDataSet(AlfaDataSet ds, MonetaryType aType, int aLevel)
		{
			AlfaDataSetRow row = ds.AddEmptyRow(aType.Reference);
			string space = "";
			for (int i = 0; i < aLevel; i++)
				space += ". ";
			string name = space + aType.Name;
			ds.SetValue(row, "Name", name);

			for (int i = 0; i < aType.Children.Count; i++)
			{
				MonetaryType chType = (MonetaryType) aType.Children[i];
				CreateTreeStyleDataSet(ds, chType, aLevel + 1);
			}
		}

		/// <summary>
		/// Static counterpart of CreateEmptyValuesDataSet for callers without an instance; it uses
		/// the two-argument CreateDataSet overload.
		/// </summary>
		public static AlfaDataSet CreateValueDataSet(IAlfaContext aCntx)
		{
			AlfaDataSet ds = aCntx.CreateDataSet("", "");
			ds.AddColumn("Owner", AlfaValueType.Reference, false);
			ds.AddColumn("MonetaryType", AlfaValueType.Reference, false);
			ds.AddColumn("Year", AlfaValueType.Integer, false);
			ds.AddColumn("MonetaryCodeId", AlfaValueType.String, false);
			ds.AddColumn("Value", AlfaValueType.Real, false);
			ds.AddColumn("Currency", AlfaValueType.Reference, false);

			return ds;
		}

		/// <summary>
		/// Rolls up every real column of each top-level row that has a reference and children,
		/// writing the sums into each parent row through the whole tree.
		/// </summary>
		public static void AggregateTreeCosts(AlfaDataSet ds)
		{
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow  row = ds[i];
				if (row.Reference.IsEmpty || row.Parent != null || row.Rows == null || row.Rows.Count == 0)
					continue;
				for (int j = 0; j < ds.Columns.Count; j++)
				{
					if (row[j] is AlfaRealValue)
						AggregateTreeCosts(row, j, true);
				}
			}
		}
		
		/// <summary>
		/// Like AggregateTreeCosts, but writes the sum only into the top-level rows; child rows
		/// keep their own values.
		/// </summary>
		public static void AggregateTreeCostsToTopRows(AlfaDataSet ds)
		{
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaDataSetRow row = ds[i];
				if (row.Reference.IsEmpty || row.Parent != null || row.Rows == null || row.Rows.Count == 0)
					continue;

				ds.GetRefImageValue(i, "Currency");

				for (int j = 0; j < ds.Columns.Count; j++)
				{
					if (row[j] is AlfaRealValue)
					{
						double sum = AggregateTreeCosts(row, j, false);
						row[j].Set(sum);
					}
				}
			}
		}

		/// <summary>
		/// Post-order sum in which double.MinValue means empty: a row with no value whose children
		/// hold 10 and empty gets 10, and a row of 5 with children 10 and 20 gets 35. If no child
		/// contributes, the row's own value is returned and nothing is written. With bSetRowValue
		/// false only the return value carries the sum.
		/// </summary>
		public static double AggregateTreeCosts(AlfaDataSetRow aRow, int aColIndex, bool bSetRowValue)
		{
			double cost = aRow.GetReal(aColIndex);
			if (aRow.Rows != null && aRow.Rows.Count > 0)
			{
				double chSum = double.MinValue;
				for (int i = 0; i < aRow.Rows.Count; i++)
				{
					double curVal = AggregateTreeCosts(aRow.Rows[i], aColIndex, bSetRowValue);
					if (curVal == double.MinValue)
						continue;
					if (chSum != double.MinValue)
						chSum += curVal;
					else
						chSum = curVal;
				}
				if (chSum != double.MinValue)
				{
					if (cost != double.MinValue)
						cost += chSum;
					else
						cost = chSum;

					if (bSetRowValue)
						aRow[aColIndex].Set(cost);
				}
			}
			return cost;
		}

		/// <summary>
		/// Rolls up every real column below one row, writing the sums at each level.
		/// </summary>
		public static void AggregateTreeCosts(AlfaDataSetRow aRow)
		{
			for (int j = 0; j < aRow.Values.Count; j++)
			{
				if (aRow[j] is AlfaRealValue)
					AggregateTreeCosts(aRow, j, true);
			}
		}

		/// <summary>
		/// Converts each row's Value in place, using the row's Year for the rate, and marks the row
		/// with the target currency. Empty and zero values and rows without a currency keep their
		/// currency, and rows already in the target currency are untouched.
		/// </summary>
		public void ConvertValuesToCurrency(AlfaDataSet ds, AlfaReference aToCurRef)
		{
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;
			for (int i = 0; i < ds.Count; i++)
			{
				double val = ds.GetReal(i, "Value");
				if (val == double.MinValue || val == 0)
					continue;
				AlfaReference valCurRef = ds.GetReference(i, "Currency");
				if (valCurRef.IsEmpty)
					continue;
				if (!valCurRef.Equals(aToCurRef))
				{
					int year = ds.GetInt(i, "Year");
					val = curManager.ConvertCurrency(valCurRef, aToCurRef, val, year);
					ds.PutValue(i, "Value", val);
					ds.PutValue(i, "Currency", aToCurRef);
				}
			}
		}

		/// <summary>
		/// Reads the ReadOnlyCostTypes list from the configuration found for the object.
		/// </summary>
		public AlfaRefArray GetReadOnlyCostTypes(AlfaReference anObjRef)
		{
			ClassConfigurationManager confManager = new ClassConfigurationManager(cntx);
			AlfaRefArray costTypes = confManager.GetConfRefArray(anObjRef, "ReadOnlyCostTypes");
			return costTypes;
		}

		/// <summary>
		/// Maps each cost type to the CostTypeReadOnly object that names it for this owner;
		/// Dictionary.Add throws if two rows name the same cost type.
		/// </summary>
		public Dictionary<AlfaReference, AlfaReference> GetCostTypeReadOnlyObjects(AlfaReference aBaseObj)
		{
			AlfaSql sql = new AlfaSql("CostTypeReadOnly", "CostType", "");
			sql.Where = "Owner Contains " + aBaseObj.ToSqlString();
			AlfaDataSet ds = cntx.GetDataSet(sql);

			Dictionary<AlfaReference, AlfaReference> toRet = new Dictionary<AlfaReference, AlfaReference>();
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference roRef = ds[i].Reference;
				AlfaReference ctRef = ds.GetReference(i, "CostType");
				toRet.Add(ctRef, roRef);
			}

			return toRet;
		}

		/// <summary>
		/// Combines the configured read-only cost types with those named by CostTypeReadOnly
		/// objects, extending the list returned by GetReadOnlyCostTypes.
		/// </summary>
		public AlfaRefArray GetAllReadOnlyCostTypes(AlfaReference anObjRef)
		{
			AlfaRefArray toRet = GetReadOnlyCostTypes(anObjRef);
			Dictionary<AlfaReference, AlfaReference> cosTypeRORefs = GetCostTypeReadOnlyObjects(anObjRef);
			foreach (AlfaReference refKey in cosTypeRORefs.Keys)
				toRet.Adjoin(refKey);

			return toRet;
		}

		protected IAlfaContext cntx;
		protected CurrencyManager curManager;
		protected Currency defaultCurrency;
		/// <summary>
		/// Filter state for ReadValues; empty arrays and int.MinValue years mean no filter on that
		/// column.
		/// </summary>
		protected AlfaRefArray refObjects = new AlfaRefArray();
		protected AlfaRefArray monetaryTypes = new AlfaRefArray();
		protected AlfaStrArray monetaryCodeIds = new AlfaStrArray();
		protected int startYear = int.MinValue;
		protected int endYear = int.MinValue;
		protected string columns = "";
		protected string monetaryUnit = "T€";
		/// <summary>
		/// Maps owner references to allocation percentages; a null or empty table makes
		/// ApplyCostAllocation do nothing.
		/// </summary>
		protected Hashtable costAllocation = new Hashtable();

		/// <summary>
		/// Columns ReadValues selects; every constructor and Reset set columns back to this list.
		/// </summary>
		private static string defaultColumns = "Owner,MonetaryType,Year,MonetaryCodeId,Value,Currency";
	}
}
