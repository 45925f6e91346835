/*
 * Builds a consolidated cost tree for an application and its deployments over a range of years,
 * for display in a pageable presentation object. OnGetData works out the year range and currency
 * from the context and hands them to CreateDataSet. CreateDataSet reads the stored cost values,
 * fills one block of rows per object, and adds header and total rows on top. OnExecuteAction flips
 * the AggregateTreeCosts flag in the context, and the next OnGetData reads that flag to decide
 * whether tree costs are aggregated.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class APP_ConsolidatedCosts : AlfaExecutable
    {
        /// <summary>
        /// Cached copy of the context flag; OnGetData reloads it, and OnExecuteAction toggles it
        /// and writes it back.
        /// </summary>
        private bool bAggregateTreeCosts;

        public APP_ConsolidatedCosts()
        { }
        #region PresentationObjectHandler methodes
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                bAggregateTreeCosts = Cntx.GetBoolValue(anObject.ContextReference, "AggregateTreeCosts");
                // Keeps the toggle button's checked state in line with the stored flag; a view
                // without the button is skipped.
                AlfaButton btnAggregateTreeCosts = anObject.FindButtonByName("AggregateTreeCosts");
                if (btnAggregateTreeCosts != null)
                {
                    btnAggregateTreeCosts.Checked = bAggregateTreeCosts;

                }
                // Int32.MinValue marks a year that is missing, or one whose text failed to parse
                // in the empty catch blocks below.
                int iStart = Int32.MinValue;
                int iEnd = Int32.MinValue;
                String strStartYear = Cntx.GetStrValue(anObject.ContextReference, "StartPoint");
                if (strStartYear != "")
                {
                    try
                    {
                        iStart = int.Parse(strStartYear);
                    }
                    catch
                    { }
                }
                String strEndYear = Cntx.GetStrValue(anObject.ContextReference, "EndPoint");
                if (strEndYear != "")
                {
                    try
                    {
                        iEnd = int.Parse(strEndYear);
                    }
                    catch
                    { }
                }
                // Missing years are filled in from each other: with neither set the range is this
                // year to three years later; with only EndPoint 2030 it becomes 2029 to 2030; with
                // only StartPoint 2025 it becomes 2025 to 2028.
                if (iStart == Int32.MinValue)
                {
                    if (iEnd == Int32.MinValue)
                    {
                        iStart = System.DateTime.Today.Year;
                    }
                    else
                    {
                        iStart = iEnd - 1;
                    }
                }
                if (iEnd == Int32.MinValue)
                {
                    iEnd = iStart + 3;
                }
                // A reversed range such as 2025 to 2020 shrinks to the single year 2025.
                if (iEnd < iStart)
                {
                    iEnd = iStart;
                }
                MonetaryManagerDef def = MonetaryManagerDef.GetDefinition(Cntx);
                MonetaryObjectManager manager = new MonetaryObjectManager(Cntx);
                manager.MonetaryCode = def.ArchitectureCosts.GetVisibleMonetaryCodes();
                AlfaReference aCurRef = Cntx.GetRefValue(anObject.ContextReference, "Currency");
                // CreateDataSet returns null when the application query finds no rows, which then
                // clears the presentation's data set.
                AlfaDataSet ds = CreateDataSet(manager, anObject.BaseReference, iStart, iEnd, aCurRef);
                if (bAggregateTreeCosts && !AlfaDataSet.IsNullOrEmpty(ds))
                {
                    MonetaryManager.AggregateTreeCosts(ds);
                }
                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "AggregateTreeCosts")
                {
                    bAggregateTreeCosts = !bAggregateTreeCosts;
                    Cntx.PutValue(anObject.ContextReference, "AggregateTreeCosts", bAggregateTreeCosts);
                    anObject.View.UpdateContextInstance();
                }
            }
            catch (Exception Ex)
            {
                anObject.ErrorState.Set(Ex);
            }
        }
        #endregion
        /// <summary>
        /// Returns the application row first, with its Name and Version joined into the Name
        /// column, followed by one row per Deployment whose Object contains the application;
        /// CreateDataSet relies on row 0 being the application.
        /// </summary>
        AlfaDataSet CreateObjectDataSet(AlfaReference anAppRef)
        {
            AlfaSql sql = new AlfaSelectSql("Application", anAppRef, "Name,Version", "");
            AlfaDataSet dsApp = Cntx.GetDataSet(sql);
            dsApp.JoinColumns("Name,Version", "Name", " v.");
            sql = new AlfaSql("Deployment", "Name", "Name");
            sql.Where = "Object Contains " + anAppRef.ToSqlString();
            AlfaDataSet dsDepl = Cntx.GetDataSet(sql);
            dsApp.AddDataSet(dsDepl, false);
            return dsApp;
        }

        /// <summary>
        /// Builds the result in this order: one header row for the first object, then one total row
        /// per root cost type across all objects, then each object's name row followed by its type
        /// row structures. Rows that are inserted later at position 0 end up above rows that were
        /// added earlier.
        /// </summary>
        AlfaDataSet CreateDataSet(MonetaryObjectManager manager, AlfaReference anAppRef, int iStart, int iEnd, AlfaReference aCurRef)
        {
            AlfaDataSet dsApp = CreateObjectDataSet(anAppRef);
            if (AlfaDataSet.IsNullOrEmpty(dsApp))
            {
                return null;
            }
            manager.SetYearRange(iStart, iEnd);
            manager.NameColumnInfo = true;
            if (!aCurRef.IsEmpty)
            {
                manager.SetDefaultCurrency(aCurRef);
            }
            // The Project maintenance cost types supply the root types that make up each block of
            // rows.
            MonetaryTypeConfig mConfig = manager.MonetaryManager.GetMaintenanceCostTypes("Project");
            AlfaDataSet dsRes = manager.CreateEmptyCostDataSet(true, true, false);
            dsRes.IsTree = true;
            AlfaRefArray refs = dsApp.GetRowsReferences();
            manager.MonetaryManager.Objects.Set(refs);
            manager.MonetaryManager.StartYear = iStart;
            manager.MonetaryManager.EndYear = iEnd;
            AlfaDataSet dsValues = manager.MonetaryManager.ReadValues();
            // Values are converted to the default currency before totals are summed, so totals
            // never mix currencies.
            manager.MonetaryManager.ConvertValuesToCurrency(dsValues, manager.DefaultCurrency.Reference);
            Hashtable htRowContainer = new Hashtable();
            Hashtable htValues = new Hashtable();
            System.Drawing.Font font = this.Cntx.ModelSource.GuiScheme.CaptionBarFont.CreateFont();
            AlfaDataSetRow nrow = null;
            // aZeroRef stands in the type slot of a hash entry to mean no specific type, and
            // aRootRef stands in the owner slot to mean all objects together.
            AlfaReference aZeroRef = new AlfaReference(-1, -1);
            AlfaReference aRootRef = new AlfaReference(-1, -1);
            for (int i1 = 0; i1 < dsApp.Count; i1++)
            {
                String v1 = dsApp.GetString(i1, "Name");
                AlfaReference aRow = dsApp[i1].Reference;
                nrow = dsRes.AddEmptyRow();
                dsRes.SetValue(nrow, "Name", v1);
                nrow.RowInfo = new AlfaDataSetRowInfo(font);
                // Registers the object's name row against its own total, which the AddHashValue
                // call with aZeroRef adds to later.
                manager.AddRowToValueHash(aZeroRef, dsRes, nrow, aRow, htValues);
                for (int j1 = 0; j1 < mConfig.RootTypes.Count; j1++)
                {
                    MonetaryType mt = mConfig.RootTypes[j1];
                    nrow = dsRes.AddEmptyRow();
                    // Records the rows for each object and type pair in htRowContainer, so the
                    // values loop can find the row that holds each cost.
                    manager.CreateTypeRowStructure(mt, dsRes, nrow, aRow, htRowContainer);
                }
            }
            for (int i1 = 0; i1 < mConfig.RootTypes.Count; i1++)
            {
                MonetaryType mt = mConfig.RootTypes[i1];
                // Inserting at i1 in ascending order keeps the root types in their configured
                // order at the top of the tree.
                nrow = dsRes.InsertRow(i1);
                manager.CreateRowStructureWithValueHash(mt, dsRes, nrow, aRootRef, htValues);
            }
            String v0 = dsApp.GetString(0, "Name");
            // Goes above the root type rows and carries the grand total across every object.
            nrow = dsRes.InsertRow(0);
            dsRes.SetValue(nrow, "Name", v0);
            dsRes.SetValue(nrow, "Currency", manager.DefaultCurrency.RefImage);
            nrow.RowInfo = new AlfaDataSetRowInfo(font);
            manager.AddRowToValueHash(aZeroRef, dsRes, nrow, aRootRef, htValues);
            for (int i = 0; i < dsValues.Count; i++)
            {
                AlfaReference vref = dsValues[i].Reference;
                int iYear = dsValues.GetInt(i, "Year");
                // Values with no year or no amount are skipped; they are marked by the MinValue
                // sentinels.
                if (iYear != Int32.MinValue)
                {
                    double dV = dsValues.GetReal(i, "Value");
                    if (dV != Double.MinValue)
                    {
                        AlfaReference anObj = dsValues.GetReference(i, "Owner");
                        AlfaReference aMonType = dsValues.GetReference(i, "MonetaryType");
                        String strCode = dsValues.GetString(i, "MonetaryCodeId");
                        // Returns -1 when no column exists for this code and year, for example a
                        // year outside the set range; such values are left out of both the cells
                        // and the totals.
                        int iCIndex = manager.GetColumnIndex(dsRes, strCode, iYear);
                        if (iCIndex != -1)
                        {
                            String strKey = MonetaryObjectManager.CreateSemObjectCostHashKey(anObj, aMonType);
                            AlfaDataSetRow row = (AlfaDataSetRow)htRowContainer[strKey];
                            if (row != null)
                            {
                                // Each cost column is followed by a column that holds the
                                // reference of the stored value record.
                                row[iCIndex].Set(dV);
                                row[iCIndex + 1].Set(vref);
                            }
                            // Totals are added even when no row matched the key: once per object,
                            // once per root type across objects, and once as the grand total.
                            manager.AddHashValue(htValues, anObj, strCode, iYear, aZeroRef, dV);
                            manager.AddHashValue(htValues, aRootRef, strCode, iYear, aMonType, dV);
                            manager.AddHashValue(htValues, aRootRef, strCode, iYear, aZeroRef, dV);
                        }
                    }
                }
            }
            int l = dsRes.EnumerateLevels();
            // The tree depth is set one level deeper than the number of levels counted.
            dsRes.Info.TreeLevel = l + 1;
            return dsRes;
        }

    }
}
