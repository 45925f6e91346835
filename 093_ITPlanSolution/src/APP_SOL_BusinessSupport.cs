/*
 * Handles the presentation of business support relation records whose Object is the base object.
 * OnGetData reads those records, resolves their XObject references into process and domain rows
 * and their YObject references into org unit and market product rows, and copies those values into
 * prefixed extra columns. It then marks support dates that fall outside the owning application's
 * start and end dates. The other handlers prefill new records, prepare a temporary instance for
 * multi-editing a selection, extend selected supports through BusinessSupportManager, and align
 * support dates to the application's dates using the same bounds as the marking. Every handler
 * catches exceptions into the presented object's ErrorState.
 */
using System;
using alfac=AlfaCore;
using QuanoLix;

namespace ITPlanSolution
{

    /// <summary>
    /// Business supports linking business in general or target specific components
    /// to a solution application, supported by entire enterprise architecture.
    /// </summary>
    [alfac.AlfaClass("PresentationObjectHandler")]
    public class APP_SOL_BusinessSupport : ObjectRelationDataSet
    {
        /// <summary>
        /// Only OnGetData reads this field, and it reassigns it after ReadDefinition before any
        /// use.
        /// </summary>
        string bsClassName = "SolutionBusinessSupport";

        public APP_SOL_BusinessSupport()
        {
        }

        #region PresentationObject-Implementierung

        /// <summary>
        /// PresentationObjectHandler-Interface
        /// Diese Operation wird bei acquireData-Kommandos ausgefuehrt.
        /// </summary>
        /// <param name="anObject">Das dataSetBasedObject.</param>
        [alfac.AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(PrideRen.AlfaPresentationDataSet anObject)
        {
            try
            {
                // The root object's class decides below which lookup column groups are skipped and
                // which references are resolved.
                string rootClass = Cntx.GetClassName(anObject.BaseReference);
                anObject.DataSet = null;
                ReadDefinition(anObject);
                bsClassName = vx.ClassName;

                string showProps = vx.GetClassShowProps(bsClassName);
                QuanoLix.AlfaStrArray sa = new QuanoLix.AlfaStrArray(showProps, ',');
                showProps = vx.GetClassShowProps(bsClassName);
                // StartDate and EndDate are appended when absent because the date check reads
                // them; Object, XObject and YObject are always appended because the reference
                // lookups read them.
                if (showProps.IndexOf("StartDate") == -1)
                    showProps += ",StartDate";
                if (showProps.IndexOf("EndDate") == -1)
                    showProps += ",EndDate";

                showProps += ",Object,XObject,YObject";
                sa = new QuanoLix.AlfaStrArray(showProps, ',');
                // Every column is prefixed with the class name and a dot, so with the default name
                // "StartDate" becomes "SolutionBusinessSupport.StartDate"; all later column
                // lookups use this form.
                sa.AddPrefix(bsClassName + ".");

                alfac.AlfaSql sql = new alfac.AlfaSql(bsClassName, sa.ToCommaString());
                sql.SetVersion5();
                // Only records whose Object is the base reference and whose Deleted is 0 or null
                // are read.
                sql.Where = "(AND " + bsClassName + ".Object = '" + anObject.BaseReference + "' (OR " + bsClassName + ".Deleted = 0 " + bsClassName + ".Deleted IS NULL))";

                alfac.AlfaDataSet applications = Cntx.GetDataSet(sql);

                // The deduplicated application references are reused further down to load
                // application dates.
                alfac.AlfaRefArray appRefs = applications.GetColumnRefArray(bsClassName + ".Object");
                appRefs.RemoveDuplications();
                Cntx.FindClassByName("SolutionApplication");
                string appProps = vx.GetClassShowProps("SolutionApplication");
                if (appProps == "")
                    appProps = "Name,Version";
                Cntx.GetDataSet(appRefs, appProps, "");

                // The deduplicated XObject list is filtered by class once for processes and once
                // for domains; each set uses its class's show properties, or LevelID,Name when
                // none are defined.
                alfac.AlfaRefArray refs = applications.GetColumnRefArray(bsClassName + ".XObject");
                refs.RemoveDuplications();
                alfac.AlfaClass procClass = Cntx.FindClassByName("BusinessProcess");
                refs.RemoveIfClass(procClass.Id, false);
                string procProps = vx.GetClassShowProps("BusinessProcess");
                if (procProps == "")
                    procProps = "LevelID,Name";
                alfac.AlfaDataSet procs = Cntx.GetDataSet(refs, procProps, "");
                // LevelID and Name are joined with a space separator into the Name column, and
                // sorting is reset to Name alone.
                procs.JoinColumns("LevelID,Name", "Name", " ");
                procs.SortColumns.Clear();
                procs.SortColumns.Add("Name");

                refs = applications.GetColumnRefArray(bsClassName + ".XObject");
                refs.RemoveDuplications();
                alfac.AlfaClass domainClass = Cntx.FindClassByName("Domain");
                refs.RemoveIfClass(domainClass.Id, false);
                string domProps = vx.GetClassShowProps("Domain");
                if (domProps == "")
                    domProps = "LevelID,Name";
                alfac.AlfaDataSet doms = Cntx.GetDataSet(refs, domProps, "");
                doms.JoinColumns("LevelID,Name", "Name", " ");
                doms.SortColumns.Clear();
                doms.SortColumns.Add("Name");

                // YObject references are split the same way into org units and market products,
                // each falling back to Name when the class defines no show properties.
                refs = applications.GetColumnRefArray(bsClassName + ".YObject");
                refs.RemoveDuplications();
                alfac.AlfaClass orgClass = Cntx.FindClassByName("OrgaUnit");
                refs.RemoveIfClass(orgClass.Id, false);
                string orgProps = vx.GetClassShowProps("OrgaUnit");
                if (orgProps == "")
                    orgProps = "Name";
                alfac.AlfaDataSet orgs = Cntx.GetDataSet(refs, orgProps, "");

                refs = applications.GetColumnRefArray(bsClassName + ".YObject");
                refs.RemoveDuplications();
                alfac.AlfaClass marketProdClass = Cntx.FindClassByName("MarketProduct");
                refs.RemoveIfClass(marketProdClass.Id, false);
                string marketProdProps = vx.GetClassShowProps("MarketProduct");
                if (marketProdProps == "")
                    marketProdProps = "Name";
                alfac.AlfaDataSet marketProds = Cntx.GetDataSet(refs, marketProdProps, "");


                // Sorting is cleared here and set to all columns at the end, after the extra
                // columns exist.
                applications.SortColumns.Clear();

                applications.Info = new alfac.AlfaDataSetInfo();
                applications.Info.FixedColCount = vx.NumberOfFixedColumns;
                applications.Info.Layout = alfac.AlfaDataSetLayout.Resizable;

                // Skipped when the root object is a business process or no process rows were
                // found; the Count check is needed because column types are taken from row 0 of
                // procs.
                if (rootClass != "BusinessProcess" && procs.Count != 0)
                {
                    vx.GetClassSortProps("BusinessProcess");

                    for (int i = 0; i < procs.Columns.Count; i++)
                    {
                        // Each process column is appended as "Proc." plus its name, for example
                        // "Proc.Name"; its caption joins the translated class caption and the
                        // property caption, and Count - 1 addresses the column just added.
                        string pPropName = "Proc." + procs.Columns[i];

                        applications.AddColumn(pPropName, procs[0][i].Type, false);
                        alfac.AlfaProperty pProp = procClass.GetProperty(procs.Columns[i]);
                        string pCaption = alfac.Tr.TranslateMM(procClass.Caption) + " " + Cntx.GetPropertyCaption(procClass, pProp, true);
                        applications.Info.CreateColInfo(pCaption, applications.Columns.Count - 1);
                    }
                }

                // Domain columns follow the same pattern with the "Domain." prefix and are skipped
                // when the root is a domain or no domains were found.
                if (rootClass != "Domain" && doms.Count != 0)
                {
                    vx.GetClassSortProps("Domain");

                    for (int i = 0; i < doms.Columns.Count; i++)
                    {
                        string dbPropName = "Domain." + doms.Columns[i];

                        applications.AddColumn(dbPropName, doms[0][i].Type, false);
                        alfac.AlfaProperty dbProp = domainClass.GetProperty(doms.Columns[i]);
                        string dbCaption = alfac.Tr.TranslateMM(domainClass.Caption) + " " + Cntx.GetPropertyCaption(domainClass, dbProp, true);
                        applications.Info.CreateColInfo(dbCaption, applications.Columns.Count - 1);
                    }
                }

                // Org unit columns use the "Org." prefix and are skipped when the root is an org
                // unit or no org units were found.
                if (rootClass != "OrgaUnit" && orgs.Count != 0)
                {
                    new QuanoLix.AlfaStrArray(vx.GetClassSortProps("OrgaUnit"), ",");

                    for (int i = 0; i < orgs.Columns.Count; i++)
                    {
                        string oPropName = "Org." + orgs.Columns[i];

                        applications.AddColumn(oPropName, orgs[0][i].Type, false);
                        alfac.AlfaProperty oProp = orgClass.GetProperty(orgs.Columns[i]);
                        string oCaption = alfac.Tr.TranslateMM(orgClass.Caption) + " " + Cntx.GetPropertyCaption(orgClass, oProp, true);
                        applications.Info.CreateColInfo(oCaption, applications.Columns.Count - 1);

                    }
                }

                // Market product columns use the "Prod." prefix and are skipped when the root is a
                // market product or no market products were found.
                if (rootClass != "MarketProduct" && marketProds.Count != 0)
                {
                    new QuanoLix.AlfaStrArray(vx.GetClassSortProps("MarketProduct"), ",");

                    for (int i = 0; i < marketProds.Columns.Count; i++)
                    {
                        string oPropName = "Prod." + marketProds.Columns[i];

                        applications.AddColumn(oPropName, marketProds[0][i].Type, false);
                        alfac.AlfaProperty oProp = marketProdClass.GetProperty(marketProds.Columns[i]);
                        string oCaption = alfac.Tr.TranslateMM(marketProdClass.Caption) + " " + Cntx.GetPropertyCaption(marketProdClass, oProp, true);
                        applications.Info.CreateColInfo(oCaption, applications.Columns.Count - 1);
                    }
                }

                // Start and end dates of every referenced application, loaded once and looked up
                // per row by reference.
                alfac.AlfaDataSet solApps = Cntx.GetDataSet(appRefs, "StartDate,EndDate,ObjectState", "");
                for (int i = 0; i < applications.Count; i++)
                {
                    QuanoLix.AlfaReference x = QuanoLix.AlfaReference.Empty;
                    int rIdx = -1;
                    // XObject is resolved only when the root is neither a process nor a domain; a
                    // process-class reference is searched in procs and any other in doms, and a
                    // miss (-1) leaves the prefixed cells unset.
                    if (rootClass != "BusinessProcess" && rootClass != "Domain")
                    {
                        x = applications.GetReference(i, bsClassName + ".XObject");
                        if (x.ClassId == procClass.Id)
                        {
                            rIdx = procs.Rows.IndexOf(x);
                            if (rIdx != -1)
                            {
                                for (int j = 0; j < procs.Columns.Count; j++)
                                    applications.PutValue(i, "Proc." + procs.Columns[j], procs[rIdx][j]);
                            }
                        }
                        else
                        {
                            rIdx = doms.Rows.IndexOf(x);
                            if (rIdx != -1)
                            {
                                for (int j = 0; j < doms.Columns.Count; j++)
                                {
                                    applications.PutValue(i, "Domain." + doms.Columns[j], doms[rIdx][j]);
                                }
                            }
                        }
                    }

                    // YObject is resolved the same way when the root is neither an org unit nor a
                    // market product: org-unit references go to orgs and all others to
                    // marketProds.
                    if (rootClass != "OrgaUnit" && rootClass != "MarketProduct")
                    {
                        x = applications.GetReference(i, bsClassName + ".YObject");
                        if (x.ClassId == orgClass.Id)
                        {
                            rIdx = orgs.Rows.IndexOf(x);
                            if (rIdx != -1)
                            {
                                for (int j = 0; j < orgs.Columns.Count; j++)
                                {
                                    applications.PutValue(i, "Org." + orgs.Columns[j], orgs[rIdx][j]);
                                }
                            }
                        }
                        else
                        {
                            rIdx = marketProds.Rows.IndexOf(x);
                            if (rIdx != -1)
                            {
                                for (int j = 0; j < marketProds.Columns.Count; j++)
                                {
                                    applications.PutValue(i, "Prod." + marketProds.Columns[j], marketProds[rIdx][j]);
                                }
                            }
                        }
                    }

                    // Rows whose application is not found in solApps get no date check.
                    QuanoLix.AlfaReference r = applications.GetReference(i, bsClassName + ".Object");
                    rIdx = solApps.Rows.IndexOf(r);
                    if (rIdx != -1)
                    {
                        DateTime solAppStartDate = solApps.GetDate(rIdx, "StartDate");
                        DateTime solAppEndDate = solApps.GetDate(rIdx, "EndDate");

                        DateTime sdDate = applications.GetDate(i, bsClassName + ".StartDate");
                        DateTime edDate = applications.GetDate(i, bsClassName + ".EndDate");
                        // A start is flagged when before the application start or on or after its
                        // end, and an end when on or before the start or after the end; for an
                        // application from day 10 to day 20, start 20 and end 10 are flagged,
                        // while start 10 and end 20 are not.
                        if ((sdDate < solAppStartDate) || (sdDate >= solAppEndDate))
                        {
                            // Flagged cells get yellow text on a red background through a cell
                            // info created for that row and column.
                            AlfaCore.AlfaDataSetCellInfo sdInfo = applications.CreateCellInfo(i, applications.Columns.IndexOf(bsClassName + ".StartDate"), true);
                            sdInfo.FgColor = System.Drawing.Color.Yellow;
                            sdInfo.BgColor = System.Drawing.Color.Red;
                        }
                        if ((edDate <= solAppStartDate) || (edDate > solAppEndDate))
                        {
                            AlfaCore.AlfaDataSetCellInfo edInfo = applications.CreateCellInfo(i, applications.Columns.IndexOf(bsClassName + ".EndDate"), true);
                            edInfo.FgColor = System.Drawing.Color.Yellow;
                            edInfo.BgColor = System.Drawing.Color.Red;
                        }
                    }
                }

                // Captions for the support class's own show properties are set after the lookup
                // columns exist; names that are not properties of the class get no caption.
                sa = new QuanoLix.AlfaStrArray(vx.GetClassShowProps(bsClassName), ',');
                alfac.AlfaClass thisClass = Cntx.FindClassByName(bsClassName);
                for (int i = 0; i < sa.Count; i++)
                {
                    alfac.AlfaProperty prop = thisClass.GetProperty(sa[i]);
                    if (prop != null)
                    {
                        string caption = Cntx.GetPropertyCaption(thisClass, prop, true);
                        applications.Info.CreateColInfo(caption, applications.Columns.IndexOf(thisClass.Name + "." + sa[i]));
                    }
                }

                // The rows are sorted by every column in column order, so the first columns
                // dominate the order.
                applications.SortColumns.Set(applications.Columns);
                applications.Sort();
                anObject.DataSet = applications;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        /// <summary>
        /// PresentationObjectHandler-Interface
        /// Diese Operation wird bei createInstance-Kommandos ausgefuehrt.
        /// </summary>
        /// <param name="anInfo">Die Aktionsinformationen.</param>
        [alfac.AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(PrideRen.AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // A new record gets the base object's Project and has its Object set to the base
                // reference, linking it to the application shown.
                anObject.Globals["ViewPoint"] = "SolutionApplication";
                QuanoLix.AlfaReference curProject = Cntx.GetRefValue(anObject.BaseReference, "Project");
                anInfo.Instance.PutValue("Project", curProject);
                anInfo.Instance.PutValue("Object", anObject.BaseReference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        [alfac.AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // For BS_MultiEdit an empty selection raises a translated error, which the catch
                // turns into an ErrorState entry.
                if (anInfo.Name == "BS_MultiEdit")
                {
                    AlfaCore.AlfaRefArray refs = anObject.GetSelection();
                    if (refs.Count == 0)
                        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("No business supports have been selected."));

                    // The selection is kept in Globals so it can be read after editing, and the
                    // temporary CntxBusinessSupport instance is prefilled with StartDate, EndDate,
                    // ObjectState and Relevance from the first selected record only.
                    anObject.Globals["BSP_References"] = refs;
                    alfac.AlfaClass cl = Cntx.ModelSource.FindClassByName("CntxBusinessSupport");
                    alfac.AlfaInstance newBs = Cntx.ModelSource.CreateTmpInstance(cl);

                    AlfaCore.AlfaInstance srcBs = Cntx.GetInstance(refs[0]);
                    Cntx.ModelSource.CopyInstance(srcBs, newBs, "StartDate,EndDate,ObjectState,Relevance");
                    anInfo.Instance = newBs;
                    anInfo.View = "BSP_Solution_MultiEditor";
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        [alfac.AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // The base object's Project is read before the switch and stamped on each support
                // that an extend call returns.
                QuanoLix.AlfaReference curProject = Cntx.GetRefValue(anObject.BaseReference, "Project");

                switch (anInfo.Name)
                {
                    // ExtendProcess and ExtendDomain both go through
                    // ExtendBusinessSupportToProcess with the action's reference; an empty
                    // selection returns silently, and null results are skipped.
                    case   "ExtendProcess":
                    case   "ExtendDomain":
                        {
                            AlfaCore.AlfaRefArray refs = anObject.GetSelection();
                            if (refs.Count == 0)
                                return;

                            for (int i = 0; i < refs.Count; i++)
                            {
                                AlfaCore.AlfaInstance bsInstance = BusinessSupportManager.ExtendBusinessSupportToProcess(Cntx, refs[i], anInfo.Reference);
                                if (bsInstance != null)
                                    bsInstance.PutValue("Project", curProject);
                            }
                            return;
                        }
                    // ExtendOrga and ExtendProduct both go through
                    // ExtendBusinessSupportToOrganization, with the same handling of empty
                    // selections and null results.
                    case   "ExtendOrga":
                    case   "ExtendProduct":
                        AlfaCore.AlfaRefArray extRefs = anObject.GetSelection();
                        if (extRefs.Count == 0)
                            return;

                        for (int i = 0; i < extRefs.Count; i++)
                        {
                            AlfaCore.AlfaInstance bsInstance = BusinessSupportManager.ExtendBusinessSupportToOrganization(Cntx, extRefs[i], anInfo.Reference);
                            if (bsInstance != null)
                                bsInstance.PutValue("Project", curProject);
                        }
                        return;
                    // Any other action name raises "Invalid operation.", which ends up in
                    // ErrorState.
                    default:
                        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("Invalid operation."));
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }

        [alfac.AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // The base handler runs first for every action; AlignDates adds date alignment on
                // top of it.
                base.OnExecuteAction(anObject, anInfo);
                if (anInfo.Name == "AlignDates")
                {
                    PrideRen.AlfaPresentationDataSet pds = (PrideRen.AlfaPresentationDataSet)anObject;
                    alfac.AlfaDataSet ds = pds.DataSet;
                    if (alfac.AlfaDataSet.IsNullOrEmpty(ds))
                        return;

                    // With nothing selected, every row of the current data set is aligned.
                    alfac.AlfaRefArray refs = anObject.GetSelection();
                    if (refs.Count == 0)
                        refs = ds.GetRowsReferences();

                    // The application's dates come from the first row of its own record; a missing
                    // date (MinValue) stops the whole action with a translated error before any
                    // record is changed.
                    alfac.AlfaSelectSql sql = new alfac.AlfaSelectSql("SolutionApplication", anObject.BaseReference,"StartDate,EndDate");
                    alfac.AlfaDataSet appDates = Cntx.GetDataSet(sql);
                    DateTime solAppStartDate = appDates.GetDate(0, "StartDate");
                    DateTime solAppEndDate = appDates.GetDate(0, "EndDate");

                    if ((solAppStartDate == DateTime.MinValue) || (solAppEndDate == DateTime.MinValue))
                        throw new QuanoLix.AlfaSolutionException(SolTr.Translate("The start date/end date of the applications have not been defined. Define the relevant start date/end date."));

                    AlfaCore.ObjectStateManager.GetRetiredStateName(Cntx);
                    for (int i = 0; i < refs.Count; i++)
                    {
                        // Records that cannot be obtained for update are skipped, and the others
                        // are still processed.
                        alfac.AlfaInstance supp = Cntx.GetInstanceForUpdate(refs[i]);
                        if (supp == null)
                            continue;

                        DateTime sdDate = Cntx.GetDateTimeValue(supp, "StartDate");
                        // Uses the same bounds as the red marking in OnGetData, plus MinValue for
                        // an unset date; for an application from day 10 to day 20, a support from
                        // day 5 to day 25 becomes day 10 to day 20, while one from day 12 to day
                        // 18 is left unchanged.
                        if ((sdDate == DateTime.MinValue) || (sdDate < solAppStartDate) || (sdDate >= solAppEndDate))
                            supp.PutValue("StartDate", solAppStartDate);

                        DateTime edDate = Cntx.GetDateTimeValue(supp, "EndDate");
                        if ((edDate == DateTime.MinValue) || (edDate <= solAppStartDate) || (edDate > solAppEndDate))
                            supp.PutValue("EndDate", solAppEndDate);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the base handler or the alignment are reported in ErrorState;
                // records updated before the failure keep their new values.
                anObject.ErrorState.Set(ex, QuanoLix.AppError.Error);
            }
        }
        #endregion
    }
}
