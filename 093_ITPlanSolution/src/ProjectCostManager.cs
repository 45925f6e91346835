/*
 * Builds yearly cost figures for projects and writes or shows them. One path turns the values read
 * for a project and its child projects into a tree data set with summary rows, converted to one
 * currency. Another spreads skill requests and IT resources over fiscal years as daily costs. The
 * transfer methods fold those costs, or a business case's values, into the project's "Request"
 * values and store them in one transaction. Each transfer calls Reset on the inherited mm and sets
 * its filters again before every ReadValues, so the order of those steps decides what is read. The
 * bucket methods list and rewrite a project's percentage allocations.
 */
using QuanoLix;
using AlfaCore;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ITPlanSolution
{
	/// <summary>
	/// Works through the inherited cntx and mm members. The static cost methods need only a
	/// context, so other code can call them without an instance.
	/// </summary>
	public class ProjectCostManager : MonetaryObjectManager
	{
		public ProjectCostManager(IAlfaContext? aCntx) : base(aCntx) { }
		/// <summary>
		/// Returns a tree of rows. Each project node gets a header row followed by one row per root
		/// investment cost type. A summary block is placed above them, with a summary header and
		/// one total row per root type. Cells hold values in the default currency. The two
		/// hashtables link the value rows to the data-set rows: hash finds the detail row for an
		/// owner and cost type, and valueHash collects the totals that the header and summary rows
		/// show.
		/// </summary>
		public AlfaDataSet CreateHierarchyCostDataSet(AlfaReference aProjectRef)
		{
			MonetaryTypeConfig mtCfg = mm.GetInvestmentCostTypes("Project");
			AlfaDataSet ds = CreateEmptyCostDataSet(true, true, false);
			ds.IsTree = true;

			AlfaDataTree tree = new AlfaDataTree();
			// Walks from aProjectRef down through the Project:Parent link and loads Name and
			// Stereotype, so every descendant project becomes a node.
			tree.AddClassEntry("Project", "Project:Parent", "Name,Stereotype");
			cntx.GetDataTree(aProjectRef, tree );
			AlfaDataTreeNodeArray treeNodes = tree.GetAllNodes();

			AlfaRefArray refArr = treeNodes.GetReferences();
			// The values are read for every project in the tree, not only for aProjectRef.
			mm.Objects.Set(refArr);

			// The year fields are applied only when they are set, meaning not int.MinValue;
			// otherwise the year range already held by mm stays in force.
			if (startYear != int.MinValue)
			{
				mm.StartYear = startYear;
			}

			if (endYear != int.MinValue)
			{
				mm.EndYear = endYear;
			}

			AlfaDataSet valueDs = mm.ReadValues();

			Hashtable hash = new Hashtable();
			Hashtable valueHash = new Hashtable();

			Font font = cntx.ModelSource.GuiScheme.CaptionBarFont.CreateFont();
			AlfaDataSetRow row = null;

			// FN and SN are both built from (-1, -1). They are used only as hash-key parts: FN as
			// the type part of an owner's all-types total, and SN as the owner part of the summary
			// totals.
			AlfaReference FN = new AlfaReference(-1, -1);
			AlfaReference SN = new AlfaReference(-1, -1);

			for (int i = 0; i < treeNodes.Count; i++)
			{
				AlfaDataTreeNode treeNode = treeNodes[i];
                string name = treeNode.GetString("Name");
                string stereotype = treeNode.GetString("Stereotype");
                AlfaReference treeNodeRef = treeNode.Reference;

				row = ds.AddEmptyRow();
				ds.SetValue(row, "Name", name);
				ds.SetValue(row, "Currency", mm.DefaultCurrency.RefImage);
				row.RowInfo = new AlfaDataSetRowInfo(font);
				// The node header row is registered under (node, FN), so it shows the node's total
				// over all cost types.
				AddRowToValueHash(FN, ds, row, treeNodeRef, valueHash);

				for (int j = 0; j < mtCfg.RootTypes.Count; j++)
				{
					MonetaryType monetaryType = mtCfg.RootTypes[j];
                    row = ds.AddEmptyRow();
                    // The type row is registered in hash under the node and the cost type, which
                    // the value loop below uses to find the cell row.
                    CreateTypeRowStructure(monetaryType, ds, row, treeNodeRef, hash);	
				}
			}

			// InsertRow(i) puts the summary type rows at indices 0..n-1, ahead of all node rows
			// and in root-type order. For example, with two root types the summary rows land at 0
			// and 1, and the insert at index 0 below pushes them to 1 and 2.
			for (int i = 0; i < mtCfg.RootTypes.Count; i++)
			{
				MonetaryType monetaryType = mtCfg.RootTypes[i];
                row = ds.InsertRow(i);
                CreateRowStructureWithValueHash(monetaryType, ds, row, SN, valueHash);
			}

			string projName = cntx.GetStrValue(aProjectRef, "Name");
			projName = projName + " (" + SolTr.Translate("Summary") + ")";
			// The summary header goes at index 0 and is registered under (SN, FN), so it shows the
			// grand total of every value placed.
			row = ds.InsertRow(0);
			ds.SetValue(row, "Name", projName);
			ds.SetValue(row, "Currency", mm.DefaultCurrency.RefImage);
			row.RowInfo = new AlfaDataSetRowInfo(font);
			AddRowToValueHash(FN, ds, row, SN, valueHash);
		
			CurrencyManager cMgr = mm.CurrencyManager;
            for (int i = 0; i < valueDs.Count; i++)
			{
				AlfaReference valueRef = valueDs[i].Reference;
                var year = valueDs.GetInt(i, "Year");
                // Rows with no year or no value (int.MinValue or double.MinValue) are skipped and
                // add to no total.
                if (year != int.MinValue)
				{
                    double value = valueDs.GetReal(i, "Value");

					if (value != double.MinValue)
					{
                        AlfaReference currency = valueDs.GetReference(i, "Currency");

						// The conversion uses the value's own year. The Currency column of valueDs
						// is rewritten too, so later reads of that row see the default currency.
						if (!currency.Equals(mm.DefaultCurrency.Reference))
						{
							value = cMgr.ConvertCurrency(currency, mm.DefaultCurrency.Reference, value, year);
							valueDs.PutValue(i, "Currency", mm.DefaultCurrency.Reference);
						}
						
						AlfaReference ownerRef = valueDs.GetReference(i, "Owner");
						AlfaReference mtRef = valueDs.GetReference(i, "MonetaryType");
                        string mCtrId = valueDs.GetString(i, "MonetaryCodeId");

						// The column is found from the code id and year. When it returns -1, the
						// value gets no cell and also adds to none of the three totals.
						int colIndex = GetColumnIndex(ds, mCtrId, year);

						if (colIndex != -1)
						{
							string key = MonetaryObjectManager.CreateSemObjectCostHashKey(ownerRef, mtRef);
							row = (AlfaDataSetRow)hash[key];

							// With no detail row for this owner and type, no cell is written, but
							// the value still feeds the totals below.
							if (row != null)
							{
                                // Each value column is followed by a column that holds the
                                // reference of the stored value object.
                                row[colIndex].Set(value);
								row[colIndex + 1].Set(valueRef);
							}

							// Three running sums: the owner's total over all types, the summary
							// per cost type, and the grand total.
							AddHashValue(valueHash, ownerRef, mCtrId, year, FN, value);
							AddHashValue(valueHash, SN, mCtrId, year, mtRef, value);
							AddHashValue(valueHash, SN, mCtrId, year, FN, value);
						}

					}
				}
			}

            // EnumerateLevels returns how many tree levels the rows form, and TreeLevel is set one
            // higher.
            int nTreeLevels = ds.EnumerateLevels();
			ds.Info.TreeLevel = nTreeLevels + 1;

			return ds;
		}

		/// <summary>
		/// Single-project form; it wraps the reference in an array and keeps the external rate.
		/// </summary>
		public static AlfaDataSet GetSkillRequestCosts(IAlfaContext aCntx, AlfaReference aPrjRef, int aStartYear, int anEndYear, AlfaRefArray costTypeRefs, double aSkillExternalRate)
		{
			AlfaRefArray projectRefs = new AlfaRefArray(aPrjRef);
            return GetSkillRequestCosts(aCntx, projectRefs, aStartYear, anEndYear, costTypeRefs, aSkillExternalRate);
        }
        /// <summary>
        /// Returns one value row per request and per fiscal year in aStartYear..anEndYear that the
        /// request overlaps. Owner is the request's project and Value is a cost rounded to 2
        /// decimals. A rate of double.MinValue means each request's own Rate is used; any other
        /// value replaces every request's rate.
        /// </summary>
        public static AlfaDataSet GetSkillRequestCosts(IAlfaContext aCntx, AlfaRefArray projectRefs, int aStartYear, int anEndYear, AlfaRefArray costTypeRefs, double aSkillExternalRate)
        {
            // With no projects, an empty data set comes back and no query runs.
            if (projectRefs.Count == 0)
            {
				return aCntx.CreateDataSet();
            }
            AlfaSql sql = new AlfaSql("SkillRequest", "CostType,StartDate,EndDate,Type,Count,Rate,Currency,Project");
			// Requests must belong to one of the projects and, when cost types are given, also
			// have one of those cost types. An empty costTypeRefs applies no cost-type filter.
			sql.Where = "(AND Project ContainsOR " + projectRefs.ToSqlString();
			if (costTypeRefs.Count > 0)
			{
				sql.Where += " CostType ContainsOR " + costTypeRefs.ToSqlString();
			}
			sql.Where += " )";
            AlfaDataSet requestDs = aCntx.GetDataSet(sql);
            AlfaDataSet ds = MonetaryManager.CreateValueDataSet(aCntx);
            MonetaryManagerDef mmDef = MonetaryManagerDef.GetDefinition(aCntx);
            for (int i = 0; i < requestDs.Count; i++)
			{
				AlfaReference costType = requestDs.GetReference(i, "CostType");
				// Requests without a cost type produce no rows.
				if (!costType.IsEmpty)
				{
					AlfaReference currency = requestDs.GetReference(i, "Currency");
                    double count = requestDs.GetReal(i, "Count");
					double rate = aSkillExternalRate;
					if (rate == double.MinValue)
					{
                        rate = requestDs.GetReal(i, "Rate");
					}

					DateTime start = requestDs.GetDate(i, "StartDate");
					DateTime end = requestDs.GetDate(i, "EndDate");

					// A request counts only when count, rate and both dates are defined and count
					// and rate are non-zero.
					if (count != double.MinValue && count != 0 && rate != double.MinValue && rate != 0 && start != DateTime.MinValue && end != DateTime.MinValue)
					{
                        int startYear = mmDef.FiscalYearDef.GetFiscalYear(start);
                        int endYear = mmDef.FiscalYearDef.GetFiscalYear(end);
                        // Skips requests whose fiscal-year span does not meet the requested range
                        // at all.
                        if (startYear <= anEndYear && endYear >= aStartYear)
						{
							string type = requestDs.GetString(i, "Type", false);

							double ndays = count;

							// For the ManDays type, count is a total of man-days and is turned
							// into a load per working day. For any other type, count is already
							// that load.
							if (type != SkillRequest.ManDaysType)
							{
								ndays = count;
							}
							else
							{
								double mda = count;

                                TimeSpan diff = end.Subtract(start);
                                // Both dates are included. For example, Jan 1 to Jan 14 gives 14
                                // days, and an end before the start is clamped to 1 day.
                                int totalDays = diff.Days + 1;

                                if (totalDays <= 0)
                                {
                                    totalDays = 1;
                                }

								// Working days are estimated as five sevenths of the calendar
								// days. For 14 days that is 10, so 10 man-days give a load of 1.0
								// per working day.
								double wnd = totalDays * 5.0 / 7.0;

                                if (wnd == 0)
                                {
                                    wnd = 1;
                                }

                                ndays = mda / wnd;
							}

							if (ndays != 0)
							{
								// Years before the request's start year are skipped, and the loop
								// stops after its end year. Only years inside both ranges produce
								// rows.
								for (int y = aStartYear; y <= anEndYear; y++)
								{
									int nDaysThisYear = 0;

									if (y < startYear)
									{
										continue;
									}
									else if (y > endYear)
									{
										break;
									}
                                    DateTime yearStart = mmDef.FiscalYearDef.GetYearStart(y);
                                    DateTime yearEnd = mmDef.FiscalYearDef.GetYearEnd(y);

                                    // Four cases: a request inside one fiscal year uses its own
                                    // span; its first year runs from start to the year end; its
                                    // last year runs from the year start to end; years in between
                                    // take the full fiscal year. Each count includes both end
                                    // days.
                                    if (y == startYear && y == endYear)
									{
										nDaysThisYear = end.Subtract(start).Days + 1;
                                        if(nDaysThisYear <= 0)
										{
											nDaysThisYear = 1;
										}

                                    }
                                    else if (y == startYear)
									{
										nDaysThisYear = yearEnd.Subtract(start).Days + 1;
									}
									else if (y == endYear)
									{
										nDaysThisYear = end.Subtract(yearStart).Days + 1;
									}
									else
									{
										nDaysThisYear = yearEnd.Subtract(yearStart).Days + 1;
									}

									if (nDaysThisYear != 0)
									{
										// Calendar days are scaled to working days and multiplied
										// by load and rate. For example, 14 days at a load of 1.0
										// and a rate of 800 give 14 × 5/7 × 1.0 × 800 = 8000.
										double cost = nDaysThisYear * 5.0 / 7.0 * ndays * rate;
										cost = Math.Round(cost, 2);
										AlfaDataSetRow row = ds.AddEmptyRow();

										AlfaReference refp = requestDs.GetReference(i, "Project");
										ds.SetValue(row, "Owner", refp);
                                        ds.SetValue(row, "MonetaryType", costType);
                                        ds.SetValue(row, "Year", y);
                                        // The rows carry an empty code id and the request's own
                                        // currency; no conversion is done here.
                                        ds.SetValue(row, "MonetaryCodeId", string.Empty);
                                        ds.SetValue(row, "Value", cost);
                                        ds.SetValue(row, "Currency", currency);

                                    }
							    }
							}
						}
					}
				}
			}

			return ds;
		}

		/// <summary>
		/// Passes double.MinValue as the external rate, so each request's stored Rate is used.
		/// </summary>
		public static AlfaDataSet GetSkillRequestCosts(IAlfaContext aCntx, AlfaReference aProjectRef, int aStartYear, int anEndYear, AlfaRefArray costTypeRefs)
        {
            AlfaRefArray projectRefs = new AlfaRefArray(aProjectRef);
            return GetSkillRequestCosts(aCntx, projectRefs, aStartYear, anEndYear, costTypeRefs, double.MinValue);
        }
        /// <summary>
        /// Rebuilds the project's "Request" values for the given years from skill-request and
        /// resource costs. A value is kept per cost type and year, in the currency that type
        /// already uses on the project. Existing Request values that get no new cost end at 0 and
        /// are written as undefined by UpdateMonetaryValues.
        /// </summary>
        public void TransferCostsFromResources(AlfaReference aProjectRef, int aStartYear, int anEndYear)
		{
            // Takes every type reference from the auto configuration of the project investment
            // cost types. These types filter the reads and the cost queries below.
            AlfaRefArray mtRefs = mm.GetInvestmentCostTypes("Project").CreateAutoConfig().GetAllTypeReferences();

            mm.Reset();
            mm.Objects.Add(aProjectRef);
            mm.MonetaryTypes.Set(mtRefs);
            mm.StartYear = aStartYear;
            mm.EndYear = anEndYear;
            AlfaDataSet valueDs = mm.ReadValues();

            Hashtable mtCurHash = new Hashtable();

            for (int i = 0; i < valueDs.Count; i++)
            {
                AlfaReference valueRef = valueDs[i].Reference;
                AlfaReference mtRef = valueDs.GetReference(i, "MonetaryType");
                AlfaReference curr = valueDs.GetReference(i, "Currency");
                // Records one currency per cost type from the project's current values; when a
                // type has several rows, the last one read wins.
                mtCurHash[mtRef] = curr;
            }

            // Reset clears the earlier filters; the second read adds the "Request" code id so only
            // the existing Request values come back.
            mm.Reset();
            mm.Objects.Add(aProjectRef);
            mm.MonetaryTypes.Set(mtRefs);
            mm.MonetaryCodeIds.Add("Request");
            mm.StartYear = aStartYear;
            mm.EndYear = anEndYear;
            valueDs = mm.ReadValues();

            Hashtable requestHash = new Hashtable();

            for (int i = 0; i < valueDs.Count; i++)
            {
                AlfaReference reqValRef = valueDs[i].Reference;
                AlfaReference mtRef = valueDs.GetReference(i, "MonetaryType");
                AlfaReference curr = valueDs.GetReference(i, "Currency");
                // Keys have the form "<type reference>_<year>", and the cost loop below builds
                // them the same way.
                string key = mtRef.ToString();
                int year = valueDs.GetInt(i, "Year");
                key = key + "_" + year.ToString();

                // Only the first stored value per type and year is kept. Its Reference is reused
                // so Update changes that object, and its value starts at 0 so the new costs
                // replace it instead of adding to it.
                if (requestHash[key] == null)
                {
                    MonetaryValue mv = new MonetaryValue();
                    mv.MonetaryCodeId = "Request";
                    mv.Owner = aProjectRef;
                    mv.MonetaryUnit = mm.MonetaryUnit;
                    mv.Year = year;
                    mv.MonetaryType = mtRef;
                    mv.Value = 0;
                    mv.Reference = reqValRef;
                    mv.Currency = curr;
                    requestHash.Add(key, mv);
                }
            }

            AlfaDataSet requestDs = GetSkillRequestCosts(cntx, aProjectRef, aStartYear, anEndYear, mtRefs);
            AlfaDataSet resourceDs = GetResourceCosts(cntx, aProjectRef, aStartYear, anEndYear, mtRefs);
            // Resource rows are appended to the request rows so one loop sums both sources.
            requestDs.AddDataSet(resourceDs, false);
            CurrencyManager cMgr = this.mm.CurrencyManager;

            for (int i = 0; i < requestDs.Count; i++)
            {
                double value = requestDs.GetReal(i, "Value");

                if (value != double.MinValue)
                {
                    AlfaReference mtRef = requestDs.GetReference(i, "MonetaryType");
                    int year = requestDs.GetInt(i, "Year");
                    AlfaReference targetCurr = mtCurHash[mtRef] as AlfaReference;
                    AlfaReference curr = requestDs.GetReference(i, "Currency");

                    // Converts only when the type already has a currency on the project that
                    // differs from the cost's. Otherwise the cost stays in its own currency, which
                    // a newly created value then takes.
                    if (!AlfaReference.IsNullOrEmpty(targetCurr) && !targetCurr.Equals(curr))
                    {
                        value = cMgr.ConvertCurrency(curr, targetCurr, value, year);
                        curr = targetCurr;
                    }

                    string key = mtRef.ToString() + "_" + year.ToString();

                    MonetaryValue mv = (MonetaryValue)requestHash[key];

                    if (mv == null)
                    {
                        // A type and year with no stored Request value gets a new value without a
                        // Reference.
                        mv = new MonetaryValue();

                        mv.MonetaryCodeId = "Request";
                        mv.Owner = aProjectRef;
                        mv.MonetaryUnit = this.mm.MonetaryUnit;
                        mv.Year = year;
                        mv.MonetaryType = mtRef;
                        mv.Value = 0;
                        mv.Currency = curr;

                        requestHash.Add(key, mv);
                    }

                    // Costs for the same type and year add up: all requests and resources of that
                    // type in that year end in one value.
                    mv.Value += value;
                }
            }

            UpdateMonetaryValues(requestHash);
        }

        /// <summary>
        /// Same year spreading as the skill-request version, but the cost is whole calendar days ×
        /// count × rate, with no working-day factor or man-day case. Owner comes from the
        /// resource's Requestor. For example, 10 days with count 2 and rate 100 give 2000. Note the
        /// parameter order here: cost types come before the years.
        /// </summary>
        public static AlfaDataSet GetResourceCosts(IAlfaContext aCntx, AlfaRefArray projectRefs, AlfaRefArray costTypeRefs, int aStartYear, int anEndYear)
		{
            if (projectRefs.Count == 0)
            {
                // With no projects, an empty data set comes back and no query runs.
                return aCntx.CreateDataSet();
            }
			AlfaSql sql = new AlfaSql("ITResource", "CostType,StartDate,EndDate,Count,Rate,Currency,Requestor");
            // Resources are matched on Requestor instead of Project; the optional cost-type filter
            // works as in the skill-request query.
            sql.Where = "(AND Requestor ContainsOR " + projectRefs.ToSqlString();
            if (costTypeRefs.Count > 0)
            {
                sql.Where += " CostType ContainsOR " + costTypeRefs.ToSqlString();
            }
            sql.Where += " )";
            AlfaDataSet resourceDs = aCntx.GetDataSet(sql);
			AlfaDataSet ds = MonetaryManager.CreateValueDataSet(aCntx);

			MonetaryManagerDef mmDef = MonetaryManagerDef.GetDefinition(aCntx);

			for (int i = 0; i < resourceDs.Count; i++)
			{
				AlfaReference costType = resourceDs.GetReference(i, "CostType");
				if (!costType.IsEmpty)
				{
					AlfaReference currency = resourceDs.GetReference(i, "Currency");
					double count = resourceDs.GetReal(i, "Count");
					double rate = resourceDs.GetReal(i, "Rate");

					DateTime start = resourceDs.GetDate(i, "StartDate");
					DateTime end = resourceDs.GetDate(i, "EndDate");

					if (count != double.MinValue && count != 0 && rate != double.MinValue && rate != 0 && start != DateTime.MinValue && end != DateTime.MinValue)
					{
                        int startYear = mmDef.FiscalYearDef.GetFiscalYear(start);
                        int endYear = mmDef.FiscalYearDef.GetFiscalYear(end);

                        // Resources whose fiscal years miss the requested range are skipped before
                        // the year loop.
                        if (startYear <= anEndYear && endYear >= aStartYear)
						{
							for (int y = aStartYear; y <= anEndYear; y++)
							{
								int nDaysThisYear = 0;

								if (y < startYear)
								{
									continue;
								}
								else if (y > endYear)
								{
									break;
								}
                                DateTime yearStart = mmDef.FiscalYearDef.GetYearStart(y);
                                DateTime yearEnd = mmDef.FiscalYearDef.GetYearEnd(y);

                                // Same four-way day count as for skill requests; a span inside one
                                // year with the end before the start is clamped to one day.
                                if (y == startYear && y == endYear)
								{
									nDaysThisYear = end.Subtract(start).Days + 1;
									if(nDaysThisYear <= 0)
									{
										nDaysThisYear = 1;
									}
								}
								else if (y == startYear)
								{
									nDaysThisYear = yearEnd.Subtract(start).Days + 1;
								}
								else if (y == endYear)
								{
									nDaysThisYear = end.Subtract(yearStart).Days + 1;
								}
								else
								{
									nDaysThisYear = yearEnd.Subtract(yearStart).Days + 1;
								}

								if (nDaysThisYear != 0)
								{
									double cost = nDaysThisYear * count * rate;
									cost = Math.Round(cost, 2);
									AlfaDataSetRow row = ds.AddEmptyRow();

									AlfaReference refp = resourceDs.GetReference(i, "Requestor");
									ds.SetValue(row, "Owner", refp);
									ds.SetValue(row, "MonetaryType", costType);
									ds.SetValue(row, "Year", y);
									ds.SetValue(row, "MonetaryCodeId", string.Empty);
									ds.SetValue(row, "Value", cost);
									ds.SetValue(row, "Currency", currency);
								}
							}
						}
					}
				}
			}

			return ds;
		}

        /// <summary>
        /// Single-project form; it reorders the arguments for the array overload, which takes cost
        /// types before the years.
        /// </summary>
        public static AlfaDataSet GetResourceCosts(IAlfaContext aCntx, AlfaReference aProjectRef, int aStartYear, int anEndYear, AlfaRefArray costTypeRefs)
        {
            AlfaRefArray projectRefs = new AlfaRefArray(aProjectRef);
			return GetResourceCosts(aCntx, projectRefs, costTypeRefs, aStartYear, anEndYear);   
        }

        /// <summary>
        /// Replaces the project's "Request" values with the values read from the project's business
        /// case object for the same cost types and years. They are converted to the currency each
        /// type already uses on the project. As with the resource transfer, existing Request values
        /// that get no business case amount end at 0.
        /// </summary>
        public void TransferFromBusinessCase(AlfaReference aProjectRef, int aStartYear, int anEndYear)
		{
            AlfaReference bcRef = BusinessCaseManager.GetBusinessCaseObject(cntx, aProjectRef);
            // Unlike the resource transfer, these are the type references of the configuration
            // itself, not of its auto configuration.
            AlfaRefArray mtRefs = mm.GetInvestmentCostTypes("Project").GetAllTypeReferences();

            mm.Reset();
            mm.Objects.Add(aProjectRef);
            mm.MonetaryTypes.Set(mtRefs);
            mm.StartYear = aStartYear;
            mm.EndYear = anEndYear;
            AlfaDataSet valueDs = mm.ReadValues();

            Hashtable mtCurHash = new Hashtable();

            for (int i = 0; i < valueDs.Count; i++)
            {
                AlfaReference valueRef = valueDs[i].Reference;
                AlfaReference mtRef = valueDs.GetReference(i, "MonetaryType");
                AlfaReference curr = valueDs.GetReference(i, "Currency");
                mtCurHash[mtRef] = curr;
            }

            Hashtable requestHash = new Hashtable();
            mm.MonetaryCodeIds.Add("Request");
            // No Reset runs before this read, so it keeps the project, types and years set above
            // and adds only the "Request" code-id filter.
            valueDs = mm.ReadValues();
            
            for (int i = 0; i < valueDs.Count; i++)
            {
                AlfaReference reqValRef = valueDs[i].Reference;
                AlfaReference mtRef = valueDs.GetReference(i, "MonetaryType");
                AlfaReference curr = valueDs.GetReference(i, "Currency");
                string key = mtRef.ToString();
                int year = valueDs.GetInt(i, "Year");
                key = key + "_" + year.ToString();

                // The first stored Request value per type and year is kept with its Reference and
                // starts at 0, so the business case amounts replace the old figure.
                if (requestHash[key] == null)
                {
                    MonetaryValue mv = new MonetaryValue();
                    mv.MonetaryCodeId = "Request";
                    mv.Owner = aProjectRef;
                    mv.MonetaryUnit = this.mm.MonetaryUnit;
                    mv.Year = year;
                    mv.MonetaryType = mtRef;
                    mv.Value = 0;
                    mv.Currency = curr;
                    mv.Reference = reqValRef;
                    requestHash.Add(key, mv);
                }
            }

            // Reset clears the code-id filter, so this read takes the business case object's
            // values for the same types and years without restricting code ids.
            mm.Reset();
            mm.Objects.Add(bcRef);
            mm.MonetaryTypes.Set(mtRefs);
            mm.StartYear = aStartYear;
            mm.EndYear = anEndYear;
            valueDs = mm.ReadValues();

            for (int i = 0; i < valueDs.Count; i++)
            {
                double value = valueDs.GetReal(i, "Value");

                if (value != double.MinValue)
                {
                    AlfaReference mtRef = valueDs.GetReference(i, "MonetaryType");
                    AlfaReference curr = valueDs.GetReference(i, "Currency");
                    int year = valueDs.GetInt(i, "Year");
                    AlfaReference targetCurr = mtCurHash[mtRef] as AlfaReference;

                    // Converts only when the project already uses a different currency for the
                    // type; otherwise the source currency is kept.
                    if (!AlfaReference.IsNullOrEmpty(targetCurr) && !targetCurr.Equals(curr))
                    {
                        value = mm.CurrencyManager.ConvertCurrency(curr, targetCurr, value, year);
                        curr = targetCurr;
                    }

                    string key = mtRef.ToString() + "_" + year.ToString();

                    MonetaryValue mv = (MonetaryValue)requestHash[key];

                    if (mv == null)
                    {
                        mv = new MonetaryValue();

                        mv.MonetaryCodeId = "Request";
                        mv.Owner = aProjectRef;
                        mv.MonetaryUnit = this.mm.MonetaryUnit;
                        mv.Year = year;
                        mv.MonetaryType = mtRef;
                        mv.Value = 0;
                        mv.Currency = curr;

                        requestHash.Add(key, mv);
                    }

                    // Amounts with the same type and year are summed into one Request value.
                    mv.Value += value;
                }
            }

            UpdateMonetaryValues(requestHash);
        }

		/// <summary>
		/// Writes every MonetaryValue in the table inside one transaction. If any Update throws,
		/// EndTransaction gets false and the exception moves on to the caller.
		/// </summary>
		protected void UpdateMonetaryValues(Hashtable mvHash)
		{
            cntx.StartTransaction();
            bool succeded = false;

            try
            {
                IDictionaryEnumerator e = mvHash.GetEnumerator();

                while (e.MoveNext())
                {
                    string key = (string)e.Key;
                    MonetaryValue mv = (MonetaryValue)e.Value;

                    // A zero total is stored as double.MinValue, the undefined marker, so a value
                    // that lost all its costs is written as empty instead of 0.
                    if (mv.Value == 0)
                    {
                        mv.Value = double.MinValue;
                    }

                    mv.Update(cntx);
                }

                succeded = true;
            }
            finally
            {
                cntx.EndTransaction(succeded);
            }
        }

		/// <summary>
		/// Converts the cost cells of every row below a level-0 row to the default currency and
		/// sets that row's Currency to it. Level-0 rows are only used to find their children and
		/// are not changed themselves.
		/// </summary>
		public void ConvertDataSetToDefaultCurrency(AlfaDataSet ds)
		{
            int currencyIx = ds.GetColIndex("Currency");
            CurrencyManager currMgr = this.mm.CurrencyManager;

            for (int row = 0; row < ds.Count; row++)
            {
                if (ds[row].Level == 0)
                {
                    AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                    ds[row].GetAllChildRows(rows);

                    for (int i = 0; i < rows.Count; i++)
                    {
                        // Rows without a currency are left as they are.
                        AlfaReference currRef = rows[i].GetRefImageValue(currencyIx).Reference;

                        if (!currRef.IsEmpty)
                        {
                            for (int col = 0; col < ds.Columns.Count; col++)
                            {
                                AlfaValue aval = rows[i][col];

                                if (aval.Type == AlfaValueType.Real && aval.Defined())
                                {
                                    double val = ((AlfaRealValue)aval).Datum;
                                    // Only columns whose names parse as a year are converted, each
                                    // with its own year's rate; other real columns stay unchanged.
                                    int year = MonetaryObjectManager.GetYearFromString(ds.Columns[col]);

                                    if (year != int.MinValue)
                                    {
                                        val = currMgr.ConvertCurrency(currRef, this.mm.DefaultCurrency.Reference, val, year);
                                        // The Currency cell is set only when at least one year
                                        // column was converted.
                                        rows[i][currencyIx].Set(this.mm.DefaultCurrency.RefImage);
                                        rows[i][col].Set(val);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the buckets that have an allocation for the project. The columns are the requested
        /// bucket properties, then AllocationRef and Allocation. Both property arguments are
        /// comma-separated bucket property names, and the inner join drops buckets with no
        /// allocation row for this project.
        /// </summary>
        public AlfaDataSet CreateBucketsAllocationDataSet(AlfaReference aPrjRef, string aBucketShowProps, string aBucketSortProps)
        {
            AlfaStrArray sortPropsArr = new AlfaStrArray(aBucketSortProps, ',');
            AlfaStrArray dispPropsArr = new AlfaStrArray(aBucketShowProps, ',');
            // The query needs qualified names, so the display list gets the "Bucket." prefix and
            // the two allocation columns.
            dispPropsArr.AddPrefix("Bucket.");
            dispPropsArr.Add("ProjectBucketAllocation.REFSTR");
            dispPropsArr.Add("ProjectBucketAllocation.Allocation");
            sortPropsArr.AddPrefix("Bucket.");
            AlfaSql sql = new AlfaSql("Bucket", dispPropsArr.ToCommaString(), sortPropsArr.ToCommaString());
            sql.Join = "INNERJOIN ProjectBucketAllocation ON Bucket.REFSTR = ProjectBucketAllocation.Bucket";
            sql.Where = string.Format("ProjectBucketAllocation.Project = '{0}'", aPrjRef);
            AlfaDataSet bucketDs = cntx.GetDataSet(sql);
            bucketDs.RenameColumn("ProjectBucketAllocation.REFSTR", "AllocationRef");
            bucketDs.RenameColumn("ProjectBucketAllocation.Allocation", "Allocation");
            AlfaClass bucketClass = cntx.FindClassByName("Bucket");
            // The list is parsed again because the first one now holds prefixed names and the
            // extra allocation columns, and the captions need plain bucket property names.
            dispPropsArr = new AlfaStrArray(aBucketShowProps, ',');
            bucketDs.Info = new AlfaDataSetInfo();
            // Caption i is tied to column i, matching the order in which the display properties
            // were queried.
            for (int i = 0; i < dispPropsArr.Count; i++)
            {
                AlfaProperty prop = bucketClass.GetProperty(dispPropsArr[i]);
                bucketDs.Info.CreateColInfo(cntx.GetPropertyCaption(bucketClass, prop, true), i);
            }
            string allocationCaption = cntx.GetPropertyCaption("ProjectBucketAllocation", "Allocation", true);
            // Uses the model caption for Allocation and falls back to a fixed text when it is
            // blank.
            bucketDs.Info.CreateColInfo(!string.IsNullOrWhiteSpace(allocationCaption) ? allocationCaption : "Cost Allocation Percentage", bucketDs.GetColIndex("Allocation"));
            return bucketDs;
        }

        /// <summary>
        /// Gives every row the same share of 100, for example 100/3 ≈ 33.33 each for three buckets.
        /// Only rows whose value differs exactly are rewritten, both in ds and in storage. The
        /// stored updates run in one transaction, while ds is changed before that transaction
        /// starts.
        /// </summary>
        public void SynchronizeEqualBucketAllocation(AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) { return; }
            double eqAllocation = 100.0 / ds.Count;
            List<AlfaObjectUpdateSql> updateSqls = new List<AlfaObjectUpdateSql>();
            for (int i = 0; i < ds.Count; i++)
            {
                double val = ds.GetReal(i, "Allocation");
                if(val != eqAllocation)
                {
                    AlfaReference allocationRef = ds.GetReference(i, "AllocationRef");
                    AlfaObjectUpdateSql updateSql = new AlfaObjectUpdateSql("ProjectBucketAllocation", allocationRef);
                    updateSql.Update = "Allocation = " + AlfaSql.GetRealNumberSql(eqAllocation);
                    updateSqls.Add(updateSql);
                    ds.PutValue(i, "Allocation", eqAllocation);
                }
            }
            // When every row already holds the equal share, no transaction is opened.
            if(updateSqls.Count == 0) { return; }
            bool succeeded = false;
            cntx.StartTransaction();
            try
            {
                for (int i = 0; i < updateSqls.Count; i++)
                {
                    AlfaObjectUpdateSql updateSql = updateSqls[i];
                    cntx.ModelSource.ExecuteCommandSql(updateSql);
                }
                succeeded = true;
            }
            finally
            {
                cntx.EndTransaction(succeeded);
            }
        }

        /// <summary>
        /// Writes each row's Allocation to its ProjectBucketAllocation object through
        /// AllocationRef, one command per row. An undefined allocation is stored as 0.
        /// </summary>
        public void UpdateBucketAllocation(AlfaDataSet ds)
        {
            if (AlfaDataSet.IsNullOrEmpty(ds)) { return; }
            for (int i = 0; i < ds.Count; i++)
            {
                double val = ds.GetReal(i, "Allocation");
                if(val == double.MinValue) { val = 0; }
                AlfaReference allocationRef = ds.GetReference(i, "AllocationRef");
                AlfaObjectUpdateSql updateSql = new AlfaObjectUpdateSql("ProjectBucketAllocation", allocationRef);
                updateSql.Update = "Allocation = " + AlfaSql.GetRealNumberSql(val);
                cntx.ModelSource.ExecuteCommandSql(updateSql);
            }   
        }
		/// <summary>
		/// "Resources" lists IT resources and skill requests of the project's resource plans by
		/// name. "Cost Types" lists the same records under their cost type names. Both parts get
		/// matching columns before the skill-request rows are appended. Any other report type
		/// returns null.
		/// </summary>
		public AlfaDataSet GetResourcePlanCostDataSet(AlfaReference aPrjRef, string aReportType)
		{
			AlfaDataSet ds = null;

			if (aReportType == "Resources")
			{
				AlfaSql sql = new AlfaSql("ITResource", "ITResource.Name,ITResource.Count,ITResource.Rate,ITResource.Currency,ITResource.StartDate,ITResource.EndDate", "ITResource.Name");
				sql.Join = "INNERJOIN ResourcePlan ON ITResource.Requestor = ResourcePlan.REFSTR";
				sql.Where = string.Format("ResourcePlan.Project = '{0}'", aPrjRef);
				ds = cntx.GetDataSet(sql);

				ds.RenameColumn("ITResource.Name", "Name");
				ds.RenameColumn("ITResource.Count", "Count");
				ds.RenameColumn("ITResource.Rate", "Rate");
				ds.RenameColumn("ITResource.Currency", "Currency");
				ds.RenameColumn("ITResource.StartDate", "StartDate");
				ds.RenameColumn("ITResource.EndDate", "EndDate");
				// IT resources have no Type, so an empty Type column is added to line up with the
				// skill-request columns before AddDataSet.
				ds.AddColumn("Type",AlfaValueType.String, false);

				sql = new AlfaSql("SkillRequest", "SkillRequest.Name,SkillRequest.Count,SkillRequest.Rate,SkillRequest.Currency,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Type,Person.Name,Person.FirstName", "SkillRequest.Name");
				sql.Join = "INNERJOIN ResourcePlan ON SkillRequest.Project = ResourcePlan.REFSTR\r\n";
                // The left join keeps skill requests that have no person.
                sql.Join += "LEFTJOIN Person ON SkillRequest.Person = Person.REFSTR";
				sql.Where = string.Format("ResourcePlan.Project = '{0}'", aPrjRef);

				AlfaDataSet ds2 = cntx.GetDataSet(sql);

				ds2.RenameColumn("SkillRequest.Name", "Name");
				ds2.RenameColumn("SkillRequest.Count", "Count");
				ds2.RenameColumn("SkillRequest.Rate", "Rate");
				ds2.RenameColumn("SkillRequest.Currency", "Currency");
				ds2.RenameColumn("SkillRequest.StartDate", "StartDate");
				ds2.RenameColumn("SkillRequest.EndDate", "EndDate");
				ds2.RenameColumn("SkillRequest.Type", "Type");
				// The person's name and first name are joined with a space, put in parentheses,
				// and then joined onto the request name, so each request row shows its assigned
				// person.
				ds2.JoinColumns("Person.Name,Person.FirstName", "Person.Name", " ");
				ds2.WrapColumn("Person.Name", " (", ")");
				ds2.JoinColumns("Name,Person.Name", "Name");

				ds.AddDataSet(ds2, false);
			} else if(aReportType == "Cost Types")
			{
                AlfaSql sql = new AlfaSql("ITResource", "CostType.Name,ITResource.Count,ITResource.Rate,ITResource.Currency,ITResource.StartDate,ITResource.EndDate", "CostType.Name");
                // The inner join on CostType drops resources that have no cost type.
                sql.Join = "INNERJOIN ResourcePlan ON ITResource.Requestor = ResourcePlan.REFSTR\r\nINNERJOIN CostType ON CostType.REFSTR = ITResource.CostType";
                sql.Where = string.Format("ResourcePlan.Project = '{0}'", aPrjRef);
                ds = cntx.GetDataSet(sql);

                ds.RenameColumn("CostType.Name", "Name");
                ds.RenameColumn("ITResource.Count", "Count");
                ds.RenameColumn("ITResource.Rate", "Rate");
                ds.RenameColumn("ITResource.Currency", "Currency");
                ds.RenameColumn("ITResource.StartDate", "StartDate");
                ds.RenameColumn("ITResource.EndDate", "EndDate");
                ds.AddColumn("Type", AlfaValueType.String, false);

                sql = new AlfaSql("SkillRequest", "CostType.Name,SkillRequest.Count,SkillRequest.Rate,SkillRequest.Currency,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Type,SkillRequest.Skill", "SkillRequest.Name");
                sql.Join = "INNERJOIN ResourcePlan ON SkillRequest.Project = ResourcePlan.REFSTR\r\nINNERJOIN CostType ON CostType.REFSTR = SkillRequest.CostType";
                sql.Where = string.Format("ResourcePlan.Project = '{0}'", aPrjRef);

                AlfaDataSet ds2 = cntx.GetDataSet(sql);

                ds2.RenameColumn("CostType.Name", "Name");
                ds2.RenameColumn("SkillRequest.Count", "Count");
                ds2.RenameColumn("SkillRequest.Rate", "Rate");
                ds2.RenameColumn("SkillRequest.Currency", "Currency");
                ds2.RenameColumn("SkillRequest.StartDate", "StartDate");
                ds2.RenameColumn("SkillRequest.EndDate", "EndDate");
                ds2.RenameColumn("SkillRequest.Type", "Type");
                // Skill was only queried and is removed so the columns match the resource part
                // before the two sets are joined.
                ds2.RemoveColumn("SkillRequest.Skill");

                ds.AddDataSet(ds2, false);
            }

			AlfaDataSet.IsNullOrEmpty(ds);
			return ds;			
		}
    }
}
