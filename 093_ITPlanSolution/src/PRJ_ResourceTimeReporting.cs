/*
 * Builds a table of skill requests for the project given by the presentation object's base
 * reference. For each request it shows the task, the person, the start and end dates, the
 * requested count, the capacity type and the tracked time value. It can be limited to requests
 * that end on or after the context "Date". The table is assigned back to the presentation object,
 * and any exception is recorded on the object's error state instead of being thrown.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_ResourceTimeReporting : AlfaExecutable
  {
    #region Constructors and destructors

    public PRJ_ResourceTimeReporting()
    {
    }

    #endregion
    #region Methods

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        ((PageableDataSetBasedPO)anObject).DataSet = null;

        DateTime aBeginDate = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");

        AlfaSql sql = new AlfaSql("SkillRequest", "SkillRequest.Name,Person.Name,Person.FirstName,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Count,SkillRequest.Type,SkillRequest.TimetrackValue", "SkillRequest.Name");
        sql.Join = "INNERJOIN Person ON Person.REFSTR = SkillRequest.Person" + "\r\n";
        sql.Join += "INNERJOIN ResourcePlan ON SkillRequest.Project = ResourcePlan.REFSTR";
        // The filter goes through ResourcePlan because SkillRequest.Project is joined to a
        // resource plan, not to a project. The AND group opened here stays open until the closing
        // parenthesis is appended after the optional date condition.
        sql.Where = string.Format("(AND ResourcePlan.Project = '{0}'", anObject.BaseReference);
        // MinValue means the "Date" context value is unset, so no end-date condition is added and
        // requests of every period are listed.
        if (aBeginDate != DateTime.MinValue)
          sql.Where += string.Format(" SkillRequest.EndDate >= {0}", AlfaSql.GetDateSql(aBeginDate, Cntx.ModelSource.DB.DriverType));

        sql.Where += ")";
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        // The two name parts are combined into the Person.Name column with a space between them,
        // and that combined column is what the "Person" caption below refers to.
        ds.JoinColumns("Person.Name,Person.FirstName", "Person.Name", " ");

        ds.Info = new AlfaDataSetInfo();
        ds.Info.CreateColInfo(SolTr.Translate("Task"), ds.GetColIndex("SkillRequest.Name"));
        ds.Info.CreateColInfo(SolTr.Translate("Person"), ds.GetColIndex("Person.Name"));
        ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("SkillRequest.StartDate"));
        ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("SkillRequest.EndDate"));
        ds.Info.CreateColInfo(SolTr.Translate("Requested Count"), ds.GetColIndex("SkillRequest.Count"));
        ds.Info.CreateColInfo(SolTr.Translate("Capacity Type"), ds.GetColIndex("SkillRequest.Type"));
        ds.Info.CreateColInfo(SolTr.Translate("Time Reported (hours)"), ds.GetColIndex("SkillRequest.TimetrackValue"));
        ((PageableDataSetBasedPO)anObject).DataSet = ds;
      }
      catch (System.Exception E)
      {
        anObject.ErrorState.Set(E, AppError.Error);
      }
    }
    #endregion
  }
}
