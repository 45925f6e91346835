/*
 * Lists the projects of one requested stereotype in a presentation object and handles creating,
 * copying, deleting and exporting them. OnInitObject builds the ProjectManager, and the later
 * handlers depend on it. OnGetData reads filters from the context and picks a query by the kind of
 * Authorization reference. It can narrow the result by architecture element, then nests child
 * projects level by level and sets the buttons. The stereotypes field holds the value from the
 * latest OnGetData call and is read by the button, selector and creation handlers. Template and
 * copy creation leave the source reference in Globals, and OnAfterEdit reads it back and removes
 * it.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;
using System.Collections.Generic;
using System.IO;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_CaptureProjects : AlfaExecutable
  {
    /// <summary>
    /// Created in OnInitObject and used by every handler that resolves stereotypes or creates
    /// projects, so OnInitObject has to run first.
    /// </summary>
    protected ProjectManager mngr;
    /// <summary>
    /// Assigned only in OnGetData from the requested stereotype. The button captions, the
    /// architecture-element query, the copy selector and OnAddInstance read it.
    /// </summary>
    protected ProjectStereotypeArray stereotypes;

    public PRJ_CaptureProjects() : base()
    {
    }

    //<summary>
    //Initnitalize object
    //</summary>
    //<param name="anObject">Context based data storage</param>
    [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
    public virtual void OnInitObject(AlfaPresentationDataSet anObject)
    {
      // A failure here is recorded on ErrorState instead of being thrown, and mngr is left
      // unassigned.
      try
      {
        mngr = new ProjectManager(Cntx);
        mngr.Init();
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    //<summary>
    //Get data for the PO
    //</summary>
    //<param name="anObject">Context based data storage</param>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public virtual void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Cleared first so that an early return or an exception leaves the object with no data
        // instead of the previous result.
        anObject.DataSet = null;
        AlfaReference authorizationObj = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
        string stereotype = Cntx.GetStrValue(anObject.ContextReference, "Stereotype");
        // Without a stereotype there is nothing to list, and DataSet stays null.
        if (stereotype == "") { return; }

        ProjectStereotype startStereotype = mngr.GetStereotype(stereotype);
        if (startStereotype == null)
        {
          return;
        }
        // This array drives the button setup, the architecture filter, tree expansion and the
        // category of the top rows, so it must be set before any of them.
        stereotypes = new ProjectStereotypeArray(startStereotype);

        UpdateButtonsDef(anObject);

        AlfaDataSet ds = null;
        string showProps = "ID,Name,Number,Stereotype,Status,StartDate,EndDate";
        string sortProps = "Name,Status,StartDate,EndDate";
        // The search text is trimmed before wildcards are added, so a value of only spaces becomes
        // empty and adds no search condition.
        string searchString = Cntx.GetStrValue(anObject.ContextReference, "SearchString").Trim();
        searchString = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(searchString);
        string statusRawValue = Cntx.GetStrValue(anObject.ContextReference, "Statuses", false);
        AlfaStrArray statuses = new AlfaStrArray();
        // The raw Statuses text is split into entries, and empty entries are dropped so that a
        // blank value adds no status condition in AddFilter.
        statuses.SetFromText(statusRawValue);
        statuses.Remove("");
        string dateSearchMode = Cntx.GetStrValue(anObject.ContextReference, "DateSearchMode");
        DateTime date = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
        // The stereotype is escaped once with GetSqlString because it is placed inside quotes in
        // each branch's Where text.
        string sqlStereotype = AlfaSql.GetSqlString(stereotype);

        //Authorized as user
        if (authorizationObj.ClassId == Cntx.GetClassId("Person"))
        {
          AlfaSql sql = new AlfaSql("Project", showProps, sortProps);
          // The "(AND" group is left open so that AddFilter can append its conditions inside it.
          // Every branch closes it with ")" right after AddFilter.
          sql.Where = "(AND Stereotype = '" + sqlStereotype + "' ResponsibleUser Contains '" + authorizationObj + "' Type = 'Project' ";
          this.AddFilter(sql, searchString, statuses, dateSearchMode, date);
          sql.Where += ")";
          sql.Mandates = Cntx.UserMandateMask;
          ds = Cntx.GetDataSet(sql);
        }
        //Authorized as admin
        if (authorizationObj.ClassId == 0)
        {
          // A class id of 0 with a nonzero instance id switches to the current user and lists only
          // projects on which that user is a direct deputy.
          if (authorizationObj.InstanceId != 0)
          {
            // Groups are not considered for now, direct deputies of the user are retrieved
            authorizationObj = Cntx.GetCurrentUser().Reference;

            AlfaSql DepSql = new AlfaSql("Deputy", "Object");
            // Fetches Deputy records whose Object is a Project and whose Deputy contains the
            // current user. Only their Object column is used.
            DepSql.Where = "(AND Object TypeOf '" + Cntx.GetClassId("Project") + "' Deputy Contains '" + authorizationObj +"')";
            ds = Cntx.GetDataSet(DepSql);

            AlfaRefArray depItemsList = ds.GetColumnRefArray("Object");
            // The same project can appear in several deputy records, so duplicates are removed
            // before the references are used as the selection.
            depItemsList.RemoveDuplications();
            if (depItemsList.Count == 0)
            {
              // An empty list is replaced by a single reference (0, 1), so AlfaSelectSql always
              // receives at least one entry.
              depItemsList.Add(new AlfaReference(0, 1));
            }

            // The query runs over the collected project references, and the stereotype, type and
            // AddFilter conditions then narrow them.
            AlfaSelectSql sql = new AlfaSelectSql("Project", depItemsList, showProps, sortProps);            
            sql.Where = "(AND Stereotype = '" + sqlStereotype + "' Type = 'Project' ";
            this.AddFilter(sql, searchString, statuses, dateSearchMode, date);
            sql.Where += ")";
            sql.Mandates = Cntx.UserMandateMask;
            ds = Cntx.GetDataSet(sql);
          }
          else
          {
            // A class id of 0 with instance id 0 lists every project of the stereotype, limited
            // only by the user's mandates.
            AlfaSql sql = new AlfaSql("Project", showProps, sortProps);
            sql.Where = "(AND Stereotype = '" + sqlStereotype + "' Type = 'Project'";
            this.AddFilter(sql, searchString, statuses, dateSearchMode, date);
            sql.Where += ")";
            sql.Mandates = Cntx.UserMandateMask;
            ds = Cntx.GetDataSet(sql);
          }
        }
        //Authorized as usergroup
        if (authorizationObj.ClassId == Cntx.GetClassId("UserGroup"))
        {
          AlfaRefArray groups = new AlfaRefArray(authorizationObj);
          // When RightsInheritence is set, the single group is replaced by what
          // RightsManager.GetUserVirtualUserGroups returns for it.
          if (Cntx.GetBoolValue(anObject.ContextReference, "RightsInheritence"))
          {
            groups = Cntx.RightsManager.GetUserVirtualUserGroups(groups);
          }
          AlfaSql sql = new AlfaSql("Project", showProps, sortProps);
          // All groups are passed as one comma-separated string under CONTAINSOR.
          sql.Where = "(AND Stereotype = '" + sqlStereotype + "' ResponsibleUserGroups CONTAINSOR '" + groups.ToCommaString() + "' Type = 'Project' ";
          this.AddFilter(sql, searchString, statuses, dateSearchMode, date);
          sql.Where += ")";
          sql.Mandates = Cntx.UserMandateMask;
          ds = Cntx.GetDataSet(sql);
        }

        // The architecture filter runs before child rows are added, so it only tests the top-level
        // projects.
        AlfaReference e = Cntx.GetRefValue(anObject.ContextReference, "ArchitectureElement");
        if (!e.IsEmpty)
        {
          this.FilterResultByArchitectureElement(ds, e);
        }

        ds.Info = new AlfaDataSetInfo();

        // The ID, Name and Number columns are marked as tree columns, and the status and date
        // columns are not. The third argument sets each column's width.
        ds.Info.CreateColInfo(Tr.Translate("ID"), ds.GetColIndex("ID"), 10).IsTreeColumn = true;
        ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 60).IsTreeColumn = true;
        ds.Info.CreateColInfo(SolTr.Translate("Number"), ds.GetColIndex("Number"), 10).IsTreeColumn = true;
        ds.Info.CreateColInfo(SolTr.Translate("Status"), ds.GetColIndex("Status"), 10).IsTreeColumn = false;
        ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDate"), 10).IsTreeColumn = false;
        ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDate"), 10).IsTreeColumn = false;

        // Child levels are built only when the start stereotypes allow expansion, and
        // CreateChildDataSets then recurses for each top-level row.
        if (stereotypes.RDS_Expand())
        {
          for (int i = 0; i < ds.Count; i++)
          {
            CreateChildDataSets(ds, ds[i], showProps, sortProps, stereotypes);
          }
        }

        SetTreeDepth(ds, mngr, stereotype);

        // Only top-level rows get the stereotype list as Category. This matches the
        // ApplyToCategory that UpdateButtonsDef sets on the Edit buttons.
        for (int i = 0; i < ds.Count; i++)
        {
          if (ds[i].Level == 0)
          {
            ds[i].Category = stereotypes.ToCommaString();
          }
        }

        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Walks the stereotype chain from aStereotype and adds one to TreeLevel for each level whose
    /// RDS_Expand is true. It stops at a null or non-expanding level, then subtracts one. Example:
    /// the start expands, the next expands and the third does not, so the net change is 2 - 1 = +1.
    /// If the start does not expand, the net change is -1.
    /// </summary>
    protected void SetTreeDepth(AlfaDataSet ds, ProjectManager mngr, string aStereotype)
    {
      ProjectStereotypeArray currStereotypes = new ProjectStereotypeArray(mngr.GetStereotype(aStereotype));
      while (currStereotypes != null && currStereotypes.RDS_Expand())
      {
        ds.Info.TreeLevel++;
        currStereotypes = mngr.GetNextStereotypes(currStereotypes);
      }
      ds.Info.TreeLevel -= 1;
    }

    /// <summary>
    /// Appends conditions to a Where group the caller has opened and will close. An empty search
    /// string, an empty status list, an empty mode or a DateTime.MinValue date each add nothing.
    /// </summary>
    private void AddFilter(AlfaSql sql, string aSearchStr, AlfaStrArray statuses, string dateSearchMode, DateTime date)
    {
      if (aSearchStr != "")
      {
        string searchValue = AlfaSql.GetSqlString(aSearchStr);
        // Name, Number and ID are ORed, so a match in any one of them keeps the project.
        sql.Where += "(OR Name like '" + searchValue + "' Number like '" + searchValue + "' ID like '" + searchValue + "') ";
      }
      if (statuses.Count != 0)
      {
        // Statuses become one OR group. Example: Open and Closed give "(OR Status = 'Open' Status
        // = 'Closed')".
        sql.Where += "(OR";
        for (int i = 0; i < statuses.Count; i++)
        {
          sql.Where += " Status = '" + AlfaSql.GetSqlString(statuses[i]) + "'";
        }
        sql.Where += ")";
      }
      if (dateSearchMode != "" && date != DateTime.MinValue)
      {
        string dateString = Cntx.GetDateSqlString(date);
        // A mode text that matches none of these cases adds no date condition.
        switch (dateSearchMode)
        {
          case "Start date before":
            sql.Where += " StartDate < '" + dateString + "' ";
            break;
          case "Start date after":
            sql.Where += " StartDate > '" + dateString + "' ";
            break;
          case "End date before":
            sql.Where += " EndDate < '" + dateString + "' ";
            break;
          case "End date after":
            sql.Where += " EndDate > '" + dateString + "' ";
            break;
          case "Creation date before":
            sql.Where += " CREATION_DATE < '" + dateString + "' ";
            break;
          case "Creation date after":
            sql.Where += " CREATION_DATE > '" + dateString + "' ";
            break;
        }
      }
    }

    /// <summary>
    /// Keeps only rows whose reference is among the projects of the current stereotypes that have a
    /// ProjectArch row of type Input whose Object contains the element. If the element has no class
    /// name, ds is left unchanged.
    /// </summary>
    protected void FilterResultByArchitectureElement(AlfaDataSet ds, AlfaReference element)
    {
      if (Cntx.GetClassName(element) == "")
      {
        return;
      }
      AlfaSql sql = new AlfaSql("Project", "");
      sql.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
      sql.Where = "(AND Project.Type = 'Project' Project.Stereotype IN (" + stereotypes.ToCommaQoutedString() + ") ProjectArch.Type = 'Input' ProjectArch.Object CONTAINS '" + element + "')";
      AlfaDataSet ds2 = Cntx.GetDataSet(sql);
      // Iterates from the end so that RemoveAt never shifts a row that has not been checked yet.
      for (int i = ds.Count - 1; i >= 0; i--)
      {
        if (ds2.Rows.IndexOf(ds[i].Reference) == -1)
        {
          ds.Rows.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Changes the caption only when exactly one stereotype is active. With several, the button
    /// keeps its existing caption. The {0} in the format receives the translated singular caption,
    /// or the plural when bSetPlural is set.
    /// </summary>
    protected void SetButtonCaption(AlfaButton aBtn, string aFormatCaption, Boolean bSetPlural = false)
    {
      Boolean bSinglePrj = (stereotypes.Count == 1);

      if (!bSinglePrj)
      {
        return;
      }

      aBtn.Caption = String.Format(aFormatCaption, Tr.TranslateMM(stereotypes[0].Caption));
      if (bSetPlural)
      {
        aBtn.Caption = String.Format(aFormatCaption, Tr.TranslateMM(stereotypes[0].CaptionPlural));
      }
    }

    /// <summary>
    /// Each button is looked up by name, and a button that is absent is skipped. Both Edit buttons
    /// also get ApplyToCategory so that they act on the top-level rows tagged in OnGetData.
    /// </summary>
    protected virtual void UpdateButtonsDef(AlfaPresentationObject anObject)
    {
      AlfaStrArray strSterotpes = stereotypes.ToStrArray();

      AlfaButton btn = anObject.FindButtonByName("Edit");
      if (btn != null)
      {
        btn.ClassName = "Project";
        btn.Stereotypes.Set(strSterotpes);
        SetButtonCaption(btn, SolTr.Translate("Edit {0}..."));
        btn.ApplyToCategory = strSterotpes.ToCommaString();
      }
      btn = anObject.FindButtonByName("SimpleEdit");
      if (btn != null)
      {
        btn.ClassName = "Project";
        btn.Stereotypes.Set(strSterotpes);
        SetButtonCaption(btn, SolTr.Translate("Edit {0}..."));
        btn.ApplyToCategory = strSterotpes.ToCommaString();
      }

      btn = anObject.FindButtonByName("CreateProject");
      if (btn != null)
      {
        btn.ClassName = "Project";
        btn.Stereotypes.Set(strSterotpes);
        // The Create captions use stereotypes.GetCaption and are set whether one stereotype or
        // several are active, unlike those that go through SetButtonCaption.
        btn.Caption = String.Format(SolTr.Translate("Create New {0}..."), stereotypes.GetCaption());
      }
      btn = anObject.FindButtonByName("CreateProjectSimple");
      if (btn != null)
      {
        btn.ClassName = "Project";
        btn.Stereotypes.Set(strSterotpes);
        btn.Caption = String.Format(SolTr.Translate("Create New {0}..."), stereotypes.GetCaption());
      }

      btn = anObject.FindButtonByName("CreateProjectFromTemplate");
      if (btn != null)
      {
        btn.ClassName = "Project";
        btn.Stereotypes.Set(strSterotpes);
        btn.Caption = String.Format(SolTr.Translate("Create New {0} Based on Project Template..."), stereotypes.GetCaption());
      }

      btn = anObject.FindButtonByName("CreateProjectAsCopy");
      if (btn != null)
      {
        btn.ClassName = "Project";
        btn.Stereotypes.Set(strSterotpes);
        btn.Caption = String.Format(SolTr.Translate("Create New {0} as Copy..."), stereotypes.GetCaption());
        // The copy action's selector is set here, and OnGetSelector fills in its caption and
        // :STEREOTYPE parameter.
        btn.ObjectSelector = "StandardSelector:PRJ_Stereotype_SelectorDef";
      }

      btn = anObject.FindButtonByName("ImportSingleProjectFile");
      this.UpdateButtonProperties(strSterotpes, btn,
          SolTr.Translate("Import {0} from MS Project File..."));

      btn = anObject.FindButtonByName("ImportMultipleProjectFile");
      this.UpdateButtonProperties(strSterotpes, btn,
          SolTr.Translate("Import Multiple {0} from MS Project File as ZIP Archive..."), true);

      btn = anObject.FindButtonByName("ImportFromMicrosoftProjectServer");
      this.UpdateButtonProperties(strSterotpes, btn,
          SolTr.Translate("Import {0} from MS Project Server..."));

      btn = anObject.FindButtonByName("ExportSelectedProjectAsMPP");
      this.UpdateButtonProperties(strSterotpes, btn,
          SolTr.Translate("Export Selected {0} as MS Project File..."));
    }

    /// <summary>
    /// Shared setup for the import and export buttons. A null button is ignored, and the caption
    /// follows the single-stereotype rule of SetButtonCaption.
    /// </summary>
    private void UpdateButtonProperties(AlfaStrArray oStrSterotpes, AlfaButton aProjectButton,
                                        string sButtonCaption, bool bCaptionPlural = false)
    {
      if (aProjectButton == null)
      {
        return;
      }
      aProjectButton.ClassName = "Project";
      aProjectButton.Stereotypes.Set(oStrSterotpes);
      SetButtonCaption(aProjectButton, sButtonCaption, bCaptionPlural);
    }

    /// <summary>
    /// Loads every project whose Parent contains aRow's reference, under the user's mandates and
    /// without a stereotype condition, and adds them under aRow. It recurses into each child only
    /// while the next stereotype level exists and allows expansion, so the depth follows the
    /// stereotype chain, as in SetTreeDepth. currStereotypes describes aRow's level, and its
    /// successor decides whether grandchildren are loaded.
    /// </summary>
    protected virtual void CreateChildDataSets(AlfaDataSet ds, AlfaDataSetRow aRow, string aShowProps, string aSortProps, ProjectStereotypeArray currStereotypes)
    {
      ProjectStereotypeArray nextStereotypes = mngr.GetNextStereotypes(currStereotypes);

      AlfaSql sql = new AlfaSql("Project", aShowProps, aSortProps);
      sql.Where = "Parent CONTAINS '" + aRow.Reference + "'";
      sql.Mandates = Cntx.UserMandateMask;
      AlfaDataSet childDataSet = Cntx.GetDataSet(sql);

      if (childDataSet.Count > 0)
      {
        aRow.AddRows(childDataSet.Rows);
        // The whole data set is marked as a tree once any row gets children.
        ds.IsTree = true;

        if (nextStereotypes != null && nextStereotypes.RDS_Expand())
        {
          for (int i = 0; i < childDataSet.Count; i++)
          {
            CreateChildDataSets(ds, childDataSet[i], aShowProps, aSortProps, nextStereotypes);
          }
        }
      }

    }

    //<summary>
    //Create a new instance
    //</summary>
    //<param name="anObject">Context based data storage</param>
    //<param name="anInfo">Action info</param>
    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public virtual void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
    }

    //<summary>
    //Delete instance
    //</summary>
    //<param name="anObject">Context based data storage</param>
    //<param name="anInfo">Action info</param>
    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public virtual void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Deletion is delegated to ProjectManager with the action's reference, and any failure is
        // recorded on ErrorState.
        ProjectManager.DeleteProject(Cntx, anInfo.Reference);
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    //<summary>
    //Duplicate instance
    //</summary>
    //<param name="anObject">Context based data storage</param>
    //<param name="anInfo">Action info</param>
    //<param name="aSrcRef">Source object for creation</param>
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public virtual void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        String sActionName = anInfo.Name;
        // Only the template and copy actions do anything here, and other action names fall through
        // unchanged.
        switch (sActionName)
        {
          case "CreateProjectFromTemplate":
            //Set default release and project local state
            AlfaInstance iCreatedProject = anInfo.Instance;
            ArtifactManager.SetDefaultReleaseStatus(Cntx, iCreatedProject);
            //Set other initial values
            iCreatedProject.PutValue("Currency", Cntx.GetRefValue(aSrcRef, "Currency"));
            

            mngr.OnCreateNewProject(iCreatedProject);

            // OnAfterEdit reads this to decide on the milestone step and removes it.
            anObject.Globals["ProjectTemplate"] = aSrcRef;
            break;
          case "CreateProjectAsCopy":
            //Set default release and project local state
            AlfaInstance oNewProject = anInfo.Instance;
            ArtifactManager.SetDefaultReleaseStatus(Cntx, oNewProject);
            // Fills the new project from the source before OnCreateNewProject runs on the new
            // instance.
            mngr.FillInitialProjectCopy(aSrcRef, anInfo.Reference);
            mngr.OnCreateNewProject(oNewProject);

            // Removed again in OnAfterEdit for this action.
            anObject.Globals["BaseProject"] = aSrcRef;
            break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    //<summary>
    //Prepare selector info
    //</summary>
    //<param name="anObject">Context based data storage</param>
    //<param name="anInfo">Action info</param>
    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string sActionName = anInfo.Name;
        switch (sActionName)
        {
          case "CreateProjectFromTemplate":
            // Only ProjectTemplate objects can be picked when creating from a template.
            anInfo.SelectorInfo.SelectableClasses.Clear();
            anInfo.SelectorInfo.SelectableClasses.Add("ProjectTemplate");
            break;
          case "CreateProjectAsCopy":
            // stereotypes is null until OnGetData has run, and then the selector keeps its default
            // caption and parameters.
            if (stereotypes != null)
            {
              anInfo.SelectorInfo.Caption = String.Format(SolTr.Translate("Select {0}"), stereotypes.GetCaption());
              anInfo.SelectorInfo.SqlParams.Add(":STEREOTYPE", stereotypes.ToCommaQoutedString());
            }

            break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    //<summary>
    //Initiate instance creation
    //</summary>
    //<param name="anObject">Context based data storage</param>
    //<param name="anInfo">Action info</param>
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public virtual void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string sActionName = anInfo.Name;
        // Only the template action creates an instance here. anInfo.Reference is the chosen
        // template, and the new Project takes the first active stereotype.
        if (sActionName == "CreateProjectFromTemplate")
        {
          //Create instance
          AlfaInstance oInstance = Cntx.CreateInstance("Project");
          string sStereoptype = stereotypes[0].Name;
          oInstance.SetStereotypeAndID(sStereoptype);

          //Set default release and project local state
          ArtifactManager.SetDefaultReleaseStatus(Cntx, oInstance);
          oInstance.PutValue("Currency", Cntx.GetRefValue(anInfo.Reference, "Currency"));

          mngr.OnCreateNewProject(oInstance);

          anObject.Globals["ProjectTemplate"] = anInfo.Reference;
          // The prepared instance is handed back through anInfo for the edit that follows.
          anInfo.Instance = oInstance;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    //<summary>
    //After edit handling
    //</summary>
    //<param name="anObject">Context based data storage</param>
    //<param name="anInfo">Action info</param>
    //<param name="bRes">Result of the edit</param>
    [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
    public virtual void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
    {
      try
      {
        string sActionName = anInfo.Name;
        switch (sActionName)
        {
          case "CreateProjectFromTemplate":
            // The chain ends silently if the template has no stereotype, the stereotype is unknown
            // or has no monitoring, or no template was stored.
            string sTemplateStereotype = Cntx.GetStrValue(anInfo.Reference, "Stereotype");
            if (sTemplateStereotype == "")
            {
              return;
            }
            ProjectStereotype oTemplateStereotype = mngr.GetStereotype(sTemplateStereotype);
            if (oTemplateStereotype == null || !oTemplateStereotype.HasMonitoring)
            {
              return;
            }
            AlfaReference oProjectTemplate = (AlfaReference)anObject.Globals["ProjectTemplate"];
            if (oProjectTemplate == null)
            {
              return;
            }
            // The stored template is removed before bRes is checked, so an edit that did not
            // succeed still clears it.
            anObject.Globals.Remove("ProjectTemplate", true);
            if (!bRes)
            {
              return;
            }
            string sMilestoneTemplate = Cntx.GetStrValue(oProjectTemplate, "MilestoneTemplate");
            if (sMilestoneTemplate == "")
            {
              return;
            }
            // With a milestone template present, control moves to the OBRATIX_CreateMilestones
            // view, and the template name is passed through Globals.
            anObject.Globals["MilestoneTemplate"] = sMilestoneTemplate;
            anInfo.NextOperation = ButtonOperation.Navigate;
            anInfo.View = "OBRATIX_CreateMilestones";
            break;
          case "CreateProjectAsCopy":
            anObject.Globals.Remove("BaseProject", true);
            break;
          case "ExportSelectedProjectAsMPP":
            if (anObject.Activator != null)
            {
              string createdFileName = (string)anObject.Activator.Globals["CreatedMPPFile"];
              if (!string.IsNullOrWhiteSpace((createdFileName)))
              {
                // Only the file name goes into ResultFile for the link, and the full path is
                // registered in TmpFiles.
                FileInfo info = new FileInfo(createdFileName);
                anInfo.NextOperation = ButtonOperation.Link;
                anInfo.ResultFile = info.Name;
                anObject.TmpFiles.Add(createdFileName);
              }
            }

            break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
