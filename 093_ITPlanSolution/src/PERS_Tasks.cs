/*
 * Shows the current user's skill requests that overlap a date period taken from the context, as
 * two groups merged into one grid. Requests reached through a resource plan carry their project.
 * Requests with a requestor get the requestor's image as project name and its ObjectState as
 * status, which GetObjectStates reads class by class. Both groups share one image lookup keyed by
 * reference, then are merged, captioned and have their capacity type values translated.
 * OnBeforeEdit passes the current user and the chosen task or tasks to the time-track edit actions
 * through the presentation's Globals.
 */
using System;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Collections.Generic;

namespace ITPlanSolution
{
    /// <summary>
    /// PERS_Tasks class.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class PERS_Tasks : AlfaExecutable
    {
        public PERS_Tasks()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                // An unset StartDate comes back as DateTime.MinValue and defaults to today.
                DateTime aStartTaskPeriod = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
                if (aStartTaskPeriod == DateTime.MinValue)
                {
                    aStartTaskPeriod = DateTime.Today;
                }
                DateTime aEndTaskPeriod = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");
                // An unset EndDate becomes three months after the start (a start on the 10th of
                // one month ends on the 10th three months later), and a reversed pair is swapped,
                // so the query always gets start <= end.
                if (aEndTaskPeriod == DateTime.MinValue)
                {
                    aEndTaskPeriod = aStartTaskPeriod.AddMonths(3);
                }
                else if (aEndTaskPeriod < aStartTaskPeriod)
                {
                    DateTime aTemp = aStartTaskPeriod;
                    aStartTaskPeriod = aEndTaskPeriod;
                    aEndTaskPeriod = aTemp;
                }
                AlfaSql aSql = new AlfaSql("SkillRequest", "SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Count,SkillRequest.Type,Project.REFSTR,Project.Name,Project.Status,SkillRequest.TimetrackValue", "SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate,Project.Name");
                // A request's Project field points to a ResourcePlan, whose Project field leads to
                // the project, so this first set only holds requests attached to a plan with a
                // project.
                aSql.Join = "INNERJOIN ResourcePlan ON ResourcePlan.REFSTR = SkillRequest.Project\r\nINNERJOIN Project ON Project.REFSTR = ResourcePlan.Project";
                aSql.Where = string.Format(@"SkillRequest.Person = '{0}'", Cntx.GetCurrentUser().Reference);

                // A request matches when it starts inside the period, ends inside it, or starts
                // before and ends after it, which covers every overlap; {0} and {1} become the
                // bounds as date literals for the database driver in use.
                string datePeriod = @"(OR(AND SkillRequest.StartDate >= {0} SkillRequest.StartDate <= {1})(AND SkillRequest.EndDate >= {0} SkillRequest.EndDate <= {1})(AND SkillRequest.StartDate <= {0} SkillRequest.EndDate >= {1}))" ;
                string strStartTaskPeriod = (AlfaSql.GetDateSql(aStartTaskPeriod, Cntx.ModelSource.DB.DriverType));
                string strEndTaskPeriod = (AlfaSql.GetDateSql(aEndTaskPeriod, Cntx.ModelSource.DB.DriverType));
                datePeriod = string.Format(datePeriod, strStartTaskPeriod, strEndTaskPeriod);
                aSql.Where = @"(AND " +
                   aSql.Where + datePeriod +
                   @")";

                AlfaDataSet aTasks = Cntx.GetDataSet(aSql);
                // Project references are collected here so that one image query can later serve
                // both sets.
                RefHashArray aProjectRefs = new RefHashArray(aTasks.GetColumnRefArray("Project.REFSTR"));

                aSql = new AlfaSql("SkillRequest", "SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Count,SkillRequest.Type,SkillRequest.Requestor,SkillRequest.TimetrackValue", "SkillRequest.Name,SkillRequest.StartDate,SkillRequest.EndDate");
                aSql.SetVersion5();
                // The second set has no project join and keeps only requests with a Requestor; the
                // same date filter is reused.
                aSql.Where = string.Format(@"SkillRequest.Person = '{0}' SkillRequest.Requestor IS NOT NULL", Cntx.GetCurrentUser().Reference);

                aSql.Where = @"(AND " +
                    aSql.Where + datePeriod + 
                     @")";

                AlfaDataSet aPlans = Cntx.GetDataSet(aSql);

                int iExtraCol = aPlans.GetColIndex("SkillRequest.Requestor");
                // Inserting Project.Name and Project.Status right after Requestor gives aPlans the
                // column order of aTasks, with Requestor where aTasks has Project.REFSTR, ready
                // for AddDataSet below.
                aPlans.InsertColumn(iExtraCol + 1, "Project.Name", AlfaValueType.String, false);
                aPlans.InsertColumn(iExtraCol + 2, "Project.Status", AlfaValueType.String, false);


                AlfaRefArray aRequestorRefs = aPlans.GetColumnRefArray("SkillRequest.Requestor");
                // Requestor references join the project references, so aReqNames holds images for
                // references of either kind.
                aProjectRefs.Adjoin(aRequestorRefs);

                AlfaDataSet aReqNames = Cntx.ModelSource.GetRefImagesDataSet(aProjectRefs.RefArray, " ");
                CommonUtil.MergeImageWithClassCaption(Cntx, aReqNames, "Image");

                Dictionary<AlfaReference, string> aProjDict = new Dictionary<AlfaReference, string>();

                for (int i = 0; i < aReqNames.Count; i++)
                {
                    string strImageVal = aReqNames[i].GetString(0, true);
                    aProjDict.Add(aReqNames[i].Reference, strImageVal);
                }

                for (int i = 0; i < aTasks.Count; i++)
                {
                    // Project.Name from the query is replaced by the project's image when the
                    // lookup has one.
                    AlfaReference aReqRef = aTasks.GetReference(i, "Project.REFSTR");
                    string strProjImage;
                    if (aProjDict.TryGetValue(aReqRef, out strProjImage))
                    {
                        aTasks.PutValue(i, "Project.Name", strProjImage);
                    }
                }

                // Only requestor references are looked up, so task rows keep the Project.Status
                // their query returned.
                Dictionary<AlfaReference, string> aProjStatus = GetObjectStates(aRequestorRefs);

                for (int i = 0; i < aPlans.Count; i++)
                {
                    AlfaReference aReqRef = aPlans.GetReference(i, "SkillRequest.Requestor");
                    string strImageReqVal;
                    if (aProjDict.TryGetValue(aReqRef, out strImageReqVal))
                    {
                        aPlans.PutValue(i, "Project.Name", strImageReqVal);
                    }
                    string strStatus;
                    if (aProjStatus.TryGetValue(aReqRef, out strStatus))
                    {
                        aPlans.PutValue(i, "Project.Status", strStatus);
                    }
                }

                // Plan rows are appended after the task rows.
                aTasks.AddDataSet(aPlans, true);

                aTasks.Info = new AlfaDataSetInfo();
                aTasks.Info.CreateColInfo(SolTr.Translate("Task"), aTasks.GetColIndex("SkillRequest.Name"));
                aTasks.Info.CreateColInfo(SolTr.Translate("Start Date"), aTasks.GetColIndex("SkillRequest.StartDate"));
                aTasks.Info.CreateColInfo(SolTr.Translate("End Date"), aTasks.GetColIndex("SkillRequest.EndDate"));
                aTasks.Info.CreateColInfo(SolTr.Translate("Count"), aTasks.GetColIndex("SkillRequest.Count"));
                aTasks.Info.CreateColInfo(SolTr.Translate("Capacity Type"), aTasks.GetColIndex("SkillRequest.Type"));
                aTasks.Info.CreateColInfo(SolTr.Translate("Requested For"), aTasks.GetColIndex("Project.Name"));
                aTasks.Info.CreateColInfo(SolTr.Translate("Status"), aTasks.GetColIndex("Project.Status"));
                aTasks.Info.CreateColInfo(SolTr.Translate("Reported Hours"), aTasks.GetColIndex("SkillRequest.TimetrackValue"));


                // Type values in the merged set are replaced by the entries of the capacity type
                // table.
                var trd = SkillRequest.CreateCapacityTypeHash(Cntx.ModelSource) as Hashtable;
                aTasks.TranslateEnumValues(aTasks.GetColIndex("SkillRequest.Type"), trd);

                anObject.DataSet = aTasks;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Any other action name passes through without setting anything.
                switch (anInfo.Name)
                {
                    case "EditTimeTrack":
                        anObject.Globals["Person"] = Cntx.GetCurrentUser().Reference;
                        anObject.Globals["Task"] = anInfo.Reference;
                        break;
                    case "EditTimeTrackMultiple":
                        // The action reference is switched to the current user before the
                        // selection check, so it stays changed even when nothing is selected and
                        // no globals are set.
                        anInfo.Reference = Cntx.GetCurrentUser().Reference;
                        AlfaRefArray aSelection = anObject.GetSelection();
                        if (aSelection.Count == 0)
                        {
                            return;
                        }
                        anObject.Globals["Person"] = Cntx.GetCurrentUser().Reference;
                        // The whole selection goes to the edit as Tasks, while a single edit
                        // passes one Task.
                        anObject.Globals["Tasks"] = aSelection;
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Returns the ObjectState text for each reference whose class has a table and an
        /// ObjectState property; other references get no entry.
        /// </summary>
        protected Dictionary<AlfaReference, string> GetObjectStates(AlfaRefArray aRefs)
        {
            Dictionary<AlfaReference, string> result = new Dictionary<AlfaReference, string>();
            AlfaModelSource aModel = Cntx.ModelSource;
            AlfaRefArray aNeededRefs = new AlfaRefArray(aRefs);
            // Each pass lets SortReferencesByClass return a class id and fill aNextRefs, and the
            // loop runs until aNeededRefs is empty; classes that cannot be queried are skipped
            // with continue.
            while (aNeededRefs.Count > 0)
            {
                AlfaRefArray aNextRefs = new AlfaRefArray();
                int iClassId = AlfaRefArray.SortReferencesByClass(aNeededRefs, aNextRefs);
                AlfaClass aClass = aModel.FindClassById(iClassId);
                if (aClass == null || !aClass.HasTable || !aClass.HasProperty("ObjectState"))
                {
                    continue;
                }
                RefHashArray aHashRefs = new RefHashArray(aNextRefs);
                // One select per class reads ObjectState for that batch, and column 0 of each row
                // is stored under the row's Reference.
                AlfaSelectSql aSelectSql = new AlfaSelectSql(aClass.Name, aHashRefs.RefArray, "ObjectState", "");
                AlfaDataSet aDataSet = aModel.GetDataSet(aSelectSql);
                for (int i = 0; i < aDataSet.Count; i++)
                {
                    string strImage = aDataSet[i].GetString(0, true);
                    result.Add(aDataSet[i].Reference, strImage);
                }
            }
            return result;
        }
    }
}
