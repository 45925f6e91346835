/*
 * Builds a time chart for one element. The element's own bar is coloured by its object state, and
 * it is followed by a block of rows for its information flows and a block for its business support
 * entries. OnGetData is the only entry point. It drops any old diagram, reads the Gantt context
 * and button state, and loads three data sets: the element's own row, its connections and its
 * business support records. It then creates rows strictly from top to bottom, and each child row
 * pairs its own bar with a line marking the element's start and end dates. It ends by adding a
 * legend of the plan, active and retired states. Any exception is stored on the presented object
 * instead of being thrown.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ITPlanSolution
{
    /// <summary>
    /// Time schedule diagram showing the object state of an element, its information flows and its business support.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class COM_ElementsTimeStateDiagram
        : ObjectsTimeSchedule
    {
        #region Contructors
        public COM_ElementsTimeStateDiagram()
          : base()
        {
        }//Contructors
        #endregion

        #region Implementaion of the PresentationObjectHandler interface		
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                // The time step is read before the diagram exists because it is passed to
                // CreateDefaultGanttDiagram when the diagram is created further down.
                string sTimeStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");

                // The previous diagram is dropped first, so an early return below leaves no
                // diagram at all rather than stale content.
                anObject.GanttDiagram = null;

                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);

                string sClassNameBase = Cntx.GetClassName(anObject.BaseReference);
                // This starts as an array holding only the base reference, for the connections
                // query. The variable is later reused for the filtered X and Y reference lists.
                AlfaRefArray refArray = new AlfaRefArray(anObject.BaseReference);
                AlfaDataSet baseDataSet = Cntx.GetDataSet(anObject.BaseReference, "Name,Version,StartDate,EndDate,ObjectState", "");
                // Without a data row for the base reference nothing is drawn: no rows and no
                // legend are created.
                if (baseDataSet.Count == 0)
                    return;

                AlfaDataSet niDataSet = ApplicationManager.GetConnectionsDataSet(Cntx, refArray);
                AlfaDataSet boDataSet = BusinessSupportManager.GetObjectBusinessSupportDataSet(Cntx, anObject.BaseReference);

                //Create diagram
                string sTimeDescription = "";
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, sTimeDescription,
                    sTimeStep, AlfaGanttStyle.StackedFlowGantt);

                //Create base row
                AlfaRefImage refImage = baseDataSet.GetRefImage(0, "Name,Version", " v.");
                AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(refImage);
                objectColors.SetGanttRowStyle(row, refImage.Reference);

                // These dates are kept for the whole method. Every flow and support row reuses
                // them to draw the element's own start/end line beside its own bar.
                DateTime fromDate = baseDataSet.GetDate(0, "StartDate");
                DateTime toDate = baseDataSet.GetDate(0, "EndDate");
                string sObjectState = baseDataSet.GetString(0, "ObjectState");

                AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImage, fromDate, toDate);
                item.Color = (Color)ObjectStateManager.GetStateColor(Cntx, sObjectState, true);
                row.Items.Add(item);

                // This bold variant of the default font is used only for the two group header
                // rows.
                Font rowFont = new Font(anObject.DefaultFont.FontFamily,
                    anObject.DefaultFont.Size, FontStyle.Bold);

                if (niDataSet.Count > 0)
                {
                    // Header rows get a caption but no items. The two-space indent here and the
                    // four-space indent on child rows show the grouping inside the caption column.
                    refImage = new AlfaRefImage("  " + SolTr.Translate("Information Flows"));
                    row = anObject.GanttDiagram.CreateRow(refImage);
                    objectColors.SetGanttRowStyle(row, "InformationFlow");
                    row.CaptionFont = rowFont;
                    for (int i = 0; i < niDataSet.Count; i++)
                    {
                        refImage = niDataSet.GetRefImage(i, "Name");
                        refImage.Image = "    " + refImage.Image;
                        row = anObject.GanttDiagram.CreateRow(refImage);
                        objectColors.SetGanttRowStyle(row, refImage.Reference);

                        DateTime flowFromDate = niDataSet.GetDate(i, "StartDate");
                        DateTime flowToDate = niDataSet.GetDate(i, "EndDate");
                        sObjectState = niDataSet.GetString(i, "ObjectState");

                        item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImage, flowFromDate, flowToDate);
                        item.Color = (Color)ObjectStateManager.GetStateColor(Cntx, sObjectState, true);
                        row.Items.Add(item);

                        // This item uses no caption image. As a StartEndLine it overlays the
                        // element's period on the flow row, so the two time spans can be compared.
                        item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, fromDate, toDate);
                        item.ItemType = AlfaGanttItemType.StartEndLine;
                        item.SetDefaultTimeLineColor(Cntx, null);
                        row.Items.Add(item);
                    }
                }

                if (boDataSet.Count > 0)
                {
                    // These are the distinct X-side objects of the support records. The loop runs
                    // backwards so that RemoveAt does not shift unvisited entries and skip them.
                    refArray = boDataSet.GetColumnRefArray("XObject");
                    refArray.RemoveDuplications();


                    int iBusinessProcessClassId = Cntx.GetClassId("BusinessProcess");
                    int iDomainClassId = Cntx.GetClassId("Domain");
                    for (int i = refArray.Count - 1; i >= 0; i--)
                    {
                        // Only business processes and domains are kept for X; any other class is
                        // dropped here.
                        if ((refArray[i].ClassId != iBusinessProcessClassId) && (refArray[i].ClassId != iDomainClassId))
                            refArray.RemoveAt(i);
                    }

                    // These are sorted by LevelIDNum; the data set serves only as a lookup table
                    // in the row loop below.
                    AlfaDataSet bpAndDomainDataSet = Cntx.GetDataSet(refArray, "LevelIDNum,LevelID,Name", "LevelIDNum");

                    refArray = boDataSet.GetColumnRefArray("YObject");
                    refArray.RemoveDuplications();


                    int iOrgaUnitClassId = Cntx.GetClassId("OrgaUnit");
                    int iMarketProductClassId = Cntx.GetClassId("MarketProduct");
                    for (int i = refArray.Count - 1; i >= 0; i--)
                    {
                        // On the Y side only organisation units and market products are kept.
                        if ((refArray[i].ClassId != iOrgaUnitClassId) && (refArray[i].ClassId != iMarketProductClassId))
                            refArray.RemoveAt(i);
                    }

                    AlfaDataSet ouAndPrDataSet = Cntx.GetDataSet(refArray, "Name", "Name");


                    refImage = new AlfaRefImage("  " + SolTr.Translate("Business Support"));
                    row = anObject.GanttDiagram.CreateRow(refImage);
                    objectColors.SetGanttRowStyle(row, "BusinessSupport");
                    row.CaptionFont = rowFont;
                    for (int i = 0; i < boDataSet.Count; i++)
                    {
                        // The label is built up from the X and Y lookups. For example, X with
                        // LevelID "1.2" and Name "Sales" plus Y named "Marketing" gives "1.2
                        // Sales/Marketing". If only Y is found, the label is "/Marketing".
                        refImage = new AlfaRefImage(boDataSet[i].Reference, "");

                        AlfaReference oReference = boDataSet.GetReference(i, "XObject");
                        // IndexOf returns -1 when the X object was filtered out above or has no
                        // row, so that part of the label is skipped.
                        int iPos = bpAndDomainDataSet.Rows.IndexOf(oReference);
                        if (iPos != -1)
                        {
                            refImage.Image += bpAndDomainDataSet.GetCombinedString(iPos, "LevelID,Name", " ");
                        }

                        oReference = boDataSet.GetReference(i, "YObject");
                        iPos = ouAndPrDataSet.Rows.IndexOf(oReference);
                        if (iPos != -1)
                        {
                            refImage.Image = refImage.Image + "/" + ouAndPrDataSet.GetString(iPos, "Name");
                        }

                        // The indent is added after both parts are appended, so it always leads
                        // the finished caption.
                        refImage.Image = "    " + refImage.Image;
                        row = anObject.GanttDiagram.CreateRow(refImage);
                        objectColors.SetGanttRowStyle(row, refImage.Reference);

                        DateTime supportFromDate = boDataSet.GetDate(i, "StartDate");
                        DateTime supportToDate = boDataSet.GetDate(i, "EndDate");
                        sObjectState = boDataSet.GetString(i, "ObjectState");

                        item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImage, supportFromDate, supportToDate);
                        item.Color = (Color)ObjectStateManager.GetStateColor(Cntx, sObjectState, true);
                        row.Items.Add(item);

                        // This is again the element's own period, drawn on each support row in the
                        // same way as on the flow rows.
                        item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, fromDate, toDate);
                        item.ItemType = AlfaGanttItemType.StartEndLine;
                        item.SetDefaultTimeLineColor(Cntx, null);
                        row.Items.Add(item);
                    }
                }

                anObject.GanttDiagram.CaptionWidth = 400;
                // The diagram's begin and end are adjusted only after every row and item has been
                // added.
                AdjustDiagramBeginEnd(anObject);

                if (bShowEnterpriseMilestones)
                {
                    CreateEnterpriseMilestones(anObject);
                }

				//Create new Legend
				AlfaPOLegend oPOLegend = CreateGanttLegend(anObject);
                // If CreateGanttLegend gives no legend, a new one is created so that the
                // object-state group below always has a parent.
                if (oPOLegend is null)
				{
					oPOLegend = anObject.CreateLegend();
				}
				AlfaPOLegendGroup oGroup = oPOLegend.CreateGroup(SolTr.Translate("Object State"));
                oGroup.Layout = AlfaPOLegendLayoutType.Horizontal;
                // There are three columns, matching the three state rectangles added below.
                oGroup.ColumnCount = 3;

                oGroup.CreateRectangle(ObjectStateManager.GetPlanStateName(Cntx), (Color)ObjectStateManager.GetPlanStateColor(Cntx));
                oGroup.CreateRectangle(ObjectStateManager.GetActiveStateName(Cntx), (Color)ObjectStateManager.GetActiveStateColor(Cntx));
                oGroup.CreateRectangle(ObjectStateManager.GetRetiredStateName(Cntx), (Color)ObjectStateManager.GetRetiredStateColor(Cntx));
            }
            catch (Exception exc)
            {
                // Errors are recorded at AppError.Error level; whatever rows were built before the
                // failure remain on the diagram.
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }//OnGetData
        #endregion
    }//class COM_ElementsTimeStateDiagram
}
