/*
 * Fills a matrix that shows how one selected business process or domain is supported over time.
 * Columns are time steps, and rows are the organizations or products on the Y axis. OnGetData
 * first reads the settings into a temporary map and checks the selection and the period, writing a
 * caption message and stopping at the first problem. It then builds a map limited to the selected
 * object, reads its states, and rebuilds the inherited organization, data set and strategy state.
 * After that it draws the axis headers and places each state in the cell for its row object and
 * time step. Layout optimisation and the legend come last, and exceptions go to the error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System.Drawing;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_ProcessBased_ScheduleReport : ITMPM_ScheduleReport
    {
        public ITMPM_ProcessBased_ScheduleReport()
        {
        }


        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaMatrix anObject)
        {
            try
            {
                Init(anObject);
                // This first map only supplies settings such as the dates, the time step and
                // YClass for the checks below. It is replaced once the Y objects are known.
                map = new ITMasterMap(Cntx);
                map.ReadSettings(anObject.ContextReference, null);
                dsStrategy = null;
                SetButtons(anObject);

                selectedRef = this.Cntx.GetRefValue(anObject.ContextReference, "XObject");
                if (selectedRef.IsEmpty)
                {
                    anObject.CaptionBarString = SolTr.Translate("The business process (domain) must be defined.");
                    return;
                }
                if (map.StartDate == DateTime.MinValue || map.EndDate == DateTime.MinValue)
                {
                    anObject.CaptionBarString = SolTr.Translate("Start and end dates must be defined");
                    return;
                }
                if (map.StartDate > map.EndDate)
                {
                    anObject.CaptionBarString = SolTr.Translate("The start date must be before the end date.");
                    return;
                }

                AlfaDataSet dst = CommonUtil.GetDataSetEx(this.Cntx, selectedRef, "LevelID,Name", "");
                if (dst.Count == 0)
                {
                    return;
                }
                anObject.CaptionBarString = String.Format(SolTr.Translate("{0} support in time {1} - {2}"), dst.GetCombinedString(0, "LevelID,Name", " ", true), 
                    map.StartDate.ToShortDateString(), map.EndDate.ToShortDateString());

                AlfaReference mapRef = this.Cntx.GetRefValue(anObject.BaseReference, "ITMasterPlan");
                AlfaRefArray xObjects = new AlfaRefArray(selectedRef);
                AlfaRefArray yObjects = this.Cntx.GetRefArrayValue(anObject.BaseReference, "YObjects1");
                // YClass decides which stored list supplies the rows. Products come from
                // YObjects2, and all other classes come from YObjects1.
                if (map.YClass == "Product")
                    yObjects = this.Cntx.GetRefArrayValue(anObject.BaseReference, "YObjects2");

                // The new map is built from the selected object alone, so its settings are read
                // again. After Read, the map's own Y objects replace the stored list when it has
                // them.
                map = ITMasterMap.CreateTmpMap(Cntx, mapRef, xObjects, yObjects);
                map.ReadSettings(anObject.ContextReference, null);
                map.Read();
                if (map.YObjects != null)
                {
                    yObjects = map.YObjects.GetRowsReferences(); 
                } 

                RescanDataSet();
                RescanOrganizations(yObjects);
                if (map.StrategyRef.IsEmpty==false)
                {
                    dsStrategy = ITStrategyMap.GetStrategyMapStates(Cntx, map.StrategyRef, selectedRef, AlfaReference.Empty, "", map.Relevance);
                }

                DateTime tmpStart = GetStartDate(map.StartDate, map.TimeStep);
                DateTime tmpEnd = GetEndDate(map.EndDate, map.TimeStep);
                int stepCount = GetNumberOfSteps(tmpStart, tmpEnd, map.TimeStep);
                // Twelve steps is the widest span allowed. Twelve monthly steps pass, and thirteen
                // stop the report with a caption message.
                if (stepCount > 12)
                {
                    anObject.CaptionBarString = SolTr.Translate("The timespan that you have defined is too long.");
                    return;
                }

                AlfaStrArray props = new AlfaStrArray("Name", ',');
                if (yObjects.Count>0)
                {
                    AlfaClass xClass = this.Cntx.FindClassById(yObjects[0].ClassId);
                    if (xClass != null)
                    {
                        AlfaClassEntry clsEntry = map.MapDef.GetClassEntry(xClass.Name);
                        if (clsEntry != null)
                        {
                            props = new AlfaStrArray(clsEntry.ShowProps, ',');
                        }
                        if (xClass.HasProperty("Stereotype")==true)
                        {
                            props.Adjoin("Stereotype");
                        }
                        if (xClass.HasProperty("Icon") == true)
                        {
                            props.Adjoin("Icon");
                        }
                    }
                }
                AlfaDataSet dsY = CommonUtil.GetDataSetEx(Cntx, yObjects, props.ToCommaString(), props.ToCommaString());
                int columns = dsY.Count;
                int columnCount = stepCount;
                int rowCount = columns;

                // A Size is width by height, so this gives one extra header column for the row
                // captions and one extra header row for the step captions. CreateItem takes the
                // row index first.
                anObject.MatrixSize = new Size(columnCount + 1, rowCount + 1);

                //x axis title 
                AlfaMatrixItem mtmp = anObject.CreateItem(0, 0, "     " + ITMap.GetAxisClassCaption(Cntx, map.YClass));
                mtmp.BorderColor = Color.LightGray;
                mtmp.BColor = Color.WhiteSmoke;

                DateTime t = tmpStart;
                for (int i = 0; i < stepCount; i++)
                {
                    String caption = GetStepName(t, map.TimeStep);
                    t = GetNextStepStart(t, map.TimeStep);

                    AlfaMatrixItem x = anObject.CreateItem(0, i + 1, caption);
                    x.BorderColor = Color.LightGray;
                    x.BColor = Color.WhiteSmoke;
                    x.Picture = "Calender";
                }

                //y axis
                for (int i = 0; i < dsY.Count; i++)
                {
                    this.Cntx.GetClassName(dsY[i].Reference);
                    String userData = "";
                    AlfaRefImage rimg = map.GetAxisRefImage(dsY, i, ref userData);

                    AlfaMatrixItem y = anObject.CreateItem(i + 1, 0, rimg);
                    y.Picture = map.GetObjectIcon(anObject, dsY, i, userData);
                }

                //matrix contents

                dst = map.States;

                // With no states, the axes already drawn stay in place and every cell is left
                // empty.
                if (AlfaDataSet.IsNullOrEmpty(dst))
                    return;

                for (int xPos = 0; xPos < dsY.Count; xPos++)
                {
                    AlfaReference yRef = dsY[xPos].Reference;
                    DateTime start = tmpStart;

                    for (int i = 0; i < stepCount; i++)
                    {
                        // Each period runs from the step's start to the day before the next step
                        // starts. The first and last periods are clipped to the map's own start
                        // and end. For example, with monthly steps and a start date in mid-month,
                        // the first period begins on that start date rather than on the first of
                        // the month.
                        DateTime end = GetNextStepStart(start, map.TimeStep).AddDays(-1);

                        DateTime tmpS = start;
                        DateTime tmpE = end;
                        
                        if (i == 0)
                        {
                            tmpS = map.StartDate;
                        }
                        if (i == stepCount - 1)
                        {
                            tmpE = map.EndDate;
                        }
                        AlfaIntArray idx = GetObjectsForTimePeriod(dst, yRef, tmpS, tmpE);

                        for (int oo = 0; oo < idx.Count; oo++)
                        {
                            // Every state that overlaps the period gets its own item in the same
                            // cell. Row xPos+1 and column i+1 skip the header row and the header
                            // column.
                            CreateItem(anObject, selectedRef, yRef, dst, idx[oo], xPos + 1, i + 1);
                        }
                        // The day after end equals the next step's start, so the periods follow
                        // each other with no gaps or overlaps.
                        start = end.AddDays(1);
                    }
                }

                MatrixUtil matrixLayout = new MatrixUtil();
                matrixLayout.OptimizeLayoutHor(anObject, "UserData");


                CreateLegend(anObject);
               
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
