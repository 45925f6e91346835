/*
 * Lists the merge history of a project: the ObjectComments rows whose Object is the base
 * reference, ordered by Date. Each row is joined to the Project named by SubObject and to the
 * Person who made the entry. These are the records that PRJ_Scenarios writes on MergeScenario. The
 * name columns are combined into one person column, and five translated captions are set.
 */
using System;
using System.CodeDom;

using QuanoLix;

using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_ScenariosHistory : AlfaExecutable
  {
    public PRJ_ScenariosHistory()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Cleared first, so an exception leaves no stale dataset.
        anObject.DataSet = null;

        AlfaSql sql = new AlfaSql("ObjectComments", "Project.Name,ObjectComments.Comments,ObjectComments.Date,Person.Name,Person.FirstName,Person.USER_NAME,ObjectComments.SystemComments", "ObjectComments.Date");
        // The Project join is inner, so entries whose SubObject matches no Project are dropped.
        // The Person join is left, so entries without a person stay in the list.
        sql.Join = "INNERJOIN Project ON ObjectComments.SubObject = Project.REFSTR\r\n LEFTJOIN Person ON ObjectComments.Person = Person.REFSTR";
        sql.Where = String.Format("ObjectComments.Object = '{0}'", anObject.BaseReference);
 
        AlfaDataSet ds = cntx.GetDataSet(sql);
        // Person.Name and Person.FirstName are combined with a space into Person.Name.
        ds.JoinColumns("Person.Name,Person.FirstName", "Person.Name", " ");
        // Where no person name is defined, the USER_NAME value fills Person.Name instead.
        ds.ReplaceUndefinedValues("Person.Name", "Person.USER_NAME");

        ds.Info = new AlfaDataSetInfo();
        ds.Info.CreateColInfo(SolTr.Translate("Project Scenario"), ds.GetColIndex("Project.Name"));
        ds.Info.CreateColInfo(SolTr.Translate("Comments"), ds.GetColIndex("ObjectComments.Comments"));
        ds.Info.CreateColInfo(SolTr.Translate("System Comments"), ds.GetColIndex("ObjectComments.SystemComments"));
        ds.Info.CreateColInfo(SolTr.Translate("Merge Date"), ds.GetColIndex("ObjectComments.Date"));
        ds.Info.CreateColInfo(SolTr.Translate("Person"), ds.GetColIndex("Person.Name"));

        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
