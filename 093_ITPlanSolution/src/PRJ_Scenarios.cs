/*
 * Manages the list of scenarios that belong to a project. OnGetData lists the Project rows whose
 * ScenarioOwner is the base reference, using the view's "Project" entry for columns and sort order
 * and the Project class model for captions and widths. On the CreateNewScenario action,
 * OnCreateInstance seeds a new scenario from its owning project. On MergeScenario,
 * OnDuplicateInstance fills a merge record, and OnAfterEdit then shows that record's
 * SystemComments as a message. GetStatistic1 and GetStatistic2 work as a pair on one dataset: the
 * first records the row counts per class in Before, and a later call of the second records them in
 * After.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_Scenarios : ObjectRelationDataSet
  {
    public PRJ_Scenarios()
    {
      // Clipboard operations are switched off for this list.
      bAllowClipboard = false;
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Cleared first, so a failure further down leaves no stale dataset on the presentation
        // object.
        anObject.DataSet = null;
        ReadDefinition(anObject);
        // Without a Project entry there are no column settings, so the method returns and DataSet
        // stays null.
        AlfaClassEntry entry = vx.Entries.Find("Project");
        if (entry == null)
          return;

        // ShowProps is comma-separated and is joined again into the query's column list; rows are
        // ordered by the entry's SortProps.
        AlfaStrArray showProps = new AlfaStrArray(entry.ShowProps, ',');
        AlfaSql sql = new AlfaSql("Project", showProps.ToCommaString(), entry.SortProps);
        // Only projects whose ScenarioOwner is the base object are selected; OnCreateInstance
        // writes this value for new scenarios.
        sql.Where = String.Format("ScenarioOwner = '{0}'", anObject.BaseReference);
        AlfaDataSet ds = cntx.GetDataSet(sql);

        AlfaClass projectClass = cntx.ModelSource.FindClassByName("Project");
        // Column info is rebuilt from the result. A column that maps to a Project property gets
        // that property's caption and default width. A column with no matching property gets no
        // column info.
        ds.Info = new AlfaDataSetInfo { FixedColCount = vx.NumberOfFixedColumns };
        for (int i = 0; i < ds.Columns.Count; i++)
        {
          AlfaProperty prop = projectClass.GetProperty(ds.Columns[i]);
          if (prop != null)
          {
            int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
            ds.Info.CreateColInfo(cntx.GetPropertyCaption(projectClass, prop, true), i, width);
          }
        }

        // Assigned only after all column info has been built, so a failure above never leaves a
        // half-configured dataset.
        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Other creation actions leave the new instance as the base framework made it.
        if (anInfo.Name == "CreateNewScenario")
        {
          // The base reference is the owning project; if it cannot be loaded, the error is
          // reported through ErrorState.
          AlfaInstance project = cntx.GetInstance(anObject.BaseReference);
          if (project == null)
            throw new AlfaSolutionException(SolTr.Translate("The project cannot be found."));

          // The scenario takes over the project's mandates, then the listed properties, then all
          // public properties of the project.
          anInfo.Instance.Mandates = project.Mandates;
          string props = "Description,Color,ForeColor,Icon,Stereotype,StartDate,EndDate,PrimaryObject,CashoutBudgetComplete,Currency,BucketEqualAllocation";
          cntx.ModelSource.CopyInstance(project, anInfo.Instance, props);
          cntx.ModelSource.CopyInstancePublicProperties(project, anInfo.Instance);

          // The stereotype was just copied from the project, so the scenario gets the same
          // stereotype through SetStereotypeAndID.
          string stereotype = cntx.GetStrValue((IAlfaInstance)anInfo.Instance, "Stereotype");
          anInfo.Instance.SetStereotypeAndID(stereotype);

          // Example: a project named "Cloud Migration" yields a scenario named "Cloud Migration
          // Scenario".
          string name = cntx.GetStrValue((IAlfaInstance)project, "Name");
          name += " Scenario";
          anInfo.Instance.PutValue("Name", name);
          anInfo.Instance.PutValue("Type", "Scenario");
          // Type "Scenario" and the owner link mark this instance as a scenario of the project
          // rather than a project of its own.
          anInfo.Instance.PutValue("ScenarioOwner", anObject.BaseReference);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        // The duplicated instance becomes a merge log entry that records the current user, the
        // local time, the project (Object) and the source scenario (SubObject);
        // PRJ_ScenariosHistory lists these entries.
        if (anInfo.Name == "MergeScenario")
        {
          anInfo.Instance.PutValue("Person", cntx.GetCurrentUserName());
          anInfo.Instance.PutValue("Date", DateTime.Now);
          anInfo.Instance.PutValue("Object", anObject.BaseReference.ToString());
          anInfo.Instance.PutValue("SubObject", aSrcRef.ToString());
          anInfo.Instance.PutValue("Type", "ProjectMerge");
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Deleting a scenario goes through ProjectManager.DeleteProject, which is given the
        // selected reference.
        ProjectManager.DeleteProject(cntx, anInfo.Reference);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Builds one row per class from GetStatClasses and stores each class's current table row count
    /// in Before. If any class is missing from the model, an exception is thrown.
    /// </summary>
    private AlfaDataSet GetStatistic1(AlfaPresentationObject anObj)
    {
      AlfaStrArray classes = GetStatClasses();
      AlfaDataSet ds = cntx.CreateDataSet();
      ds.AddColumn("Class", AlfaValueType.String, false);
      ds.AddColumn("Before", AlfaValueType.Integer, false);
      ds.AddColumn("After", AlfaValueType.Integer, false);
      for (int i = 0; i < classes.Count; i++)
      {
        ds.AddEmptyRow();
        ds.PutValue(ds.Count - 1, "Class", classes[i]);
        AlfaClass alfaClass = cntx.FindClassByName(classes[i]);
        if (alfaClass == null)
          throw new AlfaSolutionException(string.Format(Tr.Translate("Class {0} has not been found"), classes[i]));

        string sql = string.Format("SELECT COUNT(REFSTR) FROM {0}", alfaClass.DBTableName);
        object count = cntx.ModelSource.DB.ExecuteScalar(sql);
        // A null or DBNull count leaves Before empty for that row.
        if (count != null && !(count is DBNull))
          ds.PutValue(ds.Count - 1, "Before", (int)count);
      }
      return ds;
    }

    /// <summary>
    /// Counts the table of each row's class again and writes the result to After, so running it
    /// after an operation shows the change next to Before.
    /// </summary>
    private AlfaDataSet GetStatistic2(AlfaDataSet ds)
    {
      for (int i = 0; i < ds.Count; i++)
      {
        AlfaClass alfaClass = cntx.FindClassByName(ds.GetString(i, "Class"));
        string sql = string.Format("SELECT COUNT(REFSTR) FROM {0}", alfaClass.DBTableName);
        object count = cntx.ModelSource.DB.ExecuteScalar(sql);
        if (count != null && !(count is DBNull))
          ds.PutValue(i, "After", (int)count);
      }
      return ds;
    }

    private AlfaStrArray GetStatClasses()
    {
      // The statistic rows follow this order: the project-related classes first, then the solution
      // classes appended after them.
      AlfaStrArray classes = new AlfaStrArray("Project,ALFA_URI,Role,Indicator,ProjectBucketAllocation,Milestone,Migration,MigrationLink,ProjectArch,ValueNodeArch,BusinessCase,BudgetValue,CashoutValue,ContractDeliverable,ContractDeliverableUsage,ProjectOrgaPool,SolutionApplicationDiagram,MigrationDiagram", ',');
      AlfaStrArray solutionClasses = new AlfaStrArray("SolutionApplication,SolutionComponent,SolutionPlatform,SolutionStandardPlatform,SolutionLocalComponent,SolutionPlatformElement,SolutionBusinessSupport,SolutionBusinessService,ITSolutionMap,SolutionDevice,SolutionServiceOperation,SolutionInformationFlow,SolutionPeripheral,SolutionBusinessData,SolutionFunctionalModule,SolutionService,ServiceMapping,BusinessDataUsage,SkillRequest,ITResource", ',');
      classes.Add(solutionClasses);
      return classes;
    }

    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // The behaviour comes from the base class; this override only routes its exceptions to
        // ErrorState.
        base.OnExecuteAction(anObject, anInfo);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
    public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
    {
      // When bRes is false, nothing is shown.
      if (!bRes)
        return;
      try
      {
        if (anInfo.Name == "MergeScenario")
        {
          // After a merge edit, the merge record's SystemComments become the text shown in a
          // message as the next operation.
          anInfo.Message = cntx.GetStrValue(anInfo.Reference, "SystemComments");
          anInfo.NextOperation = ButtonOperation.Message;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
