/*
 * Builds a tree report of the architecture elements a project shares with other projects, for a
 * presentation panel. OnGetData creates one ProjectManager per handler instance on first use and
 * reads the status filter, report type and similarities set from the context. It then fetches the
 * similarity rows through ProjectSimilarityHelper and loads the overlapping elements into a sorted
 * dataset with display names. The report type picks one of two builders: project rows with element
 * sub-rows, or element-class category rows with element and then project sub-rows. OnExecuteAction
 * writes the chosen report type back into the context that OnGetData reads.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;
using Newtonsoft.Json.Linq;

namespace ITPlanSolution
{
  /// <summary>
  /// This class provides the overlap report for the project.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class PRJ_OverlapReport : AlfaExecutable
  {
    /// <summary>
    /// Created on the first OnGetData call and reused afterwards; both report builders use it for
    /// stereotype captions, so they must only run after that initialisation.
    /// </summary>
    private ProjectManager mngr;

    /// <summary> Constructor. </summary>
    public PRJ_OverlapReport()
    {
    }

    /// <summary>
    /// This method returns data to represent the overlaps report of the project.
    ///       - The data is grouped either:
    ///          - by projects (grouped by project and overlapping elements)
    ///          - or (Default)
    ///          - by architecture elements (grouped by architecture elements and overlapping
    ///            projects)
    ///       - where the report type is provided in the context (parameter) 'OverlapReportType'.
    ///       - SimilaritiesSet is 'CurrentBaseline' or 'AllBaselines'.
    /// </summary>
    /// <param name="anObject">Genitor.</param>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Init is called once, right after construction, so later calls reuse the same initialised
        // manager.
        if (mngr == null)
        {
          mngr = new(Cntx);
          mngr.Init();
        }

        // Clearing the dataset first means each early return below leaves the panel empty, with
        // only the caption text set.
        anObject.DataSet = null;
        AlfaReference dbref = anObject.BaseReference;

        // Get the affected architecture elements of the project:
        AlfaRefArray archRefs = ProjectManager.GetArchitectureElements(Cntx, dbref);

        if (archRefs.Count == 0)
        {
          // With no affected architecture there is nothing to compare, so the caption explains why
          // the panel is empty.
          anObject.CaptionBarString = SolTr.Translate("An affected architecture has not been defined for the project.");

          return;
        }

        // The status set and similarities set are passed unchanged to the helper; the report type
        // only selects the layout.
        AlfaStrArray projectStatus = Cntx.GetStrArrayValue(anObject.ContextReference, "StatusSet");
        
        string strReportType = Cntx.GetStrValue(anObject.ContextReference, "OverlapReportType");
        string similaritiesSetContext = Cntx.GetStrValue(anObject.ContextReference, "SimilaritiesSet");
        
        // Button states are set before the data is built, so they follow the context value even
        // when a later step returns early.
        SetButtons(anObject, strReportType);

        var helper = new ProjectSimilarityHelper(Cntx)
        {
          ProjectManager = mngr
        };
        
        AlfaDataSet ds = helper.GetSimilarityDataSet(dbref, similaritiesSetContext, projectStatus);

        if (AlfaDataSet.IsNullOrEmpty(ds))
        {
          anObject.CaptionBarString = SolTr.Translate("Project has no overlap with other projects.");
        
          return;
        }

        // The element list is replaced by the elements found in the similarity rows, so only
        // overlapping elements appear, not the project's full architecture read earlier.
        archRefs = ds.GetColumnRefArray("ProjectArch.Object");
        AlfaDataSet dsElements = GetArchitectureElementsDataSet(archRefs);
        
        // Any report type other than "ProjectOriented" builds the architecture report, matching
        // the architecture button that SetButtons checks in that case.
        switch (strReportType)
        {
          case "ProjectOriented":
            CreateProjectOrientedReport(anObject, ds, dsElements);
            break;
          default:
            CreateArchitectureOrientedReport(anObject, ds, dsElements);
            break;
        }
      }
      catch (Exception e)
      {
        // Errors from any step are recorded on the presentation object instead of propagating to
        // the caller.
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    /// <summary> 
    /// This method serves as an event handler when the Report type buttons - Project Oriented or
    /// Architecture Oriented - are clicked.
    /// </summary>
    /// <param name="anObject">The pres object that handles the event.</param>
    /// <param name="anInfo">Information about the button.</param>
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Action names other than the two report buttons are ignored; the stored value is what
        // OnGetData reads as 'OverlapReportType'.
        switch (anInfo.Name)
        {
          case "ProjectOriented":
            Cntx.PutValue(anObject.ContextReference, "OverlapReportType", "ProjectOriented");

            // Applies the changed context value to the view.
            anObject.View.UpdateContextInstance();
            break;
          case "ArchitectureOriented":
            Cntx.PutValue(anObject.ContextReference, "OverlapReportType", "ArchitectureOriented");

            anObject.View.UpdateContextInstance();
            break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.None);
      }
    }

    /// <summary>
    /// Protected virtual so a subclass can change it; only the exact value "ProjectOriented" checks
    /// the project button, and any other value, including an empty or null type, checks the
    /// architecture button.
    /// </summary>
    protected virtual void SetButtons(AlfaPresentationObject anObject, string aReportType)
    {
      if (aReportType == "ProjectOriented")
      {
        anObject.SetButtonCheckState("ProjectOriented", true);
        anObject.SetButtonCheckState("ArchitectureOriented", false);
        return;
      }

      anObject.SetButtonCheckState("ProjectOriented", false);
      anObject.SetButtonCheckState("ArchitectureOriented", true);
    }

    /// <summary>
    /// Builds a two-level tree: one row per distinct project in the similarity rows, with one
    /// sub-row per overlapping element of that project.
    /// </summary>
    private void CreateProjectOrientedReport(AlfaPresentationDataSet anObject, AlfaDataSet dsPrj, AlfaDataSet dsElements)
    {
      // Maps each project reference string to the row indexes of that project in dsPrj; e.g. a
      // project on rows 0, 3 and 5 maps to [0, 3, 5].
      Hashtable htPrj = dsPrj.CreateHashTableForColumn("Project.REFSTR");

      // Create the result dataset:
      AlfaDataSet ds = Cntx.CreateDataSet("", "");

      ds.IsTree = true;
      ds.AddColumn("Project", AlfaValueType.String, false);
      ds.AddColumn("Stereotype", AlfaValueType.String, false);
      ds.AddColumn("Status", AlfaValueType.String, false);
      ds.AddColumn("StartDate", AlfaValueType.Date, false);
      ds.AddColumn("EndDate", AlfaValueType.Date, false);
      ds.AddColumn("Element", AlfaValueType.String, false);

      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo(SolTr.Translate("Project"), ds.Columns.IndexOf("Project"), 30);
      ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.Columns.IndexOf("Stereotype"), 10);
      ds.Info.CreateColInfo(SolTr.Translate("Status"), ds.Columns.IndexOf("Status"), 10);
      ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.Columns.IndexOf("StartDate"), 10);
      ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.Columns.IndexOf("EndDate"), 10);
      ds.Info.CreateColInfo(SolTr.Translate("Element"), ds.Columns.IndexOf("Element"), 30);

      AlfaRefArray refs = dsPrj.GetRowsReferences();

      // Duplicates are removed so each project gets one top-level row even when it overlaps on
      // several elements.
      refs.RemoveDuplications();

      for (int i = 0; i < refs.Count; i++)
      {
        AlfaReference r = refs[i];
        AlfaIntArray ia = (AlfaIntArray)htPrj[r.ToString()];

        if (ia != null)
        {
          // The project columns are read from the first row of that project only.
          int p = ia[0];
          ds.AddEmptyRow(r);

          ds.PutValue(ds.Count - 1, "Project", dsPrj.GetString(p, "Project.Name"));
          ds.PutValue(ds.Count - 1, "Status", dsPrj.GetString(p, "Project.Status"));
          ds.PutValue(ds.Count - 1, "StartDate", dsPrj.GetDate(p, "Project.StartDate"));
          ds.PutValue(ds.Count - 1, "EndDate", dsPrj.GetDate(p, "Project.EndDate"));

          string key = dsPrj.GetString(p, "Project.Stereotype");
          // The stored stereotype key is turned into its caption by the manager initialised in
          // OnGetData.
          key = mngr.GetStereotypeCaption(key);

          ds.PutValue(ds.Count - 1, "Stereotype", key);

          AlfaRefArray archRefs = new();

          // Gathers the element reference of every row for this project; e.g. rows [0, 3, 5] give
          // three element references.
          for (int j = 0; j < ia.Count; j++)
          {
            AlfaReference ar = dsPrj.GetReference(ia[j], "ProjectArch.Object");

            archRefs.Add(ar);
          }

          // Create the sub rows for the architecture elements:
          AlfaRefImageArray ria = GetAEImages(dsElements, archRefs);

          for (int j = 0; j < ria.Count; j++)
          {
            // Sub-rows are attached to the project row just added, which is the last row of ds.
            AlfaDataSetRow row = ds[ds.Count - 1].CreateSubRow();

            row.Reference = ria[j].Reference;
            row[ds.GetColIndex("Element")].Set(ria[j].Image);
          }
        }
      }

      // TreeLevel 2 matches the two levels built here: project and element.
      ds.Info.TreeLevel = 2;
      anObject.DataSet = ds;
    }

    /// <summary>
    /// Builds a three-level tree: element class as a category row, each overlapping element of that
    /// class under it, and each project touching that element beneath the element.
    /// </summary>
    private void CreateArchitectureOrientedReport(AlfaPresentationDataSet anObject, AlfaDataSet dsPrj, AlfaDataSet dsElements)
    {
      // htArchs finds the similarity rows for an element; htPrj then finds the first row of each
      // project to read its columns.
      Hashtable htArchs = dsPrj.CreateHashTableForColumn("ProjectArch.Object");
      Hashtable htPrj = dsPrj.CreateHashTableForColumn("Project.REFSTR");

      AlfaStrArray coStr = dsElements.GetColumnStrArray("<ClassName>");

      // Distinct class names of the overlapping elements become the top-level category rows.
      coStr.RemoveDuplications();

      AlfaDataSet ds = Cntx.CreateDataSet("", "");

      ds.IsTree = true;
      ds.AddColumn("Element", AlfaValueType.String, false);
      ds.AddColumn("Project", AlfaValueType.String, false);
      ds.AddColumn("Stereotype", AlfaValueType.String, false);
      ds.AddColumn("Status", AlfaValueType.String, false);
      ds.AddColumn("StartDate", AlfaValueType.Date, false);
      ds.AddColumn("EndDate", AlfaValueType.Date, false);

      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo(SolTr.Translate("Element"), ds.Columns.IndexOf("Element"), 30);
      ds.Info.CreateColInfo(SolTr.Translate("Project"), ds.Columns.IndexOf("Project"), 30);
      ds.Info.CreateColInfo(SolTr.Translate("Type"), ds.Columns.IndexOf("Stereotype"), 10);
      ds.Info.CreateColInfo(SolTr.Translate("Release Status"), ds.Columns.IndexOf("Status"), 10);
      ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.Columns.IndexOf("StartDate"), 10);
      ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.Columns.IndexOf("EndDate"), 10);

      // Every top-level row shares this category row style.
      AlfaDataSetRowInfo rowInfo = DSStyle.GetCategoryInfo(ds);

      for (int i = 0; i < coStr.Count; i++)
      {
        AlfaDataSetRow row = ds.AddEmptyRow();

        row.RowInfo = rowInfo;

        AlfaClass obj = Cntx.ModelSource.FindClassByName(coStr[i]);

        // A class name that the model does not know leaves its category row without a caption and
        // adds no elements under it.
        if(obj == null)
          continue;

        ds.PutValue(ds.Count - 1, "Element", Tr.TranslateMM(obj.Caption));

        for (int j = 0; j < dsElements.Count; j++)
        {
          // Scans every element for each class name, so the work grows with the number of classes
          // times the number of elements.
          if (coStr[i] == dsElements.GetString(j, "<ClassName>"))
          {
            AlfaDataSetRow subrow1 = row.CreateSubRow();

            subrow1.Reference = dsElements[j].Reference;
            subrow1[ds.GetColIndex("Element")].Set(dsElements.GetString(j, "Name"));

            AlfaIntArray ia = (AlfaIntArray)htArchs[dsElements[j].Reference];

            if (ia != null)
            {
              // Collect all projects for this architecture element
              AlfaRefArray prjRefs = new();

              for (int k = 0; k < ia.Count; k++)
              {
                // Collects the project reference of each similarity row for this element.
                prjRefs.Adjoin(dsPrj[ia[k]].Reference);
              }

              // Iterate through all projects:
              for (int k = 0; k < prjRefs.Count; k++)
              {
                // ia is reused here for the project's rows; the element's row list is no longer
                // needed once prjRefs holds its projects.
                ia = (AlfaIntArray)htPrj[prjRefs[k].ToString()];
                
                if (ia != null)
                {
                  AlfaDataSetRow subrow2 = subrow1.CreateSubRow();

                  subrow2.Reference = prjRefs[k];
                  int ind = ia[0];
                  
                  subrow2[ds.GetColIndex("Project")].Set(dsPrj.GetString(ind, "Project.Name"));
                  subrow2[ds.GetColIndex("Status")].Set(dsPrj.GetValue(ind, "Project.Status"));
                  subrow2[ds.GetColIndex("StartDate")].Set(dsPrj.GetDate(ind, "Project.StartDate"));
                  subrow2[ds.GetColIndex("EndDate")].Set(dsPrj.GetDate(ind, "Project.EndDate"));

                  string key = dsPrj.GetString(ind, "Project.Stereotype");
                  key = mngr.GetStereotypeCaption(key);

                  subrow2[ds.GetColIndex("Stereotype")].Set(key);
                }
              }
            }
          }
        }
      }
      
      // TreeLevel 3 matches the category, element and project levels.
      ds.Info.TreeLevel = 3;

      anObject.DataSet = ds;
    }

    /// <summary>
    /// Loads class name, name, version and level ID for the given element references and builds
    /// each element's display name.
    /// </summary>
    private AlfaDataSet GetArchitectureElementsDataSet(AlfaRefArray refs)
    {
      // Removes duplicates in the caller's array itself, so each element is filled only once.
      refs.RemoveDuplications();

      AlfaDataSet ds = Cntx.CreateDataSet();

      ds.AddColumn("<ClassName>", AlfaValueType.String, true);
      ds.AddColumn("Name", AlfaValueType.String, true);
      ds.AddColumn("Version", AlfaValueType.String, false);
      ds.AddColumn("LevelID", AlfaValueType.String, false);

      Cntx.FillDataSet(ds, refs);

      for (int i = 0; i < ds.Count; i++)
      {
        ds.GetString(i, "<ClassName>");

        string str = ds.GetString(i, "Name");
        string ver = ds.GetString(i, "Version");

        // A version is appended, otherwise a level ID is prepended; e.g. name "CRM" with version
        // "2" becomes "CRM 2", and with no version but level ID "L3" becomes "L3 CRM".
        if (ver != "")
        {
          str = str + " " + ver;
          ds.PutValue(i, "Name", str);
        }
        else
        {
          ver = ds.GetString(i, "LevelID");

          if (ver != "")
          {
            str = ver + " " + str;
            ds.PutValue(i, "Name", str);
          }
        }
      }

      // Version and LevelID are only needed to build the name and are dropped before sorting.
      ds.RemoveColumns("Version,LevelID");

      ds.Sort();

      return ds;
    }

    /// <summary>
    /// Returns the elements of dsElements whose reference is in refs, in dsElements' sorted order,
    /// labelled as name plus translated class caption, e.g. "CRM 2 (Application)"; elements whose
    /// class is not found are skipped.
    /// </summary>
    private AlfaRefImageArray GetAEImages(AlfaDataSet dsElements, AlfaRefArray refs)
    {
      AlfaRefImageArray ria = new();

      for (int i = 0; i < dsElements.Count; i++)
      {
        if (refs.Contains(dsElements[i].Reference))
        {
          AlfaClass obj = Cntx.ModelSource.FindClassByName(dsElements.GetString(i, "<ClassName>"));

          if(obj == null)
            continue;
          
          string str = dsElements.GetString(i, "Name") + " (" + Tr.TranslateMM(obj.Caption) + ")";

          ria.Add(new AlfaRefImage(dsElements[i].Reference, str));
        }
      }

      return ria;
    }


  }
}
