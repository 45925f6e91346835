/*
 * Fills a matrix for one organization or product chosen in the context, showing which support
 * states each process or domain has in every time step between the map's start and end dates.
 * OnGetData first reports missing or inconsistent input through the caption bar. It then swaps the
 * settings map for a temporary map restricted to the selected Y object, reads its states and any
 * strategy states, and lays out a header row of step names and a header column of X objects. Each
 * cell is filled with the state records that fall in its step, then the layout is compacted
 * horizontally and a legend is added.
 */
using System;
using System.Text;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;
using FlexCel.Core;

namespace ITPlanSolution
{
    /// <summary>
    /// Организационно-зависимое расписание поддержки информационных ресурсов
    /// </summary>
    [AlfaClassAttribute("PresentationObjectHandler")]
    public class ITMPM_OrganizationBased_ScheduleReport : ITMPM_ScheduleReport
    {
        public ITMPM_OrganizationBased_ScheduleReport()
            : base()
        {
        }

        /// <summary>
        /// Формирование данных для матрицы результатов в простом текстовом представлении
        /// </summary>
        [AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaMatrix anObject)
        {
            try
            {
                Init(anObject);
                map = new ITMasterMap(Cntx);
                map.ReadSettings(anObject.ContextReference);
                // Reset on every call, so a strategy data set from an earlier call is not reused
                // when the map has no strategy.
                dsStrategy = null;
                SetButtons(anObject);
                selectedRef = Cntx.GetRefValue(anObject.ContextReference, "YObject");
                // Each failed check only sets the caption text and draws no matrix.
                if (selectedRef.IsEmpty)
                {
                    anObject.CaptionBarString = SolTr.Translate("The organization (product) must be defined.");
                }
                else if (map.StartDate == DateTime.MinValue || map.EndDate == DateTime.MinValue)
                {
                    anObject.CaptionBarString = SolTr.Translate("Start and end dates must be defined");
                }
                else if (map.StartDate > map.EndDate)
                {
                    anObject.CaptionBarString = SolTr.Translate("The start date must be before the end date.");
                }
                else
                {
                    AlfaDataSet dsXY = CommonUtil.GetDataSetEx(Cntx, selectedRef, "Name", "");
                    if (dsXY.Count == 0)
                        return;
                    anObject.CaptionBarString = String.Format(SolTr.Translate("{0} support in time {1} - {2}"), dsXY.GetString(0, "Name"), map.StartDate.ToShortDateString(), map.EndDate.ToShortDateString());
                    AlfaReference pMapRef = Cntx.GetRefValue(anObject.BaseReference, "ITMasterPlan");
                    AlfaRefArray xObjectRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "XObjects1");
                    if(map.XClass == "Domain")
                        xObjectRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "XObjects2");
                    AlfaRefArray yObjectRefs = new AlfaRefArray(selectedRef);
                    // The temporary map covers only the selected Y object. Because it is a new
                    // instance, its settings are read again before Read loads XObjects and States.
                    map = ITMasterMap.CreateTmpMap(Cntx, pMapRef, xObjectRefs, yObjectRefs);
                    map.ReadSettings(anObject.ContextReference);
                    map.Read();
                    // When the map returns X objects, they replace the references taken from the
                    // base object.
                    if (map.XObjects != null)
                        xObjectRefs = map.XObjects.GetRowsReferences();
                    RescanDataSet();
                    RescanProcesses(xObjectRefs);
                    if (map.StrategyRef.IsEmpty == false)
                        dsStrategy = ITStrategyMap.GetStrategyMapStates(Cntx, map.StrategyRef, AlfaReference.Empty, selectedRef, "", map.Relevance);

                    //Расчитать временные интервалы и выполнить проверку на длину
                    DateTime tmpStartDate = GetStartDate(map.StartDate, map.TimeStep);
                    DateTime tmpEndDate = GetEndDate(map.EndDate, map.TimeStep);
                    int steps = GetNumberOfSteps(tmpStartDate, tmpEndDate, map.TimeStep);
                    // More than 12 time steps are rejected before any cell is created.
                    if (steps > 12)
                    {
                        anObject.CaptionBarString = SolTr.Translate("The timespan that you have defined is too long.");
                        return;
                    }

                    // The default columns are LevelID,Name. If the map definition has an entry for
                    // the class of the first X object, its ShowProps are used instead, with
                    // Stereotype and Icon added when the class has them. Only the first object's
                    // class is checked.
                    AlfaStrArray propList = new AlfaStrArray("LevelID,Name", ',');
                    if (xObjectRefs.Count > 0)
                    {
                        AlfaClass cls = Cntx.FindClassById(xObjectRefs[0].ClassId);
                        if (cls != null)
                        {
                            AlfaClassEntry clsMap = map.MapDef.GetClassEntry(cls.Name);
                            if (clsMap != null)
                                propList = new AlfaStrArray(clsMap.ShowProps, ',');
                            if (cls.HasStereotypes)
                                propList.Add("Stereotype");
                            if (cls.HasProperty("Icon"))
                                propList.Adjoin("Icon");
                        }
                    }
                    AlfaDataSet dsXObjects = CommonUtil.GetDataSetEx(Cntx, xObjectRefs, propList.ToCommaString(), "");
                    int yCount = dsXObjects.Count;
                    int xCount = steps;
                    // The size is (columns, rows): one header column plus one column per step, and
                    // one header row plus one row per X object. Items are created as (row,
                    // column).
                    anObject.MatrixSize = new System.Drawing.Size(xCount + 1, yCount + 1);

                    AlfaMatrixItem item = anObject.CreateItem(0, 0, "  " + ITMap.GetAxisClassCaption(Cntx, map.XClass));
                    item.BorderColor = Color.LightGray;
                    item.BColor = Color.WhiteSmoke;
                    DateTime tmpDate = tmpStartDate;
                    for (int step = 0; step < steps; step++)
                    {
                        string month = GetStepName(tmpDate, map.TimeStep);
                        // tmpDate advances after the name is taken, so each column label names the
                        // step it heads.
                        tmpDate = GetNextStepStart(tmpDate, map.TimeStep);
                        item = anObject.CreateItem(0, step + 1, month);
                        item.BorderColor = Color.LightGray;
                        item.BColor = Color.WhiteSmoke;
                        item.Picture = "Calender";
                    }

                    for (int j = 0; j < dsXObjects.Count; j++)
                    {
                        string cName = Cntx.GetClassName(dsXObjects[j].Reference);
                        string param = "";
                        AlfaRefImage refImg = map.GetAxisRefImage(dsXObjects, j, ref param);
                        item = anObject.CreateItem(j + 1, 0, refImg);
                        item.Picture = map.GetObjectIcon(anObject, dsXObjects, j, param);
                    }

                    AlfaDataSet dsOData = map.States;
                    // With no state data, the headers stay but no cells, layout pass or legend are
                    // produced.
                    if (AlfaDataSet.IsNullOrEmpty(dsOData))
                        return;

                    for (int j = 0; j < dsXObjects.Count; j++)
                    {
                        AlfaReference objRef = dsXObjects[j].Reference;          
                        DateTime currDate = tmpStartDate;
                        for (int step = 0; step < steps; step++)
                        {
                            // A step runs from currDate to the day before the next step's start,
                            // and the next step begins the day after that, so steps never overlap.
                            // The first step's search starts at map.StartDate and the last step's
                            // search ends at map.EndDate, whatever GetStartDate and GetEndDate
                            // rounded them to.
                            DateTime stepEndDate = GetNextStepStart(currDate, map.TimeStep).AddDays(-1);
                            DateTime supportStartDate = currDate;
                            DateTime supportEndDate = stepEndDate;
                            if (step == 0)
                                supportStartDate = map.StartDate;
                            if (step == steps - 1)
                                supportEndDate = map.EndDate;
                            AlfaIntArray searchResult = GetObjectsForTimePeriod(dsOData, objRef, supportStartDate, supportEndDate);
                            for (int i = 0; i < searchResult.Count; i++)
                                CreateItem(anObject, objRef, selectedRef, dsOData, searchResult[i], j + 1, step + 1);
                            currDate = stepEndDate.AddDays(1);
                        }
                    }
                    MatrixUtil util = new MatrixUtil();
                    util.OptimizeLayoutHor(anObject, "UserData");
                    CreateLegend(anObject);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
