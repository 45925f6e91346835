/*
 * Produces the data set for a Kanban report whose items come from a data workbench, then reshapes
 * it for the board. GetDataSet turns the search entry into SQL, limits it to the workbench's main
 * references, runs it and loads the instances of the result rows. It then converts reference-array
 * and role columns into image arrays before handing the set to the normalization and column-info
 * steps. HandleRefImageArrayCells overrides a base hook and copies rows whose row-property or
 * column-property cell holds several images, so each image gets its own row. Both adaptation
 * methods catch and log any exception, leaving the data set as far as it had been changed.
 */
using AlfaCore;
using AlfaCore.DataWorkbench;
using QuanoLix;
using PrideRen;
using PrideRen.DataWorkbench;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace ITPlanSolution
{
    public class KanbanReportDataWorkbenchImpl : KanbanReportImpl
    {
        /// <summary>
        /// Supplies the main references, the stored refs key, the visible query properties and the
        /// edit manager used by the methods below.
        /// </summary>
        private AlfaDataWorkbench dataWorkbench;
        public AlfaDataWorkbench DataWorkbench
        {
            get
            {
                return dataWorkbench;
            }
        }

        public KanbanReportDataWorkbenchImpl(IAlfaContext aCntx, KanbanReportDataWorkbenchDef aDef, AlfaDataWorkbench dw) : base(aCntx, aDef)
        {
            dataWorkbench = dw;
        }

        public override AlfaDataSet GetDataSet(AlfaSearchEntry aSearchEntry, NameValueCollection sqlParams, MatrixDiagramReportDef reportDef = null)
        {
            //Preprocess the sql query  
            var sql = PreprocessSearchEntryQuery(aSearchEntry);

            // A query that is empty after preprocessing ends the call with a null data set, and
            // nothing is run.
            if (sql == "")
            {
                return null;
            }

            AlfaDataSet result = null;
            // The database's cap on IN-list size decides how the workbench references are placed
            // in the query.
            var parameterLimit = Cntx.ModelSource.DB.MaxNumberElementsInInExpression;

            // If there are too many elements then select them from the stored refs table instead of listing them in the query.
            if (dataWorkbench.MainRefs.Count > parameterLimit && !string.IsNullOrEmpty(dataWorkbench.RefsKey))
            {
                // Example: with a cap of 1000, 1500 main references and a RefsKey, this subselect
                // reads the references from the stored refs table. With 1500 references but no
                // RefsKey, or with 800 references, the else branch lists them instead. Single
                // quotes in the key are doubled so the key stays one SQL string literal.
                var inExpression = $"SELECT REFSTR FROM {DataWorkbenchDef.MAIN_TABLE_REFS} WHERE A_KEY = '{dataWorkbench.RefsKey.Replace("'", "''")}'";
                // The entry is added to the caller's sqlParams before parametrizing, so
                // GetParametrizedSql can substitute the subselect. The caller's collection still
                // holds this entry after the call returns.
                sqlParams.Add(DataWorkbenchDef.PARAM_IN_DWB_REFS, inExpression);

                sql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sql, new AlfaRefArray() { baseRef }, contextRef, sqlParams, false);

                var fullSqlQuery = AlfaSqlParser.GetParser(sql, Cntx.ModelSource).CreateQuery(sql);
                // Both workbench flags are set in either branch before the query runs.
                fullSqlQuery.ForWorkBench = true;
                fullSqlQuery.ForWorkBenchKanban = true;
                result = Cntx.ModelSource.GetDataSet(fullSqlQuery);
            }
            else
            {
                sql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sql, new AlfaRefArray() { baseRef }, contextRef, sqlParams, false);
                var fullSqlQuery = AlfaSqlParser.GetParser(sql, Cntx.ModelSource).CreateQuery(sql);
                // In this branch the references are passed as an IN-expression parameter, and the
                // helper decides whether the IN operator expression may be split.
                fullSqlQuery.ShouldSplitInOperatorExpression = ExtendedDataSetHelper.ShouldConvertInExpression;

                NameValueCollection parameters = new NameValueCollection();
                // The IN-expression is built from all main references and set on the parsed query
                // separately from sqlParams, which were already applied above.
                ExtendedDataSetHelper.SetNonConvertableInExpressionParameter(parameters, Cntx.ModelSource.DB.GetInExpressionForAlfaReferenceList(dataWorkbench.MainRefs));
                fullSqlQuery.SetParameters(parameters, false);
                fullSqlQuery.ForWorkBench = true;
                fullSqlQuery.ForWorkBenchKanban = true;
                result = Cntx.ModelSource.GetDataSet(fullSqlQuery);
            }

            // Loads the instances of every row reference in one call, before any column is
            // adapted.
            var instRefsRes = new AlfaRefArray(result.GetRowReferences());
            Cntx.ModelSource.GetInstances(new AlfaInstRefArray(instRefsRes));

            // Both adaptation steps run before NormalizeDataSet and SetColumnInfoToDataSet, so
            // those steps receive the converted image-array values.
            AdaptRefArrayColums(result);
            DataWorkbenchCustomGanttReport.AdaptCalculatedPropsReferenceColumns(Cntx.ModelSource, this.dataWorkbench, result);

            NormalizeDataSet(result);

            SetColumnInfoToDataSet(result);
            return result;
        }

        /// <summary>
        /// Rewrites columns named as alias plus property into image-array values, using the
        /// workbench's visible properties to choose between a role-type path and a property path.
        /// </summary>
        private void AdaptRefArrayColums(AlfaDataSet ds)
        {
            try
            {
                this.DataWorkbench.GetRefArrayProps(ds, "");
                for (int aColIndex = 0; aColIndex < ds.Columns.Count; aColIndex++)
                {
                    string colName = ds.Columns[aColIndex];

                    // Only names with exactly one dot are examined. 'T.Owner' splits into two
                    // parts and is handled, while 'Owner' or 'A.B.C' are skipped.
                    AlfaStrArray queryProp = new AlfaStrArray(colName, ".");
                    if (queryProp.Count == 2)
                    {
                        // The visible property list is fetched again for each such column. A null
                        // list or a missing match leaves the column unchanged.
                        AlfaQueryProperty alfaQueryProperty = AlfaDataWorkbench.GetDataWorkbenchVisiblePropsForChartVisualizations(Cntx.ModelSource, this.DataWorkbench)?.FindByClassAliasAndName(queryProp[0], queryProp[1]);
                        if (alfaQueryProperty != null && alfaQueryProperty.Type == "RoleType")
                        {
                            // First pass: collects each distinct reference found in this column's
                            // cell tags, so their instances can be loaded in one batch.
                            List<AlfaReference> images = new List<AlfaReference>();
                            for (int idx = 0; idx < ds.Count; idx++)
                            {
                                AlfaDataSetCellInfo cell = ds.GetCellInfo(idx, aColIndex);
                                if (cell != null && cell.Tag != null)
                                {
                                    List<AlfaRefImage> tmp = cell.Tag as List<AlfaRefImage>;
                                    if (tmp != null)
                                    {
                                        for (int i = 0; i < tmp.Count; i++)
                                        {
                                            if (!images.Contains(tmp[i]))
                                                images.Add(tmp[i]);
                                        }
                                    }
                                }
                            }

                            // Second pass: each cell whose tag is an image list is replaced by an
                            // image array resolved through the model source, dropping entries that
                            // resolve to null. Cells without such a tag keep their value. For
                            // example, a tag with three references, one of which has no image,
                            // becomes a two-element array.
                            if (images.Count > 0)
                            {
                                ds.SetColRefImageArraySubType(colName, false);
                                AlfaRefArray imagesRefs = new AlfaRefArray(images);
                                this.Cntx.ModelSource.GetInstances(new AlfaInstRefArray(imagesRefs));
                                for (int idx = 0; idx < ds.Count; idx++)
                                {
                                    AlfaDataSetCellInfo cell = ds.GetCellInfo(idx, aColIndex);
                                    if (cell != null && cell.Tag != null)
                                    {
                                        List<AlfaRefImage> tmp = cell.Tag as List<AlfaRefImage>;
                                        if (tmp != null)
                                        {
                                            AlfaRefImageArray refImageArrayVal = new AlfaRefImageArray();
                                            for (int i = 0; i < tmp.Count; i++)
                                            {
                                                AlfaRefImage tmpRefImageVal = Cntx.ModelSource.GetRefImage(tmp[i]);
                                                if (tmpRefImageVal != null)
                                                    refImageArrayVal.Add(tmpRefImageVal);
                                            }
                                            ds[idx].Values[aColIndex] = new AlfaRefImageArrayValue(refImageArrayVal);
                                        }
                                    }
                                }
                            }
                        }
                        else if (alfaQueryProperty != null && alfaQueryProperty.IsProperty && ds.GetColumnType(aColIndex) == AlfaValueType.RefImageArray)
                        {
                            // For a property column already typed as RefImageArray, the references
                            // come from the column values rather than cell tags. Duplicates are
                            // removed before the single batch load.
                            ds.SetColRefImageArraySubType(colName, false);
                            AlfaRefArray imagesRefs = ds.GetColumnRefArray(colName);
                            imagesRefs = new AlfaRefArray(new List<AlfaReference>(imagesRefs).Distinct().ToList());
                            this.Cntx.ModelSource.GetInstances(new AlfaInstRefArray(imagesRefs));

                            //För konvertering av RefImage värden
                            this.DataWorkbench.EditManager.LoadClassFullnameHash(imagesRefs);
                            // Both hashes are loaded for these references before any cell is
                            // converted through GetRefImageValueFromHash.
                            this.DataWorkbench.EditManager.LoadImagePropertiesHash(imagesRefs, ds);
                            for (int idx = 0; idx < ds.Count; idx++)
                            {
                                // Only defined reference cells are converted. Each reference is
                                // mapped through the edit manager's hash, and references with no
                                // image are dropped.
                                AlfaRefCValue cell = ds[idx].Values[aColIndex] as AlfaRefCValue;
                                if (cell != null && cell.Defined())
                                {
                                    AlfaRefImageArray refImageArrayVal = new AlfaRefImageArray();
                                    for (int y = 0; y < cell.Datum.Count; y++)
                                    {
                                        AlfaRefImage tmpRefImageVal = this.DataWorkbench.EditManager.GetRefImageValueFromHash(cell.Datum[y]);
                                        if (tmpRefImageVal != null)
                                            refImageArrayVal.Add(tmpRefImageVal);
                                    }
                                    ds[idx].Values[aColIndex] = new AlfaRefImageArrayValue(refImageArrayVal);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception in one column stops the remaining columns from being adapted.
                // Changes already made stay, and GetDataSet carries on with the partly converted
                // set.
                LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
            }
        }

        /// <summary>
        /// Copies rows so that a card whose row or column property holds several images appears
        /// once per image.
        /// </summary>
        protected override void HandleRefImageArrayCells(AlfaDataSet ds)
        {
            try
            {
                if (ds == null)
                    return;

                AlfaDataSet dsToAdd = null;

                var reportDef = this.reportDef as KanbanReportDataWorkbenchDef;
                // Columns are compared with these property names after any alias prefix is
                // removed.
                string rowProperty = reportDef.RowProperty;
                string columnProperty = reportDef.ColumnProperty;

                for (int aColIndex = 0; aColIndex < ds.Columns.Count; aColIndex++)
                {
                    string colName = ds.Columns[aColIndex];
                    // Strips everything up to the first dot, so 'T.Status' becomes 'Status'.
                    int dotIndex = colName.IndexOf(".");
                    if (dotIndex >= 0)
                        colName = colName.Substring(dotIndex + 1);

                    if (colName == rowProperty || colName == columnProperty)
                    {
                        for (int index = 0; index < ds.Count; ++index)
                        {
                            AlfaDataSetCellInfo cell = ds.GetCellInfo(index, aColIndex);
                            if (cell != null && cell.Tag != null && cell.Tag is List<AlfaRefImage>)
                            {
                                List<AlfaRefImage> refImages = cell.Tag as List<AlfaRefImage>;
                                var dataSetValue = ds.GetValue(index, ds.Columns[aColIndex]);
                                // Cells with zero or one image are left as they are.
                                if (refImages?.Count > 1)
                                {
                                    for (int k = 0; k < refImages.Count; k++)
                                    {
                                        AlfaRefImageValue ri = dataSetValue as AlfaRefImageValue;
                                        // A copy is made for every image other than the one the
                                        // cell already shows. Example: with images A, B and C and
                                        // the cell showing A, copies are added for B and C, and
                                        // the original row stays for A. If the cell value is not a
                                        // defined single image, all three get copies and the
                                        // original row remains as well.
                                        if (ri == null || !ri.Defined() || ri.Datum.Reference != refImages[k])
                                        {
                                            AlfaDataSetRow row = ds[index].CreateCopy(true);
                                            row.Values[aColIndex] = new AlfaRefImageValue(refImages[k]);
                                            if (dsToAdd == null)
                                                dsToAdd = ds.CreateEmptyCopy(true);

                                            dsToAdd.AddRow(row, false);
                                        }
                                    }
                                }
                            }
                        }

                        // Copies are appended after each matching column, and the holder is then
                        // emptied for reuse. Because ds.Count is read on every iteration, rows
                        // appended for one matching column are visited again when a later matching
                        // column is processed.
                        if (dsToAdd?.Count > 0)
                        {
                            ds.AddDataSet(dsToAdd, false);
                            dsToAdd.Rows.Clear();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged at debug level, and the data set keeps any rows already
                // appended.
                LogHelper.WriteDebug(LogSubjects.System, e.Message, e);
            }
        }
    }
}
