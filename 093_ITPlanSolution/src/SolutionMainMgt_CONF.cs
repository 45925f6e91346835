/*
 * Serves three configuration screens: a two-level currency tree, a Gantt chart of exchange rates,
 * and a list of date monitors. Each class binds its public methods to presentation events by
 * attribute, and every handler catches its own exceptions and reports them through the
 * presentation object's ErrorState instead of letting them escape. Currencies form a hierarchy of
 * roots (empty Parent) and units that point to a root, with the EBC flag marking the enterprise
 * base currency. The add, selector, detach and delete handlers keep that shape, partly by running
 * SQL directly against the tables. CurrencyManager provides the base currency, root list,
 * exchange-rate data and code lookup for the grid, the chart and contract migration, while the
 * monitor handlers resolve stored names against the view manager's monitor definitions.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace ITPlanSolution
{
	/**
		PresentationObject handlers
	*/
	#region PresentationObject handlers
	[AlfaClass("PresentationObjectHandler")]
    public class CONF_CurrenciesDataSet : AlfaExecutable
    {
        /// <summary>
        /// Replaced with a new manager on every OnGetData call; the contract-migration action
        /// declares its own local manager and does not touch this field.
        /// </summary>
        private CurrencyManager curMngr = null;
        /// <summary>
        /// Builds the tree in two passes over the currencies, which come back in Name order. Roots
        /// go straight into retDs; units are buffered per parent and attached afterwards, because a
        /// unit can sort before its root (for example "Cent" is read before "Euro"). Non-base roots
        /// get Defined or Undefined in ExchangeRate, base roots get N/A, and units get no rate
        /// text.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                curMngr = new CurrencyManager(this.Cntx);

                AlfaSql ssql = new AlfaSql("Currency", "Name,Code,Symbol,Factor,EBC,IsDefault,Parent", "Name");
                AlfaDataSet ds = Cntx.GetDataSet(ssql);
                // ExchangeRate is not a stored field; it is added here so the empty copy made next
                // already has the column.
                ds.AddColumn("ExchangeRate", AlfaValueType.String,false);

                AlfaDataSet retDs = ds.CreateEmptyCopy(false);
                int rateColIndex = retDs.GetColIndex("ExchangeRate");
                // Maps each root reference to the unit rows read so far for it; the first unit
                // seen for a root creates its list.
                System.Collections.Hashtable parChilds = new System.Collections.Hashtable();
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference parRef = ds.GetReference(i, "Parent");
                    AlfaDataSetRow row = ds[i].CreateCopy(false);
                    if (parRef.IsEmpty) //Parent
                    {
                        row.Category = "PRIM";
                        retDs.Rows.Add(row);

                        // A root that is not the base currency is tagged "PRIM,NONEBC" instead of
                        // plain "PRIM" and gets a rate status from CurrencyManager.
                        if (!ds.GetBool(i, "EBC"))
                        {
                            row.Category = "PRIM,NONEBC";
                            if (curMngr.ExchangeRateDefined(ds[i].Reference))
                                row[rateColIndex].Set(SolTr.Translate("Defined"));
                            else
                            {
                                row[rateColIndex].Set(SolTr.Translate("Undefined"));
                                // Undefined rates are painted white on red so they stand out in
                                // the grid.
                                row.CreateCellInfo(rateColIndex, System.Drawing.Color.White, System.Drawing.Color.Red);
                            }
                        }
                        else
                            row[rateColIndex].Set(SolTr.Translate("N/A"));

                    }
                    else //Child : temporal save
                    {
                        row.Category = "CHILD";
                        AlfaDataSetRowArray rows = parChilds[parRef] as AlfaDataSetRowArray;
                        if (rows == null)
                        {
                            rows = new AlfaDataSetRowArray();
                            parChilds[parRef] = rows;
                        }
                        rows.Add(row);
                    }
                }
                //Adjoin Childs;
                for (int i = 0; i < retDs.Count; i++)
                {
                    // At this point retDs holds only roots, so each root collects its buffered
                    // units. A unit whose Parent matches no root row is never attached and does
                    // not appear.
                    AlfaReference parRef = retDs[i].Reference;
                    AlfaDataSetRowArray childsRows = parChilds[parRef] as AlfaDataSetRowArray;
                    if (childsRows != null)
                    {
                        for (int j = 0; j < childsRows.Count; j++)
                            retDs[i].AddRow(childsRows[j]); 
                    }
                }

                // TreeLevel 2 matches the two levels built above: roots and their units.
                retDs.IsTree = true;
                retDs.ExpandAllRows();
                retDs.Info = new AlfaDataSetInfo();
                retDs.Info.TreeLevel = 2;
                retDs.Info.CreateColInfo(SolTr.Translate("Name"), retDs.GetColIndex("Name"));
                retDs.Info.CreateColInfo(SolTr.Translate("Currency Code"), retDs.GetColIndex("Code"));
                retDs.Info.CreateColInfo(SolTr.Translate("Currency Symbol"), retDs.GetColIndex("Symbol"));
                retDs.Info.CreateColInfo(SolTr.Translate("EBC"), retDs.GetColIndex("EBC"));
                retDs.Info.CreateColInfo(SolTr.Translate("Is Default"), retDs.GetColIndex("IsDefault"));
                retDs.Info.CreateColInfo(SolTr.Translate("Factor"), retDs.GetColIndex("Factor"));
                retDs.Info.CreateColInfo(SolTr.Translate("Currency Exchange Rate"), retDs.GetColIndex("ExchangeRate"));
                retDs.SetTreeColumns("Name");

                // The dataset is assigned only after it is fully built, so a failure partway
                // through leaves the object without data and with ErrorState set.
                anObject.DataSet = retDs;

            }
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }
        /// <summary>
        /// No-op: creating a new currency needs no extra setup here.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) { }
        /// <summary>
        /// Attaches an existing currency (anInfo.Reference) as a unit of the first selected root.
        /// If the attached currency held the EBC flag, the flag moves to that root so the base
        /// stays a root. Any currencies that had the attached one as their parent become roots,
        /// keeping the tree at two levels. Example: adding X, which owns Y and Z, under A leaves Y
        /// and Z as roots.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try 
            {
                AlfaRefArray sel = anObject.GetSelection();
                // Without a selected root there is no parent to attach to, so the action fails
                // with a message.
                if (sel.Count == 0)
                    throw new AlfaSolutionException(SolTr.Translate("Select the primary currency."));

                AlfaInstance ins = Cntx.GetInstanceForUpdate(anInfo.Reference);
                Cntx.PutValue(ins, "Parent", sel[0]);

                if (Cntx.GetBoolValue(ins, "EBC")) //EBC:escoger nueva EBC
                {
                    Cntx.PutValue(ins, "EBC", false);
                    AlfaInstance selIns = Cntx.GetInstanceForUpdate(sel[0]);
                    Cntx.PutValue(selIns, "EBC", true);
                }
                // Runs directly on the DBMS, outside the instance edits above, to release all of
                // this currency's former units in one statement.
                AlfaNativeSql cmd = new AlfaNativeSql(string.Format("UPDATE CURRENCY SET PARENT = NULL WHERE PARENT = '{0}'",anInfo.Reference));
                cmd.ExecutionType = AQLExecutionType.DBMS;
                Cntx.ModelSource.ExecuteCommandSql(cmd);
            }
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }
        /// <summary>
        /// For AddExistingSubCurrency, offers only roots that have no units of their own and are
        /// not the selected root. An attached currency therefore never brings a third level with it
        /// and never becomes its own parent. Other action names get no selector.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler","OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AddExistingSubCurrency")
                {
                    AlfaRefArray sel = anObject.GetSelection();
                    if (sel.Count == 0)
                        throw new AlfaSolutionException(SolTr.Translate("Select the primary currency."));


                    // Reads every currency's Parent; any reference that appears in this column
                    // belongs to a currency that already has units.
                    AlfaSql ssql = new AlfaSql("Currency", "Parent", "");
                    AlfaDataSet ds = Cntx.GetDataSet(ssql);

                    AlfaRefArray refs = ds.GetColumnRefArray("Parent");
                    ssql = new AlfaSql("Currency", "Name,Code,Symbol", "Name");
                    ssql.Where = "Parent IS NULL";
                    ds = Cntx.GetDataSet(ssql);

                    // Iterates backwards so RemoveAt does not shift rows that are still to be
                    // checked.
                    for (int i = ds.Count - 1; i >= 0; i--)
                        if (ds[i].Reference.Equals(sel[0]) || refs.Contains(ds[i].Reference))
                            ds.Rows.RemoveAt(i);

                    anInfo.SelectorInfo.DataSet = ds;
                    // Only one currency can be picked per add.
                    anInfo.SelectorInfo.MultiSelect = false;
                    anInfo.SelectorInfo.Caption = "Select Currency";
                    anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataTree;
                    anInfo.SelectorInfo.SelectableClasses.Add("Currency");
                }
            }
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }
        /// <summary>
        /// Turns a unit back into a root. Factor is cleared together with Parent so the detached
        /// currency keeps no factor relative to its former root.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) 
        {
            try
            {
                AlfaInstance newIns = Cntx.GetInstanceForUpdate(anInfo.Reference);
                if (newIns != null)
                {
                    Cntx.ClearValue(newIns, "Parent");
                    Cntx.ClearValue(newIns, "Factor");
                }
            }
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }
        /// <summary>
        /// The copy takes Code and Symbol from the source, becomes a unit of the source, and is
        /// named after it with " Copy" appended; for example "Euro" gives "Euro Copy" under Euro.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo,AlfaReference aSrcRef)
        {
            try 
            {
                AlfaInstance src = Cntx.GetInstance(aSrcRef);
                if (src != null)
                {
                    Cntx.ModelSource.CopyInstance(src, anInfo.Instance, "Code,Symbol");
                    Cntx.PutValue(anInfo.Instance, "Parent", aSrcRef);
                    Cntx.PutValue(anInfo.Instance, "Name", Cntx.GetStrValue(src, "Name") + " Copy");
                }
            }
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }
        /// <summary>
        /// Only vetoes the delete and removes nothing itself. The base currency is refused
        /// outright. Otherwise the currency and all of its units are checked against five tables
        /// that hold a CURRENCY column, and the first table reporting any use throws with a message
        /// naming that context.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) 
        {
            try
            {
                if (Cntx.GetBoolValue(anInfo.Reference, "EBC"))
                    throw new AlfaSolutionException(SolTr.Translate("The base enterprise currency cannot be deleted."));

                // Units are found through Parent. When there are none, the list holds only the
                // currency itself; for example deleting Euro with unit Cent checks (Cent, Euro).
                AlfaRefArray restRefs = new AlfaRefArray();
                AlfaSql ssql = new AlfaSql("Currency", "Name", "Name");
                ssql.Where = string.Format("Parent = '{0}'", anInfo.Reference);
                AlfaDataSet ds = Cntx.GetDataSet(ssql);
                if (!AlfaDataSet.IsNullOrEmpty(ds)) 
                {
                    restRefs = ds.GetRowsReferences();
                }
                restRefs.Add(anInfo.Reference);

                string cmd = string.Format("SELECT COUNT(CURRENCY) FROM BUDGETVALUE WHERE CURRENCY IN {0}", restRefs.ToString_NativeSql());
                object num = Cntx.ModelSource.DB.ExecuteScalar(cmd);
                // A null or DBNull scalar is treated as no use; only a positive count blocks the
                // delete.
                if (num != null && !(num is DBNull) && (int)num > 0)
                    throw new AlfaSolutionException(SolTr.Translate("The currency or its currency units has already been defined in the context of cost input and cannot be deleted."));

                cmd = string.Format("SELECT COUNT(CURRENCY) FROM SKILLREQUEST WHERE CURRENCY IN {0}", restRefs.ToString_NativeSql());
                num = Cntx.ModelSource.DB.ExecuteScalar(cmd);
                if (num != null && !(num is DBNull) && (int)num > 0)
                    throw new AlfaSolutionException(SolTr.Translate("The currency or its currency units has already been defined in the context of skill requests and cannot be deleted."));

                cmd = string.Format("SELECT COUNT(CURRENCY) FROM CASHOUTVALUE WHERE CURRENCY IN {0}", restRefs.ToString_NativeSql());
                num = Cntx.ModelSource.DB.ExecuteScalar(cmd);
                if (num != null && !(num is DBNull) && (int)num > 0)
                    throw new AlfaSolutionException(SolTr.Translate("The currency or its currency units has already been defined in the context of cashout planning and cannot be deleted."));

                // This check binds the references as parameters, one per entry, named from
                // "CURRENCY" plus its index. The command is disposed when the block ends, and num
                // is tested after it.
                using (System.Data.IDbCommand spendCmd = Cntx.ModelSource.DB.CreateCommandObject(""))
                {
                    AlfaStrArray parNames = new AlfaStrArray();
                    for (int i = 0; i < restRefs.Count; i++)
                    {
                        System.Data.IDbDataParameter par = Cntx.ModelSource.DB.CreateParameterObject();
                        par.ParameterName = AlfaDatabase.GetDbParameterName("CURRENCY" + i);
                        par.Value = restRefs[i].ToString();
                        spendCmd.Parameters.Add(par);
                        parNames.Add(par.ParameterName);
                    }
                    spendCmd.CommandText = "SELECT COUNT(CURRENCY) FROM SPENDLIMIT WHERE CURRENCY IN (" + parNames.ToCommaString() + ")";
                    num = Cntx.ModelSource.DB.ExecuteScalar(spendCmd);
                }
                if (num != null && !(num is DBNull) && (int)num > 0)
                    throw new AlfaSolutionException(SolTr.Translate("The currency or its currency units has already been defined in the context of spend limits and cannot be deleted."));

                // Last check; if it passes, the handler returns without error and the delete is
                // not blocked here.
                cmd = string.Format("SELECT COUNT(CURRENCY) FROM ITRESOURCE WHERE CURRENCY IN {0}", restRefs.ToString_NativeSql());
                num = Cntx.ModelSource.DB.ExecuteScalar(cmd);
                if (num != null && !(num is DBNull) && (int)num > 0)
                    throw new AlfaSolutionException(SolTr.Translate("The currency or its currency units have been already used in the context of resource requests and cannot be deleted."));
            }
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }
        /// <summary>
        /// Handles two action names, Migrate and MigrateContractCurrency; any other name does
        /// nothing.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject,AlfaActionInfo anInfo)
        {
            try
            {
                string actName = anInfo.Name;
                // Fills empty CURRENCY references in five cost tables with the currency whose
                // Symbol equals the configured monetary unit. It requires a base root. If that
                // currency is not the base itself, it must be a direct unit of the base with
                // Factor set.
                if (actName == "Migrate")
                {
                    AlfaSql ssql = new AlfaSql("Currency", "Name,Code,Symbol,Factor,Parent,EBC", "Name");
                    AlfaDataSet ds = Cntx.GetDataSet(ssql);
                    if (AlfaDataSet.IsNullOrEmpty(ds))
                        throw new AlfaSolutionException(SolTr.Translate("No currencies have been found"));

                    string monetaryUnit = Cntx.CustomUnitManager.MonetaryUnit ;
                    AlfaReference pCurrency = AlfaReference.Empty;
                    AlfaReference curCurrency = AlfaReference.Empty;
                    // When several roots carry EBC or several currencies share the symbol, the
                    // later row in Name order wins, because each match overwrites the earlier one.
                    for (int i = 0; i < ds.Count; i++)
                    {
                        bool isEBC = ds.GetBool(i, "EBC");
                        if (ds.GetReference(i, "Parent").IsEmpty & isEBC)
                            pCurrency = ds[i].Reference;

                        if (ds.GetString(i, "Symbol").Equals(monetaryUnit))
                            curCurrency = ds[i].Reference;
                    }

                    if (pCurrency.IsEmpty)
                        throw new AlfaSolutionException(SolTr.Translate("A currency has not been specified as the enterprise base currency."));

                    if (curCurrency.IsEmpty)
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("A currency with the currency symbol '{0}' has not been found. The obsolete cost values cannot be recalculated."), monetaryUnit));

                    if (pCurrency != curCurrency)
                    {
                        AlfaReference pRefCur = Cntx.GetRefValue(curCurrency, "Parent");
                        if (pRefCur.IsEmpty || !pRefCur.Equals(pCurrency))
                            throw new AlfaSolutionException(SolTr.Translate("The currency must be a currency unit of the enterprise base currency."));

                        // GetIntValue returning int.MinValue is treated here as Factor having no
                        // value.
                        if (Cntx.GetIntValue(curCurrency, "Factor") == int.MinValue)
                            throw new AlfaSolutionException(SolTr.Translate("The Factor to Parent Currency field must be defined for the previous currency."));
                    }

                    // Only rows whose CURRENCY is NULL are changed, so running the action again
                    // leaves earlier assignments as they are.
                    AlfaNativeSql cmd = new AlfaNativeSql(string.Format("UPDATE BUDGETVALUE SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", curCurrency));
                    Cntx.ModelSource.ExecuteCommandSql(cmd);

                    cmd = new AlfaNativeSql(string.Format("UPDATE SKILLREQUEST SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", curCurrency));
                    Cntx.ModelSource.ExecuteCommandSql(cmd);

                    cmd = new AlfaNativeSql(string.Format("UPDATE CASHOUTVALUE SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", curCurrency));
                    Cntx.ModelSource.ExecuteCommandSql(cmd);

                    cmd = new AlfaNativeSql(string.Format("UPDATE SPENDLIMIT SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", curCurrency));
                    Cntx.ModelSource.ExecuteCommandSql(cmd);

                    cmd = new AlfaNativeSql(string.Format("UPDATE ITRESOURCE SET CURRENCY = '{0}' WHERE CURRENCY IS NULL", curCurrency));
                    Cntx.ModelSource.ExecuteCommandSql(cmd);

                }
				// Converts the text CURRENCYCODE of Contract, ContractItem and ContractPayment
				// rows into CURRENCY references. Codes matched by CurrencyManager get that
				// currency, rows without a code get the base currency, and rows with unknown codes
				// are left unchanged. Converted and unmatched codes are reported in the message.
				if (actName == "MigrateContractCurrency")
				{
					CurrencyManager curMngr = new CurrencyManager(Cntx);
					AlfaStrArray notIncluded = new AlfaStrArray();
					AlfaStrArray converted = new AlfaStrArray();
					Hashtable cCodes = new Hashtable();

					AlfaStrArray customTables = new AlfaStrArray();
					// All three classes are resolved and scanned before any update runs, so a
					// missing class aborts the action with no table changed.
					AlfaStrArray stdTables = new AlfaStrArray("Contract,ContractItem,ContractPayment", ",");
					for (int i = 0; i < stdTables.Count; i++)
					{
						AlfaClass cls = Cntx.FindClassByName(stdTables[i]);
						if (cls == null)
							throw new AlfaSolutionException(string.Format(Tr.Translate("Class '{0}' has not been found."), stdTables[i]));
						customTables.Add(cls.DBTableName);

						string cmd = string.Format("SELECT DISTINCT CURRENCYCODE CURCODE FROM {0} WHERE CURRENCYCODE IS NOT NULL", cls.DBTableName);
						AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(cmd);
						for (int j = 0; j < ds.Count; j++)
						{
							string c = ds.GetString(j, "CURCODE");
							// cCodes caches matched codes across tables, so each known code is
							// looked up once. An unmatched code is not cached, so it is looked up
							// and adjoined again whenever a later table contains it.
							if (!cCodes.ContainsKey(c))
							{
								Currency curr = curMngr.FindCurrencyByCode(c);
								if (curr == null)
								{
									notIncluded.Adjoin(c);
									continue;
								}
								cCodes[c] = curr;
								converted.Adjoin(c);
							}
						}
					}
					//Fill gaps for every table
					for (int i = 0; i < customTables.Count; i++)
					{
						// Rows without a code receive the base currency.
						AlfaNativeSql cmd = new AlfaNativeSql(string.Format("UPDATE {0} SET CURRENCY = '{1}' WHERE CURRENCYCODE IS NULL", customTables[i], curMngr.BaseCurrency.Reference));
						Cntx.ModelSource.ExecuteCommandSql(cmd);

						IDictionaryEnumerator it = cCodes.GetEnumerator();
						while (it.MoveNext())
						{
							string curCode = (string)it.Key;
							Currency cur = it.Value as Currency;
							// Single quotes in the code are doubled to keep the literal intact,
							// and the N prefix makes it a Unicode string literal.
							cmd = new AlfaNativeSql(string.Format("UPDATE {0} SET CURRENCY = '{1}' WHERE CURRENCYCODE = N'{2}'", customTables[i], cur.Reference, curCode.Replace("'", "''")));
							Cntx.ModelSource.ExecuteCommandSql(cmd);
						}
					}

					// The screen is refreshed and the message lists codes from all three tables
					// together.
					anInfo.NextOperation = ButtonOperation.Refresh;
					anInfo.Message = SolTr.Translate("Result of currencies migration.") + "\r\n";
					if (converted.Count != 0)
						anInfo.Message += SolTr.Translate("The following currencies have been converted:") + " " + converted.ToString(",") + "\r\n";
					if (notIncluded.Count != 0)
						anInfo.Message += SolTr.Translate("The following currencies used in existing contract objects are not included in the currency definition and cannot be converted:") + "\r\n" + notIncluded.ToString(",");
				}
			}
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }
    }
    /// <summary>
    /// Draws one Gantt row per root currency other than the base, labelled "base code -&gt;
    /// currency code". Units get no row. Each exchange-rate record becomes a bar from its Start to
    /// the next record's Start, and the last record runs one year. For example, records starting at
    /// S1 and S2 give bars S1 to S2 and S2 to S2 plus one year.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class CONF_CurrencyExchangeRatesGantt : AlfaExecutable
    {
        /// <summary>
        /// Unlike the currency grid, this manager is created once and then reused by later calls on
        /// the same handler instance.
        /// </summary>
        CurrencyManager curMngr = null;
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationGanttDiagram anObject) 
        {
            try 
            {
                // Cleared before the helper call; the loop below relies on
                // CreateDefaultGanttDiagram having assigned a new diagram to anObject.
                anObject.GanttDiagram = null;

                if (curMngr == null)
                    curMngr = new CurrencyManager(Cntx);

                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("Currency Exchange Rate"), "Quarter", AlfaGanttStyle.DetailedGantt);
                for (int i = 0; i < curMngr.RootCurrencies.Count; i++) 
                {
                    Currency cur = curMngr.RootCurrencies[i];
                    if (cur.IsEBC)
                        continue;
                    AlfaRefImage refImage = new AlfaRefImage(cur.Reference, curMngr.BaseCurrency.Code + " -> " + cur.Code);
                    AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(refImage);
                    // The end of each bar is taken from the following row, so the bars line up
                    // only if these rows come in Start order.
                    AlfaDataSet ds = curMngr.GetExchangeRateDataSet(cur.Reference);
                    for (int j = 0; j < ds.Count; j++) 
                    {
                        DateTime st = ds.GetDate(j, "Start");
                        DateTime end = st.AddYears(1);
                        if (j < ds.Count - 1)
                            end = ds.GetDate(j + 1, "Start");
                        double rate = ds.GetReal(j, "Rate");
                        // Rates are shown with three decimals; 1.08456 is displayed as "1.085".
                        AlfaRefImage retRefImage = new AlfaRefImage(ds[j].Reference, rate.ToString("F3"));
                        AlfaGanttItem ganttItem = new AlfaGanttItem(Cntx.ModelSource.GuiScheme,retRefImage, st, end);
                        ganttItem.Caption = rate.ToString("F3");
                        row.Items.Add(ganttItem);
                        ganttItem.BackColor = System.Drawing.Color.LightGray;
                        ganttItem.TextColor = System.Drawing.Color.Black;
                    }
                }
                AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);
                // A span under ten days, such as a chart with no bars, is widened to twelve months
                // from Begin so the chart stays readable.
                TimeSpan lassp = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
                if (lassp.Days < 10)
                    anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);
            }
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }
    }

    /// <summary>
    /// Handlers for the list of date monitors and for creating new ones from enabled monitor
    /// definitions.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class CONF_DateMonitors : AlfaExecutable
    {
        /// <summary>
        /// Replaces the stored monitor, item and property names with translated captions and drops
        /// rows whose monitor definition no longer exists. An empty Item shows the monitor caption
        /// instead.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                EnableButtons(anObject);

                AlfaSql ssql = new AlfaSql("SystemDateMonitor", "MonitorDef,Item,Property,CountdownPeriod", "MonitorDef,Item,Property");
                AlfaDataSet ds = Cntx.GetDataSet(ssql);

                // Iterates backwards because rows are removed during the loop.
                for (int i = ds.Count - 1; i >= 0; i--)
                {
                    string monitorDef = ds.GetString(i, "MonitorDef");
                    string newCaption = monitorDef;
                    AlfaStateMonitorDef msDef = Cntx.ModelSource.ViewManager.GetMonitorDef(monitorDef);
                    if (msDef == null)
                    {
                        ds.Rows.RemoveAt(i);
                        continue;
                    }
                    newCaption = Tr.TranslateMM(msDef.Caption);
                    ds.PutValue(i, "MonitorDef", newCaption);

                    string itemName = ds.GetString(i, "Item");
                    if (itemName != "")
                    {
                        AlfaStateMonitorItemDef itDef = msDef.Items.FindByName(itemName);
                        if (itDef != null)
                            itemName = Tr.TranslateMM(itDef.Caption);
                    }
                    else
                        itemName = newCaption;
                    ds.PutValue(i, "Item", itemName);

                    string pp = ds.GetString(i, "Property");
                    pp = Tr.TranslateMM(pp);
                    ds.PutValue(i, "Property", pp);

                }
                // Sorted again because the captions written above differ from the raw names the
                // query was ordered by.
                ds.Sort();

                anObject.DataSet = ds;
                anObject.DataSet.Info = new AlfaDataSetInfo();
                // Column indexes 0 to 3 follow the query's column order: MonitorDef, Item,
                // Property, CountdownPeriod.
                anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Monitor Type"), 0, 30, true);
                anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Monitored Context"), 1, 50, true);
                anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Property"), 2, 20, true);
                anObject.DataSet.Info.CreateColInfo(SolTr.Translate("Countdown Period"), 3, 10, true);

            }
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }
        /// <summary>
        /// aSrcRef is resolved as a monitor definition, not as a monitor row. The new instance is
        /// set up by MonitorManager and then stores the definition's Name as both its MonitorDef
        /// and Name.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                AlfaStateMonitorDef msDef = Cntx.ModelSource.ViewManager.GetMonitorDef(aSrcRef);
                if (msDef == null)//No permite copia si la viste no existe !!
                    throw new AlfaSolutionException(SolTr.Translate("The monitor template has not been found."));

                MonitorManager.CreateSystemMonitor(Cntx, anInfo.Reference);
                Cntx.PutValue(anInfo.Reference, "MonitorDef", msDef.Name);
                Cntx.PutValue(anInfo.Reference, "Name", msDef.Name);
            }
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }
        /// <summary>
        /// Lists only enabled monitor definitions, one row each, keyed by the definition's
        /// Reference and captioned with its translated name, sorted by that caption.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaStrArray mtArr = Cntx.ModelSource.ViewManager.GetAllMonitorNames();
                AlfaDataSet ds = Cntx.CreateDataSet("", "");

                ds.AddColumn("Name", AlfaValueType.String, false);

                for (int i = 0; i < mtArr.Count; i++)
                {
                    AlfaStateMonitorDef msDef = Cntx.ModelSource.ViewManager.GetMonitorDef(mtArr[i]);
                    if (msDef != null && msDef.Enabled)
                        ds.AddEmptyRow(msDef.Reference)[0].Set(Tr.TranslateMM(msDef.Caption));
                }
                ds.SortByColumn("Name");

                anInfo.SelectorInfo.DataSet = ds;
                anInfo.SelectorInfo.SelectableClasses.Add("ALFA_GUIDEF");
            }
            catch (Exception anEx) { anObject.ErrorState.Set(anEx); }
        }

        /// <summary>
        /// Shows the RefData button only when the SystemDateMonitor settings allow updates from
        /// external reference data, the reference-data manager is active, and both the current user
        /// and the model alias allow the UpdateObjects REST method. If the button is missing or the
        /// settings do not allow it, visibility is left as it was.
        /// </summary>
        private void EnableButtons(AlfaPresentationObject anObj)
        {
            AlfaButton but = anObj.FindButtonByName("RefData");
            if (but != null)
            {
                AlfaClassSettings clsConfig = Cntx.GetClassSettings("SystemDateMonitor");
                if (clsConfig != null && clsConfig.AllowUpdateByExtRefData)
                {
                    ReferenceDataManager refDataMngr = new ReferenceDataManager(Cntx.ModelSource);
                    // Init runs before IsActive is read.
                    refDataMngr.Init();

                    AlfaUser user = Cntx.GetCurrentUser();
                    but.Visible = refDataMngr.IsActive &&
                                    user.RestUsage.HasAccess(AlfaCore.Rest.RestEndPointMethods.UpdateObjects) &&
                                    Cntx.ModelSource.Alias.RestAPIPermissions.HasAccess(AlfaCore.Rest.RestEndPointMethods.UpdateObjects);
                }
            }
        }

    }
    #endregion


}
