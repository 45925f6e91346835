/*
 * Builds a print-oriented Gantt chart from an IT map by reading its state rows, optionally merging
 * duplicates, and sorting them by the arrangement levels. The sorted rows become a three-level row
 * tree: each x object holds its y objects, and each y object holds one leaf per state row,
 * carrying dates and life-cycle data. CreateMap supplies the map that OnGetData stores in the
 * inherited map field and reads from then on. ConsolidateBusinessSupport rewrites the state rows
 * in place before sorting. Any exception in OnGetData is recorded on the presentation object's
 * error state instead of propagating.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Zeitliche Aufbauplanung - Druckauswertung - Templateergebnis
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_TimeScheduleReport : ITMPM_TimeSchedule
    {
        public ITMPM_TimeScheduleReport() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationGanttDiagram anObject)
        {
            try
            {
                Init(anObject);

                // The map goes into the inherited field because later helpers read it from there,
                // so it has to be assigned before they run.
                map = CreateMap(anObject);
                SetButtons(anObject);

                AlfaDataSet mapData = map.States;
                // With no state rows the method returns before any diagram, legend or milestones
                // are created.
                if (AlfaDataSet.IsNullOrEmpty(mapData))
                    return;

                // Consolidation replaces the rows of mapData in place, so it has to run before the
                // sort below for the merged rows to be the ones ordered and drawn.
                if (map.AppConsolidation)
                    ConsolidateBusinessSupport(mapData);

                if (map.ICTConsolidation)
                    ConsolidateBusinessSupport(mapData);

                ClearGanttHashes();
                ReadGanttContext(anObject);
                SetGanttButtonState(anObject);
                SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, "", map.TimeStep, AlfaGanttStyle.DetailedGantt);

                // The three entries are the column names that the row loop reads for the x, y and
                // z references, in that order.
                AlfaStrArray objectDescriptors = GetArrangementLevels(map.Arrangement);
                string xObjectDescr = objectDescriptors[0];
                string yObjectDescr = objectDescriptors[1];
                string zObjectDescr = objectDescriptors[2];
                ITMapStateComparer stateComparer = new ITMapStateComparer(map, objectDescriptors);
                // Sorting puts rows that share an x object, then a y object, next to each other.
                // The row loop depends on this, because it only creates a new x or y row when the
                // reference differs from the previous row's.
                map.States.Rows.Sort(stateComparer);
                AlfaRefArray objRefs = map.States.GetRowsReferences();

                Hashtable timeInfo = ObjectLifeCycleManager.GetObjectsLifeCycleAsHash(Cntx, objRefs);
                // objArr is the lookup of display images: first the x objects, then the y objects,
                // then each state object not already present. The loop below finds row captions
                // here by reference.
                AlfaRefImageArray objArr = new AlfaRefImageArray(300);
                AlfaRefImage refImg = null;
                // x-objects
                for (int i = 0; i < map.XObjects.Count; i++)
                {
                    refImg = map.XObjects.GetRefImage(i, " ");
                    objArr.Add(refImg);
                }
                // y-objects
                for (int i = 0; i < map.YObjects.Count; i++)
                {
                    refImg = map.YObjects.GetRefImage(i, " ");
                    objArr.Add(refImg);
                }
                for (int i = 0; i < map.States.Count; i++)
                {
                    AlfaReference objRef = map.States.GetReference(i, "Object");
                    if (!objArr.Contains(objRef))
                    {
                        string desc = map.States.GetString(i, "ObjectName");
                        objArr.Add(new AlfaRefImage(objRef, desc));
                    }
                }

                AlfaReference xRef = AlfaReference.Empty;
                AlfaReference yRef = AlfaReference.Empty;
                AlfaGanttDiagramRow xRow = null;
                AlfaGanttDiagramRow yRow = null;
                AlfaGanttDiagramRow zRow = null;
                int index = -1;
                for (int row = 0; row < map.States.Count; row++)
                {
                    // x-object
                    AlfaReference ref_ = map.States.GetReference(row, xObjectDescr);
                    if (!ref_.IsEmpty)
                    {
                        // A new x row resets yRef, so the first y row under it is always created
                        // even if its y reference matches the last one under the previous x.
                        if (xRef.IsEmpty || !xRef.Equals(ref_))
                        {
                            index = objArr.IndexOf(ref_);
                            // An x reference missing from objArr skips the whole state row, y and
                            // z included, and leaves xRef unchanged.
                            if (index == -1)
                                continue;
                            xRef = ref_;
                            yRef = AlfaReference.Empty;
                            xRow = anObject.GanttDiagram.CreateRow(objArr[index]);
                            objectColors.SetGanttRowStyle(xRow, xRow.RefImage.Reference);
                        }
                        // y-object
                        ref_ = map.States.GetReference(row, yObjectDescr);
                        if (!ref_.IsEmpty)
                        {
                            if (yRef.IsEmpty || !yRef.Equals(ref_))
                            {
                                index = objArr.IndexOf(ref_);
                                if (index == -1)
                                    continue;
                                yRef = ref_;
                                yRow = xRow.CreateRow(objArr[index]);
                                objectColors.SetGanttRowStyle(yRow, yRow.RefImage.Reference);
                            }
                            // z-object
                            ref_ = map.States.GetReference(row, zObjectDescr);
                            if (!ref_.IsEmpty)
                            {
                                // The z level has no change check, so every state row with a known
                                // z object becomes its own leaf. The leaf carries the state row's
                                // reference and the z object's caption.
                                index = objArr.IndexOf(ref_);
                                if (index != -1)
                                {
                                    refImg = new AlfaRefImage(map.States[row].Reference, objArr[index].Image);
                                    zRow = yRow.CreateRow(refImg);
                                    objectColors.SetGanttRowStyle(zRow, zRow.RefImage.Reference);
                                    DateTime start = map.States.GetDate(row, "StartDate");
                                    DateTime end = map.States.GetDate(row, "EndDate");
                                    ObjectLifeCycleManagerHelper.FillGanttRow(Cntx, zRow, refImg.Reference, start, end, timeInfo, true);
                                }
                            }

                        }

                    }
                }

                // draw the scaling after all the rows are created
                if (map.StartDate != DateTime.MinValue && map.EndDate != DateTime.MinValue)
                {
                    // Both map dates must be set to fix the range; otherwise AdjustLayout derives
                    // it from the rows.
                    anObject.GanttDiagram.Begin = map.StartDate;
                    anObject.GanttDiagram.End = map.EndDate;
                }
                else AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);

                TimeSpan ts = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
                // A span under 10 days is widened to 12 months from Begin. For example, a 4-day
                // span ends at Begin plus one year, which overrides even an end date taken from
                // the map.
                if (ts.Days < 10)
                    anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);

                // The flag is reset first, so runtime settings are cleared and rows expanded only
                // on the first call after it was set.
                if (bClearSettings)
                {
                    bClearSettings = false;
                    anObject.RunTimeSettings.Clear();
                    anObject.GanttDiagram.ExpandAllRows();
                }

                if (bShowEnterpriseMilestones)
                {
                    // Unternehmensweite Meilensteine in der Gantt-Grafik ergänzen
                    CreateEnterpriseMilestones(anObject);
                }
                // Zusatzineum: Legende an der GanttChart 
                CreateGanttLegend(anObject);

            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Creates the relationship map.
        /// </summary>
        protected override ITMap CreateMap(AlfaPresentationObject anObject)
        {
            // The map is created from the presentation object's base reference itself.
            ITMap map = ITMap.CreateITMap(this.Cntx, anObject.BaseReference);
            map.ReadSettings(anObject.ContextReference, null);
            // These overrides follow ReadSettings so that they replace stored settings, and they
            // precede Read so that Read loads life-cycle data and ignores any strategy.
            map.ReadLifeCycle = true;
            map.StrategyRef = AlfaReference.Empty;
            map.Read();
            return map;
        }

        /// <summary>
        /// Consolidates duplicated business support items (same Object, XObject and YObject combination)
        /// </summary>
        private void ConsolidateBusinessSupport(AlfaDataSet ds)
        {
            Hashtable hashtable = new Hashtable();
            int startDateIdx = ds.GetColIndex("StartDate");
            int endDateIdx = ds.GetColIndex("EndDate");
            for (int index = 0; index < ds.Count; index++)
            {
                AlfaReference appRef = ds.GetReference(index, "Object");
                AlfaReference xRef = ds.GetReference(index, "XObject");
                AlfaReference yRef = ds.GetReference(index, "YObject");
                // The key joins the three references with spaces, so two rows match only when
                // Object, XObject and YObject all match.
                string composedKey = appRef.ToString() + " " + xRef.ToString() + " " + yRef.ToString();
                AlfaDataSetRow existing = (AlfaDataSetRow)hashtable[composedKey];
                // The first row seen for a key is kept; each later duplicate only widens that
                // row's dates and is then dropped.
                if (existing == null)
                    hashtable.Add(composedKey, ds[index]);
                else
                {
                    DateTime startDate = ds.GetDate(index, "StartDate");
                    DateTime endDate = ds.GetDate(index, "EndDate");
                    DateTime existingStart = existing.GetDate(startDateIdx);
                    DateTime existingEnd = existing.GetDate(endDateIdx);
                    // The merged row spans from the earlier start to the later end. For example,
                    // spans of months 3–8 and 1–5 merge to 1–8.
                    DateTime tempDate = DateTimeUtil.Min(startDate, existingStart);
                    existing[startDateIdx].Set(tempDate);
                    tempDate = DateTimeUtil.Max(endDate, existingEnd);
                    existing[endDateIdx].Set(tempDate);
                }
            }
            // Rows are re-added in Hashtable enumeration order, which is not the original order.
            // OnGetData sorts afterwards, so that order is not relied on there.
            ds.Rows.Clear();
            IDictionaryEnumerator et = hashtable.GetEnumerator();
            while (et.MoveNext())
                ds.Rows.Add((AlfaDataSetRow)et.Value);
        }

    }
}
