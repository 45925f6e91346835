/*
 * Creates milestones for the edited object from a chosen template. Entry reads the templates
 * through MilestoneManager.ReadXml and can preselect one passed in Globals. The template list, the
 * description and the grid all follow the template name held in the view context under
 * cmbTemplates. The grid is built from the selected template and the object's StartDate and
 * EndDate. A button marks plan dates that are out of order. A confirmed close creates one
 * Milestone for each template entry whose grid row has a plan date.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class OBRATIX_CreateMilestones : AlfaExecutable
    {
        /// <summary>
        /// Created in OnEnterView. Every other handler uses it, so entry must have run first.
        /// </summary>
        private MilestoneManager manager;
        /// <summary>
        /// Set once the template list has been filled. The grid handler builds nothing until then.
        /// </summary>
        private AlfaDataSet dsTemplates;
        /// <summary>
        /// Row i is taken to belong to milestone i of builtTemplate; OnExitView pairs them by
        /// index.
        /// </summary>
        private AlfaDataSet dsStones;
        /// <summary>
        /// Set by the check button so the next presentation request returns dsStones unchanged with
        /// its highlighted cells. The request then clears it again.
        /// </summary>
        private bool bSubmitCheck;
        /// <summary>
        /// Name of the template dsStones was built from. The grid is rebuilt only when the
        /// selection differs from it.
        /// </summary>
        private string builtTemplate = "";
        /// <summary>
        /// Context key shared by the template list and the handlers that read the current
        /// selection.
        /// </summary>
        private string templateControl = "cmbTemplates";

        public OBRATIX_CreateMilestones()
            : base()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                manager = new MilestoneManager(Cntx);
                manager.ReadXml();

                // if called with a preselected template, preselect it in the template list
                string preselected = (string)aView.Globals["MilestoneTemplate"];
                if (preselected != null)
                {
                    aView.PutCntxValue(templateControl, new AlfaStrValue(preselected));
                    aView.Globals.Remove("MilestoneTemplate");
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        // set the description for the specfic template
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTemplateDescription(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string desc = "";

                string templateName = aView.GetCntxStrValue(templateControl);
                if (templateName != "")
                {
                    MilestoneTemplate template = manager.FindTemplate(templateName);
                    if (template != null)
                    {
                        desc = template.Description;
                    }
                }

                // A missing, unknown or empty description is written as a single space.
                if (desc == "")
                {
                    desc = " ";
                }

                aCtrl.Data = desc;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        // set the template list
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTemplates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string selected = aView.GetCntxStrValue(templateControl);

                // Each row stores the template Name as its value and displays the translated
                // Caption. InsertRow(0) adds an extra first row before the current context value
                // is reselected.
                AlfaDataSet ds = Cntx.CreateDataSet("Name", "Name");
                for (int i = 0; i < manager.Templates.Count; i++)
                {
                    MilestoneTemplate template = manager.Templates[i];
                    ((AlfaStrValue)ds.AddRow(template.Name)[0]).TranslatedDatum = Tr.TranslateMM(template.Caption);
                }
                ds.InsertRow(0);
                ds.Select(selected, true);

                dsTemplates = ds;
                aCtrl.DataSet = dsTemplates;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetMilestones(AlfaPresentationDataSet anObject)
        {
            try
            {
                // After a date check the grid is returned as it is, without a rebuild, so the
                // highlight cells stay visible.
                if (bSubmitCheck)
                {
                    bSubmitCheck = false;
                    anObject.DataSet = dsStones;
                    return;
                }

                if (dsTemplates == null)
                {
                    return;
                }

                IAlfaView aView = anObject.View;
                string selected = aView.GetCntxStrValue(templateControl);
                if (selected == "")
                {
                    return;
                }

                // Rebuilding only on a changed selection keeps the user's grid edits when the grid
                // is requested again. An unknown template, or one with no milestones, returns
                // before builtTemplate or the grid data changes.
                if (selected != builtTemplate)
                {
                    MilestoneTemplate template = manager.FindTemplate(selected);
                    if (template == null || template.Milestones.Count == 0)
                    {
                        return;
                    }

                    // create a new dataset based upon the start and end dates
                    builtTemplate = selected;
                    DateTime start = Cntx.GetDateTimeValue(anObject.BaseReference, "StartDate");
                    DateTime end = Cntx.GetDateTimeValue(anObject.BaseReference, "EndDate");
                    // Default rows are produced by CreateDefaultMilestoneDataSet from the template
                    // and the object's StartDate and EndDate.
                    dsStones = manager.CreateDefaultMilestoneDataSet(template, start, end);
                }

                // if repopulating make no change
                anObject.DataSet = dsStones;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnCheckDateConsecution(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                if (dsStones == null || dsStones.Count == 0)
                {
                    return;
                }

                // get relevant column
                int col = dsStones.GetColIndex("PlanDate");

                // check dates
                DateTime prev = DateTime.MinValue;
                // Each row is compared with the last non-empty date before it. Empty (MinValue)
                // dates are skipped and do not reset prev. Cells and selection are cleared on
                // every row first, so earlier highlights disappear. For example, dates 10, 8, 9
                // flag row 2; row 3 is then compared with 8 and passes. Dates 10, empty, 8 flag
                // row 3.
                for (int i = 0; i < dsStones.Count; i++)
                {
                    dsStones[i].Cells.Clear();
                    dsStones[i].IsSelected = false;

                    DateTime dt = dsStones.GetDate(i, "PlanDate");
                    if (dt == DateTime.MinValue)
                    {
                        continue;
                    }

                    if (dt < prev)
                    {
                        // highlight error
                        AlfaDataSetCellInfo cellInfo = dsStones.CreateCellInfo(i, col, Color.Black, Color.LightCoral);
                        cellInfo.ReadOnly = false;
                    }

                    prev = dt;
                }

                // The next presentation request returns this data set with its highlights instead
                // of rebuilding it.
                bSubmitCheck = true;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                if (!bRes)
                {
                    return;
                }

                // Template entries are matched to grid rows by index, and a row without a plan
                // date creates no milestone. Each new milestone starts with OriginalPlanDate equal
                // to PlanDate and Completed set to false, and is linked to the edited object
                // through Object.
                if (dsStones != null && dsStones.Count > 0)
                {
                    MilestoneTemplate template = manager.FindTemplate(builtTemplate);
                    for (int i = 0; i < template.Milestones.Count; i++)
                    {
                        MilestoneDef mdef = template.Milestones[i];

                        DateTime pd = dsStones.GetDate(i, "PlanDate");
                        if (pd == DateTime.MinValue)
                        {
                            continue;
                        }

                        AlfaInstance stone = Cntx.CreateInstance("Milestone");
                        if (stone == null)
                        {
                            throw new AlfaSolutionException(SolTr.Translate("The milestone cannot be created."));
                        }

                        stone.PutValue("Template", template.Name);
                        stone.PutValue("Name", mdef.Name);
                        stone.PutValue("Caption", mdef.Caption);
                        stone.PutValue("ShortName", mdef.ShortName);
                        stone.PutValue("Description", mdef.Description);
                        stone.PutValue("PlanDate", pd);
                        stone.PutValue("OriginalPlanDate", pd);
                        stone.PutValue("Completed", false);

                        Cntx.AddRelation(stone.Reference, "Object", aView.BaseReference);
                    }
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
