/*
 * Finds projects similar to a given project. GetSimilarityDataSet takes the project's architecture
 * elements, optionally narrowed to the classes named in the similarity set, and queries other
 * projects linked to those elements. If the set names demand-based similarity, it also queries
 * projects assigned to demands similar to the project's own demands. The results are merged into
 * one dataset with one row per matching project-architecture link, limited to the user's mandates
 * and to the given statuses. The project itself, or its structure, is left out. A ProjectManager
 * is created on first use unless one is supplied.
 */
using QuanoLix;
using AlfaCore;
using System;
namespace ITPlanSolution
{
  public class ProjectSimilarityHelper
  {
    private IAlfaContext cntx;

    private ProjectManager pm;

    /// <summary>
    /// When true (the default), all children of the project's structure are excluded from the
    /// results; when false, only the project itself is excluded.
    /// </summary>
    private bool bExcludeSubProjects = true;

    public IAlfaContext Cntx
    {
      get
      {
        return this.cntx;
      }
    }

    public ProjectManager ProjectManager
    {
      get
      {
        return this.pm;
      }
      set
      {
        this.pm = value;
      }
    }

    public bool ExcludeSubProjects
    {
      get
      {
        return this.bExcludeSubProjects;
      }
      set
      {
        this.bExcludeSubProjects = value;
      }
    }

    public ProjectSimilarityHelper(IAlfaContext aCntx)
    {
      this.cntx = aCntx;
    }

    public AlfaDataSet GetSimilarityDataSet(AlfaReference aPrjRef, string aSet, AlfaStrArray statuses)
    {
      // A ProjectManager is built and initialised only when none was supplied through the
      // property.
      if (this.pm == null)
      {
        this.pm = new ProjectManager(this.cntx);
        this.pm.Init();
      }
      AlfaSql solSql = null;
      AlfaRefArray architectureElements = ProjectManager.GetArchitectureElements(this.Cntx, aPrjRef);
      AlfaRefArray similarDemands = new AlfaRefArray();
      // An empty set applies no class filter: all architecture elements are kept and no demand
      // search is done.
      if (aSet != "")
      {
        AlfaStrArray similarities = new AlfaStrArray();
        similarities.SetFromText(aSet);
        if (similarities.Contains("Affected Architecture Based On Demands"))
        {
          similarDemands = this.GetSimilarDemands(aPrjRef);
        }
        AlfaStrArray similarityClasses = this.GetSimiliratyClasses(similarities);
        // Elements whose class is not named in the set are removed. Iterating backwards keeps
        // RemoveAt from skipping items.
        for (int i = architectureElements.Count - 1; i >= 0; i--)
        {
          AlfaReference item = architectureElements[i];
          if (similarityClasses.IndexOf(this.Cntx.GetClassName(item)) == -1)
          {
            architectureElements.RemoveAt(i);
          }
        }
      }
      AlfaRefArray excludedProjects = new AlfaRefArray();
      if (this.bExcludeSubProjects)
      {
        excludedProjects = this.pm.GetProjectStructure(aPrjRef).GetAllChildren().GetReferences();
      }
      else
      {
        excludedProjects.Add(aPrjRef);
      }
      AlfaDataSet dataSet = null;
      // With no elements left, the architecture query is skipped and dataSet stays null.
      if (architectureElements.Count > 0)
      {
        solSql = new AlfaSql("Project", "ProjectArch.Object,Project.REFSTR,Project.Name,Project.Stereotype,Project.Status,Project.StartDate,Project.EndDate");
        solSql.Join = "INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR";
        // The condition is built in prefix form, "(AND cond cond ...)", and closed after the
        // optional status filter.
        solSql.Where = "(AND ";
        solSql.Where = string.Concat(solSql.Where, " ProjectArch.Object CONTAINSOR '", architectureElements.ToCommaString(), "'");
        // Rows with Type "Scenario", as PRJ_Scenarios creates them, are left out.
        solSql.Where = string.Concat(solSql.Where, " Project.Type = 'Project'");
        for (int j = 0; j < excludedProjects.Count; j++)
        {
          // Each excluded project adds its own NOT LIKE condition.
          solSql.Where = string.Concat(solSql.Where, " Project.REFSTR NOT LIKE '", excludedProjects[j], "' ");
        }
        if (statuses.Count > 0)
        {
          // An empty status list adds no status condition.
          solSql.Where = string.Concat(solSql.Where, " Project.Status IN ", statuses.ToString_NativeSql());
        }
        solSql.Where += ")";
        solSql.Mandates = this.Cntx.UserMandateMask;
        dataSet = this.Cntx.GetDataSet(solSql);
      }
      if (similarDemands.Count > 0)
      {
        solSql = new AlfaSql("Project", "ProjectArch.Object,Project.REFSTR,Project.Name,Project.Stereotype,Project.Status,Project.StartDate,Project.EndDate")
        {
          Join = "INNERJOIN Demand ON Demand.AssignedToProject = Project.REFSTR "
        };
        solSql.Join += " INNERJOIN ProjectArch ON ProjectArch.Project = Project.REFSTR ";
        solSql.Where = "(AND ";
        solSql.Where = string.Concat(solSql.Where, " Demand.REFSTR CONTAINSOR '", similarDemands.ToCommaString(), "'");
        for (int k = 0; k < excludedProjects.Count; k++)
        {
          solSql.Where = string.Concat(solSql.Where, " Project.REFSTR NOT LIKE '", excludedProjects[k], "' ");
        }
        if (statuses.Count > 0)
        {
          solSql.Where = string.Concat(solSql.Where, " Project.Status IN ", statuses.ToString_NativeSql());
        }
        solSql.Where += ")";
        solSql.Mandates = this.Cntx.UserMandateMask;
        AlfaDataSet demandDataSet = this.Cntx.GetDataSet(solSql);
        // When both queries ran, the demand rows are appended to the architecture rows.
        if (dataSet != null)
        {
          dataSet.AddDataSet(demandDataSet, true);
        }
        else
        {
          dataSet = demandDataSet;
        }
      }
      // Null when neither query ran; the callers check for this with IsNullOrEmpty.
      if (dataSet == null)
      {
        return null;
      }
      // Column info exposes only the project name and the project status.
      dataSet.Info = new AlfaDataSetInfo();
      dataSet.Info.CreateColInfo(SolTr.Translate("Project"), dataSet.GetColIndex("Project.Name"));
      dataSet.Info.CreateColInfo(SolTr.Translate("Project Status"), dataSet.GetColIndex("Project.Status"));
      return dataSet;
    }

    /// <summary>
    /// Collects the project's own demands, together with each demand that DemandArch links to any
    /// architecture element of those demands.
    /// </summary>
    protected AlfaRefArray GetSimilarDemands(AlfaReference aPrjRef)
    {
      AlfaSql sql = new AlfaSql("Demand", "", "");
      sql.Where = string.Concat("AssignedToProject CONTAINS '", aPrjRef?.ToString(), "'");
      sql.Mandates = this.Cntx.UserMandateMask;
      AlfaDataSet dataSet = this.Cntx.GetDataSet(sql);
      AlfaRefArray demands = dataSet.GetRowsReferences();
      AlfaRefArray similarDemands = new AlfaRefArray();
      for (int i = 0; i < demands.Count; i++)
      {
        AlfaReference demandRef = demands[i];
        AlfaRefArray architectureElements = DemandManager.GetArchitectureElements(this.Cntx, demandRef);
        if (architectureElements.Count > 0)
        {
          sql = new AlfaSql("DemandArch", "Demand", "");
          sql.Where = " Object ContainsOR " + architectureElements.ToSqlString();
          dataSet = this.Cntx.GetDataSet(sql);
          if (dataSet != null && dataSet.Count > 0)
          {
            similarDemands.Adjoin(dataSet.GetColumnRefArray("Demand"));
          }
        }
        // Each of the project's own demands is added, even when it has no architecture elements.
        similarDemands.Adjoin(demandRef);
      }
      return similarDemands;
    }

    /// <summary>
    /// Turns the similarity set into class names by dropping the two keywords and any empty
    /// entries. Example: "Affected Architecture,X" gives just "X".
    /// </summary>
    public AlfaStrArray GetSimiliratyClasses(AlfaStrArray aSet)
    {
      AlfaStrArray classes = new AlfaStrArray();
      for (int i = 0; i < aSet.Count; i++)
      {
        string item = aSet[i];
        if (item == "Affected Architecture Based On Demands" || item == "Affected Architecture")
        {
          item = "";
        }
        if (item != "")
        {
          classes.Add(item);
        }
      }
      return classes;
    }
  }
}
