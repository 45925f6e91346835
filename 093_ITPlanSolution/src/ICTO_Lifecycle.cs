/*
 * Builds a lifecycle Gantt view for the ICT objects referenced by the presented object. OnGetData
 * reads the context settings, then CreateGanttDataSet queries each object, its catalog elements
 * and its Application, Component, StandardPlatform and VendorProduct records into one nested data
 * set. For applications it also adds their stacks and deployments. The recursive CreateGanttRow
 * turns that tree into diagram rows: each non-status row becomes a row with a milestone over its
 * own dates, and each time status becomes a colored bar on its parent's row. A context flag
 * toggled by OnExecuteAction and reloaded by ReadGanttContext controls the catalog-element branch.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lucene.Net.Codecs;
using System.Drawing;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Data.Common;
using Newtonsoft.Json.Linq;

namespace ITPlanSolution
{
	/// <summary>
	/// The step and catalog-element fields are overwritten from context on every OnGetData call, so
	/// their initial values only matter before the first call.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
    public class ICTO_Lifecycle : ObjectsTimeSchedule
    {
        //**************************** CLASS ATTRIBUTES ****************************************//

        protected string step = "Monthly";
        /// <summary>
        /// Decides whether CreateGanttDataSet adds catalog-element rows under each ICT object;
        /// reloaded from the ShowCatalogElement context value by ReadGanttContext.
        /// </summary>
        protected bool bShowCatalogElement = true;

        //**************************** CLASS PROCEDURES ****************************************//
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                // Clearing the caption and diagram first means an empty data set or an exception
                // leaves GanttDiagram null instead of showing a diagram from an earlier call.
                anObject.CaptionBarString = "";
                anObject.GanttDiagram = null;
                // The TimeStep context value replaces the monthly default and is passed to the
                // diagram factory below.
                step = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");

                // Context is read before the button state and the data build, since both use
                // bShowCatalogElement.
                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);

                // The base reference is wrapped in a reference array; CreateGanttDataSet makes one
                // top-level row for each entry its query finds.
                AlfaRefArray refs = new AlfaRefArray(anObject.BaseReference);

                AlfaDataSet ganttDataSet = CreateGanttDataSet(refs);
                // With no rows the method returns before a diagram is created, so no legend,
                // milestones or sorting happen either.
                if (AlfaDataSet.IsNullOrEmpty(ganttDataSet))
                {
                    return;
                }

                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate("ICT Object Lifecycle"), step, AlfaGanttStyle.DetailedGantt);

                for (int i = 0; i < ganttDataSet.Count; i++)
                {
                    // Only level-0 rows are passed in, because CreateGanttRow recurses into
                    // sub-rows itself; deeper rows handled here too would be drawn twice.
                    if (ganttDataSet[i].Level == 0)
                    {
                        // Toplevel row
                        CreateGanttRow(anObject, null, ganttDataSet[i], ganttDataSet.Columns);
                    }
                }

                AdjustDiagramBeginEnd(anObject);

                if (bSortSchedule)
                {
                    // Sorting runs only after every row has been added.
                    GanttDiagramManager.SortSchedule(anObject.GanttDiagram, bSortByDate);
                }

                if (bShowEnterpriseMilestones)
                {
                    CreateEnterpriseMilestones(anObject);
                }

                CreateGanttLegend(anObject);
            }
            catch (Exception e)
            {
                // Errors are stored on the presented object instead of being thrown, keeping
                // whatever diagram state was reached.
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Turns one data-set row into diagram content and recurses through its sub-rows.
        /// TimeStatus rows get no diagram row of their own: they become a bar item on aParentRow,
        /// which is non-null for them because CreateGanttDataSet only places TimeStatus rows as
        /// sub-rows. Every other row becomes a new diagram row, top-level when aParentRow is null.
        /// </summary>
        protected void CreateGanttRow(AlfaPresentationGanttDiagram anObject, AlfaGanttDiagramRow aParentRow, AlfaDataSetRow aRow, AlfaStrArray aColumns)
        {
            AlfaReference reference = aRow.Reference;

            if (Cntx.GetClassName(reference).Equals("TimeStatus"))
            {
                string status = aRow.GetString(aColumns.IndexOf("Status"), false);
                AlfaRefImage refImage = new AlfaRefImage(aRow.Reference, Tr.TranslateMM(status));
                DateTime startDate = aRow.GetDate(aColumns.IndexOf("StartDate"));
                DateTime endDate = aRow.GetDate(aColumns.IndexOf("EndDate"));
                AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImage, startDate, endDate);

                // The lifecycle definition comes from the parent row's class, so one status string
                // can map to different phase colors for an Application and a Deployment; with no
                // definition or no matching phase the bar keeps its default color.
                ObjectLifeCycle lifeCycle = GetLifeCycleDef(aParentRow.RefImage.ClassId);
                if (lifeCycle != null)
                {
                    ObjectPhase  phase = lifeCycle.GetObjectStatusDef(status);
                    if (phase != null)
                    {
                        item.Color = phase.Color;
                    }
                }
                aParentRow.Items.Add(item);
            }
            else
            {
                string name = aRow.GetString(aColumns.IndexOf("Name"), true);

                AlfaRefImage refImage = new AlfaRefImage(reference, name);
                AlfaGanttDiagramRow newRow = null;

                if (aParentRow == null)
                {
                    newRow = anObject.GanttDiagram.CreateRow(refImage);
                }
                else
                {
                    newRow = aParentRow.CreateRow(refImage);
                }

                objectColors.SetGanttRowStyle(newRow, reference);

                DateTime startDate = aRow.GetDate(aColumns.IndexOf("StartDate"));
                DateTime endDate = aRow.GetDate(aColumns.IndexOf("EndDate"));
                AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, startDate, endDate);
                // The object's own span is drawn as a milestone with the default time-line color,
                // while its statuses appear as colored bars on the same row.
                item.ItemType = AlfaGanttItemType.Milestone;
                item.SetDefaultTimeLineColor(Cntx, null);
                newRow.Items.Add(item);

                // Children are handled after the row's own item, so status bars follow the
                // milestone in Items and child objects become nested rows.
                if (aRow.HasChildren)
                {
                    for (int i = 0; i < aRow.Rows.Count; i++)
                    {
                        CreateGanttRow(anObject, newRow, aRow.Rows[i], aColumns);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the nested data set that OnGetData renders, with Name, StartDate, EndDate and
        /// Status columns shared by every level. For each ICT object its query returns, it adds a
        /// top-level row, then under it the object's time statuses, its catalog elements when
        /// bShowCatalogElement is set, and the records of each lifecycle class whose ICTObject
        /// property points to it. Objects the query does not return get no row.
        /// </summary>
        protected virtual AlfaDataSet CreateGanttDataSet(AlfaRefArray ictoRefs)
        {
            // Candidate lifecycle classes; each is used only if it exists in the model and has
            // StartDate and EndDate properties.
            AlfaStrArray lifeclycles = new AlfaStrArray("Application,Component,StandardPlatform,VendorProduct", ',');
            AlfaDataSet dataSet = Cntx.CreateDataSet();


            dataSet.AddColumn("Name", AlfaValueType.String);
            dataSet.AddColumn("StartDate", AlfaValueType.Date);
            dataSet.AddColumn("EndDate", AlfaValueType.Date);
            dataSet.AddColumn("Status", AlfaValueType.String);

            // create root rows for each ICTObject
            for (int i = 0; i < ictoRefs.Count; i++)
            {
                AlfaReference ictoRef = ictoRefs[i];
                
                //add ICTObject lifecycle time status
                AlfaSql sql = new AlfaSql("ICTObject", "ICTObject.Name,ICTObject.StartDate,ICTObject.EndDate,PS.StartDate,PS.EndDate,PS.Status,PS.REFSTR", "ICTObject.Name,PS.StartDate,PS.EndDate");
                // The left join yields one row per time status, or a single row with empty status
                // columns when the object has none, so the object's own fields are on row 0
                // whenever it exists.
                sql.Join = "LEFTJOIN TimeStatus AS PS ON PS.Owner = ICTObject.REFSTR";
                sql.Where = "ICTObject.REFSTR = '" + ictoRef + "'";
                AlfaDataSet dataSet1 = Cntx.GetDataSet(sql);

                if (!AlfaDataSet.IsNullOrEmpty(dataSet1))
                {
                    AlfaDataSetRow row = dataSet.AddEmptyRow();

                    // Row 0 supplies the object's reference and own dates, which repeat on every
                    // joined row.
                    dataSet[dataSet.Count - 1].Reference = dataSet1[0].Reference;
                    DateTime dateStart = dataSet1.GetDate(0, "ICTObject.StartDate");
                    DateTime dateEnd = dataSet1.GetDate(0, "ICTObject.EndDate");
                    dataSet.PutValue(dataSet.Count - 1, "Name", dataSet1.GetString(0, "ICTObject.Name"));
                    dataSet.PutValue(dataSet.Count - 1, "StartDate", dateStart);
                    dataSet.PutValue(dataSet.Count - 1, "EndDate", dateEnd);

                    for (int j = 0; j < dataSet1.Count; j++)
                    {
                        AlfaReference curStatusRef = dataSet1.GetReference(j, "PS.REFSTR");
                        dateStart = dataSet1.GetDate(j, "PS.StartDate");
                        dateEnd = dataSet1.GetDate(j, "PS.EndDate");
                        AlfaValue status = dataSet1.GetValue(j, "PS.Status");
                        // A status becomes a sub-row only with a reference, both dates and a
                        // non-empty status; this drops the empty row the left join gives an object
                        // without statuses, and any status missing a date.
                        if (!curStatusRef.IsEmpty && dateStart != DateTime.MinValue && dateEnd != DateTime.MinValue && !AlfaValue.IsNullOrEmpty(status))
                        {
                            AlfaDataSetRow row2 = dataSet[dataSet.Count - 1].CreateSubRow();
                            row2.Reference = curStatusRef;
                            row2[dataSet.GetColIndex("StartDate")].Set(dateStart);
                            row2[dataSet.GetColIndex("EndDate")].Set(dateEnd);
                            row2[dataSet.GetColIndex("Status")].Set(status);
                        }
                    }
                    if (bShowCatalogElement)
                    {
                        //add ICTO catalog element lifecycle time statuses
                        AlfaStrArray cols = new AlfaStrArray("ICTObject.Name,ComponentCatalog.Name,ICTObjectCatalogElement.StartDate,ICTObjectCatalogElement.EndDate," +
                            "ICTObjectCatalogElement.Catalog,ICTObjectCatalogElement.ICTObject", ',');
                        cols.Add("PS.StartDate");
                        cols.Add("PS.EndDate");
                        cols.Add("PS.Status");
                        cols.Add("PS.REFSTR");
                        sql = new AlfaSql("ICTObjectCatalogElement", cols.ToCommaString(), "ComponentCatalog.Name");
                        sql.Join = "INNERJOIN ICTObject ON ICTObjectCatalogElement.ICTObject = ICTObject.REFSTR " +
                            " INNERJOIN ComponentCatalog ON ICTObjectCatalogElement.Catalog = ComponentCatalog.REFSTR" +
                            " LEFTJOIN TimeStatus AS PS ON PS.Owner = ICTObjectCatalogElement.REFSTR";

                        sql.Where = "ICTObjectCatalogElement.ICTObject Contains " + ictoRef.ToSqlString();

                        dataSet1 = Cntx.GetDataSet(sql);

                        if (dataSet1.Count > 0)
                        {
                            // Object and catalog names are merged into one label, e.g. 'Billing'
                            // and 'Servers' give 'Billing - Servers', and the merged column is
                            // renamed Name so the lookup below finds it by that name.
                            dataSet1.JoinColumns("ICTObject.Name,ComponentCatalog.Name", "ICTObject.Name", " - ");
                            dataSet1.RenameColumn("ICTObject.Name", "Name");
                            AlfaDataSetRow row2 = null;
                            for (int j2 = 0; j2 < dataSet1.Count; j2++)
                            {
                                // Each element can appear on several rows, one per status. A new
                                // element sub-row starts only when the reference differs from the
                                // previous row's, so those rows share one sub-row provided they
                                // are consecutive in the result.
                                if (row2 == null || !row2.Reference.Equals(dataSet1[j2].Reference))
                                {
                                    // Catalog element rows hang under the ICT object row, beside
                                    // its own status rows.
                                    row2 = row.CreateSubRow();
                                    row2.Reference = dataSet1[j2].Reference;
                                    dateStart = dataSet1.GetDate(j2, "ICTObjectCatalogElement.StartDate");
                                    dateEnd = dataSet1.GetDate(j2, "ICTObjectCatalogElement.EndDate");
                                    row2[dataSet.GetColIndex("Name")].Set(dataSet1[j2].GetString(dataSet1.GetColIndex("Name"),  true));
                                    row2[dataSet.GetColIndex("StartDate")].Set(dateStart);
                                    row2[dataSet.GetColIndex("EndDate")].Set(dateEnd);
                                }
                                AlfaReference reference = dataSet1.GetReference(j2, "PS.REFSTR");
                                dateStart = dataSet1.GetDate(j2, "PS.StartDate");
                                dateEnd = dataSet1.GetDate(j2, "PS.EndDate");
                                AlfaValue status = dataSet1.GetValue(j2, "PS.Status");
                                if (!reference.IsEmpty && dateStart != DateTime.MinValue && dateEnd != DateTime.MinValue && !AlfaValue.IsNullOrEmpty(status))
                                {
                                    AlfaDataSetRow row3 = row2.CreateSubRow();
                                    row3.Reference = reference;
                                    row3[dataSet.GetColIndex("StartDate")].Set(dateStart);
                                    row3[dataSet.GetColIndex("EndDate")].Set(dateEnd);
                                    row3[dataSet.GetColIndex("Status")].Set(status);
                                }
                            }
                        }
                    }
                    
                    for (int j = 0; j < lifeclycles.Count; j++)
                    {
                        // A class not found in the model gives null and is skipped.
                        AlfaClass lifecycleClass = Cntx.FindClassByName(lifeclycles[j]);
                        if (lifecycleClass != null && lifecycleClass.HasProperty("StartDate") && lifecycleClass.HasProperty("EndDate"))
                        {
                            AlfaStrArray cols = new AlfaStrArray("Name,Version,StartDate,EndDate", ',');
                            // For Component this gives Component.Name, Component.Version,
                            // Component.StartDate and Component.EndDate; the same list is also the
                            // sort order.
                            cols.AddPrefix(lifecycleClass.Name + ".");
                            cols.Add("PS.StartDate");
                            cols.Add("PS.EndDate");
                            cols.Add("PS.Status");
                            cols.Add("PS.REFSTR");

                            sql = new AlfaSql(lifecycleClass.Name, cols.ToCommaString(), cols.ToCommaString());
                            sql.Join = "LEFTJOIN TimeStatus AS PS ON PS.Owner = "+lifecycleClass.Name+".REFSTR";
                            sql.Where = lifecycleClass.Name + ".ICTObject = '" + ictoRef + "'";
                            dataSet1 = Cntx.GetDataSet(sql);

                            if (!AlfaDataSet.IsNullOrEmpty(dataSet1))
                            {
                                // Name and version are merged into the Name column, e.g. 'Portal'
                                // and '2.1' become 'Portal v.2.1'; column 0, read below, holds
                                // this merged label.
                                dataSet1.JoinColumns(lifecycleClass.Name + ".Name," + lifecycleClass.Name + ".Version", lifecycleClass.Name + ".Name", " v.");
                                AlfaDataSetRow row2 = null;

                                
                                for (int k = 0; k < dataSet1.Count; k++)
                                {
                                    // Same grouping as for catalog elements: one sub-row per
                                    // record, then one status sub-row per valid joined status.
                                    if (row2 == null || !row2.Reference.Equals(dataSet1[k].Reference))
                                    {
                                        row2 = row.CreateSubRow();
                                        row2.Reference = dataSet1[k].Reference;
                                        dateStart = dataSet1.GetDate(k, lifecycleClass.Name + ".StartDate");
                                        dateEnd = dataSet1.GetDate(k, lifecycleClass.Name + ".EndDate");
                                        row2[dataSet.GetColIndex("Name")].Set(dataSet1[k].GetString(0, true));
                                        row2[dataSet.GetColIndex("StartDate")].Set(dateStart);
                                        row2[dataSet.GetColIndex("EndDate")].Set(dateEnd);
                                        // Stacks are built as soon as an Application's row exists,
                                        // so they come before that application's status rows among
                                        // its children.
                                        if (lifecycleClass.Name.Equals("Application"))
                                        {
                                            // for Application create also stacks and deployments
                                            CreateApplicationStacks(row2, dataSet.Columns);
                                        }
                                    }
                                    AlfaReference reference = dataSet1.GetReference(k, "PS.REFSTR");
                                    dateStart = dataSet1.GetDate(k, "PS.StartDate");
                                    dateEnd = dataSet1.GetDate(k, "PS.EndDate");
                                    AlfaValue status = dataSet1.GetValue(k, "PS.Status");
                                    if (!reference.IsEmpty && dateStart != DateTime.MinValue && dateEnd != DateTime.MinValue && !AlfaValue.IsNullOrEmpty(status))
                                    {
                                        AlfaDataSetRow row3 = row2.CreateSubRow();
                                        row3.Reference = reference;
                                        row3[dataSet.GetColIndex("StartDate")].Set(dateStart);
                                        row3[dataSet.GetColIndex("EndDate")].Set(dateEnd);
                                        row3[dataSet.GetColIndex("Status")].Set(status);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Adds a sub-row for each Stack owned by the application row's reference, each with its
        /// status sub-rows and, through CreateStackDeployments, its deployments. Column positions
        /// come from aColumns, the top data set's column list, because every level shares that
        /// layout. When the query returns nothing, no rows are added.
        /// </summary>
        private void CreateApplicationStacks(AlfaDataSetRow aParentRow, AlfaStrArray aColumns)
        {
            AlfaReference applicationRef = aParentRow.Reference;

            AlfaSql sql = new AlfaSql("Stack", "Stack.Name,Stack.Version,Stack.StartDate,Stack.EndDate,"+
                "PS.StartDate,PS.EndDate,PS.Status,PS.REFSTR","Stack.Name,Stack.Version,PS.StartDate,PS.EndDate");
            sql.Join = "LEFTJOIN TimeStatus AS PS ON PS.Owner = Stack.REFSTR";
            sql.Where = "Stack.Owner = '" + applicationRef + "'";
            AlfaDataSet stackLifecycle = Cntx.GetDataSet(sql);

            if (AlfaDataSet.IsNullOrEmpty(stackLifecycle))
            {
                return;
            }
                                
            // Name and version become one label, e.g. 'Web' and '3' give 'Web v.3'.
            stackLifecycle.JoinColumns("Stack.Name,Stack.Version", "Stack.Name", " v.");
            DateTime dateStart = DateTime.MinValue;
            DateTime dateEnd = DateTime.MinValue;
            AlfaDataSetRow row2 = null;

            for (int k = 0; k < stackLifecycle.Count; k++)
            {
                if (row2 == null || !row2.Reference.Equals(stackLifecycle[k].Reference))
                {
                    row2 = aParentRow.CreateSubRow();
                    row2.Reference = stackLifecycle[k].Reference;
                    dateStart = stackLifecycle.GetDate(k, "Stack.StartDate");
                    dateEnd = stackLifecycle.GetDate(k, "Stack.EndDate");
                    row2[aColumns.IndexOf("Name")].Set(stackLifecycle[k].GetString(0, true));
                    row2[aColumns.IndexOf("StartDate")].Set(dateStart);
                    row2[aColumns.IndexOf("EndDate")].Set(dateEnd);

                    // Deployments are queried once per stack, when its first row is seen, and
                    // precede the stack's status rows.
                    CreateStackDeployments(row2, aColumns);
                }
                AlfaReference reference = stackLifecycle.GetReference(k, "PS.REFSTR");
                dateStart = stackLifecycle.GetDate(k, "PS.StartDate");
                dateEnd = stackLifecycle.GetDate(k, "PS.EndDate");
                AlfaValue status = stackLifecycle.GetValue(k, "PS.Status");
                if (!reference.IsEmpty && dateStart != DateTime.MinValue && dateEnd != DateTime.MinValue && !AlfaValue.IsNullOrEmpty(status))
                {
                    AlfaDataSetRow row3 = row2.CreateSubRow();
                    row3.Reference = reference;
                    row3[aColumns.IndexOf("StartDate")].Set(dateStart);
                    row3[aColumns.IndexOf("EndDate")].Set(dateEnd);
                    row3[aColumns.IndexOf("Status")].Set(status);
                }
            }
        }

        /// <summary>
        /// Adds one sub-row per Deployment whose Stack property is the stack row's reference, plus
        /// its valid time statuses, using the same grouping and filter as the levels above;
        /// deployments are the deepest level of the tree.
        /// </summary>
        private void CreateStackDeployments(AlfaDataSetRow aParentRow, AlfaStrArray aColumns)
        {
            AlfaReference stackRef = aParentRow.Reference;

            AlfaSql sql = new AlfaSql("Deployment", "Deployment.Name,Deployment.StartDate,Deployment.EndDate," +
                "PS.StartDate,PS.EndDate,PS.Status,PS.REFSTR", "Deployment.Name,PS.StartDate,PS.EndDate");
            sql.Join = "LEFTJOIN TimeStatus AS PS ON PS.Owner = Deployment.REFSTR";
            sql.Where = "Deployment.Stack = '" + stackRef + "'";
            AlfaDataSet lifecycle = Cntx.GetDataSet(sql);

            if (AlfaDataSet.IsNullOrEmpty(lifecycle))
            {
                return;
            }

            DateTime dateStart = DateTime.MinValue;
            DateTime dateEnd = DateTime.MinValue;
            AlfaDataSetRow row2 = null;

            for (int k = 0; k < lifecycle.Count; k++)
            {
                if (row2 == null || !row2.Reference.Equals(lifecycle[k].Reference))
                {
                    row2 = aParentRow.CreateSubRow();
                    row2.Reference = lifecycle[k].Reference;
                    dateStart = lifecycle.GetDate(k, "Deployment.StartDate");
                    dateEnd = lifecycle.GetDate(k, "Deployment.EndDate");
                    row2[aColumns.IndexOf("Name")].Set(lifecycle[k].GetString(0, true));
                    row2[aColumns.IndexOf("StartDate")].Set(dateStart);
                    row2[aColumns.IndexOf("EndDate")].Set(dateEnd);
                }
                AlfaReference reference = lifecycle.GetReference(k, "PS.REFSTR");
                dateStart = lifecycle.GetDate(k, "PS.StartDate");
                dateEnd = lifecycle.GetDate(k, "PS.EndDate");
                AlfaValue status = lifecycle.GetValue(k, "PS.Status");
                if (!reference.IsEmpty && dateStart != DateTime.MinValue && dateEnd != DateTime.MinValue && !AlfaValue.IsNullOrEmpty(status))
                {
                    AlfaDataSetRow row3 = row2.CreateSubRow();
                    row3.Reference = reference;
                    row3[aColumns.IndexOf("StartDate")].Set(dateStart);
                    row3[aColumns.IndexOf("EndDate")].Set(dateEnd);
                    row3[aColumns.IndexOf("Status")].Set(status);
                }
            }
        }
        /// <summary>
        /// The ShowCatalogElements button writes the negation of the stored flag back to the
        /// context and refreshes the context instance; the next data request then reloads the new
        /// value through ReadGanttContext. Other actions go to the base handler.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "ShowCatalogElements")
                {
                    bShowCatalogElement = Cntx.GetBoolValue(anObject.ContextReference, "ShowCatalogElement");
                    Cntx.PutValue(anObject.ContextReference, "ShowCatalogElement", !bShowCatalogElement);
                    anObject.View.UpdateContextInstance();
                }
                else
                {
                    base.OnExecuteAction(anObject, anInfo);
                }

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
        /// <summary>
        /// Adds the catalog-element flag to the settings the base class reads.
        /// </summary>
        protected override void ReadGanttContext(AlfaPresentationObject anObject)
        {
            base.ReadGanttContext(anObject);

            bShowCatalogElement = Cntx.GetBoolValue(anObject.ContextReference, "ShowCatalogElement");
        }
        /// <summary>
        /// Keeps the toggle button's checked state matching the flag just read.
        /// </summary>
        protected override void SetGanttButtonState(AlfaPresentationObject anObject)
        {
            base.SetGanttButtonState(anObject);

            anObject.SetButtonCheckState("ShowCatalogElements",  bShowCatalogElement);
        }
    }
}
