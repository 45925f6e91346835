/*
 * Shows the skill requests of the base organization as a Gantt diagram. Timeline settings and
 * project status and stereotype filters come from the context reference. Rows with no count,
 * missing dates, or no overlap with the view window are dropped. CreateGantt then builds skill
 * rows, project rows under them and one row per request, colors items by skill, and adds a legend
 * of skill colors plus milestone legend groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Drawing;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class ORG_SkillRequestGantt : ObjectsTimeSchedule
  {
    public ORG_SkillRequestGantt()
    {
      
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationGanttDiagram anObject)
    {
      try
      {
        // Cleared so that an earlier no-data message does not remain.
        anObject.CaptionBarString = "";

        // Reading timeline properties from the jobscreens project.
        string sTimestep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
        DateTime viewstartDate = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
        DateTime viewendDate = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");

        AlfaStrArray statusList = AlfaStrArray.FromText( Cntx.GetStrValue(anObject.ContextReference, "ProjectStatuses"));
        AlfaStrArray stereotypeList = AlfaStrArray.FromText(Cntx.GetStrValue(anObject.ContextReference, "ProjectStereotypes"));
        // With either filter list empty, the method returns before the diagram is reset and
        // without any message.
        if (stereotypeList.Count == 0 || statusList.Count == 0)
          return;

        ReadGanttContext(anObject);

        SetGanttButtonState(anObject);
        // The diagram is cleared before the query, so an empty result leaves no old Gantt on
        // screen.
        anObject.GanttDiagram = null;

        


        // Read in skill requests
        AlfaReference org = anObject.BaseReference;
        // The results are sorted by skill name then project name. CreateGantt depends on this,
        // because it starts a new project row whenever the project differs from the previous
        // matching row.
        AlfaSql sql = new AlfaSql("Skill", "Project.REFSTR,Project.Name,Project.Number,Project.Stereotype,Project.Status,Skill.Name,SkillRequest.REFSTR,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Count,SkillRequest.Organization", "Skill.Name,Project.Name");
        sql.Join = "INNERJOIN SkillRequest ON SkillRequest.Skill = Skill.REFSTR\r\nINNERJOIN Project ON SkillRequest.Project = Project.REFSTR";
        // The where clause is an "(AND" group of tab-separated conditions, closed below.
        sql.Where = "(AND ";

        // MODDERS TIP: replace OrgaUnit.REFSTR. with a <CLASSNAME>.REFSTR. if you are creating your own manager to select skills from.
        sql.Where = sql.Where + "\tSkillRequest.Organization Contains '" + org + "'";
        // MODDERS TIP: replace Project.State with your own project state
        sql.Where = sql.Where + "\tProject.Stereotype ContainsOR '" + stereotypeList.ToCommaString() + "'";
        // ContainsOR takes the comma list, so matching any listed status is enough.
        sql.Where = sql.Where + "\tProject.Status ContainsOR '" + statusList.ToCommaString() + "'";
        sql.Where += ")";

        AlfaDataSet ds = Cntx.GetDataSet(sql);
        if(ds.Count == 0)
        {
          anObject.CaptionBarString = SolTr.Translate("No skill requests have been found for the selected organization.");
          return;
        }

        // The loop runs backwards so that RemoveAt does not shift rows not yet visited.
        for (int i = ds.Count - 1; i >= 0; --i)
        {
          string stereotype = ds.GetString(i, "Project.Stereotype");
          double requestCount = ds.GetReal(i, "SkillRequest.Count");
          DateTime start = ds.GetDate(i, "SkillRequest.StartDate");
          DateTime end = ds.GetDate(i, "SkillRequest.EndDate");

          // A count of zero or double.MinValue gives nothing to draw.
          if (requestCount == 0 || requestCount == double.MinValue)
          {            
            ds.Rows.RemoveAt(i);
          }
          else if (start == DateTime.MinValue || end == DateTime.MinValue)
          {
            // A request missing either date cannot be placed on the timeline.
            ds.Rows.RemoveAt(i);
          }
          else if (viewstartDate != DateTime.MinValue && end <= viewstartDate)
          {
            // A request that ends on or before the view start lies wholly before the window. This
            // check only applies when a view start is set.
            ds.Rows.RemoveAt(i);
          }
          else if (viewendDate != DateTime.MinValue && start >= viewendDate)
          {
            // The same applies at the other end: a request starting on or after the view end is
            // dropped.
            ds.Rows.RemoveAt(i);
          }
        }

        if (ds.Count == 0)
        {
          // This differs from the earlier message: requests existed, but none survived the
          // filtering.
          anObject.CaptionBarString = SolTr.Translate("No skill requests have been found for the approved projects.");  
          return;
        }

        // The translated caption and the step setting from the context are passed on to build the
        // diagram.
        CreateGantt(anObject, SolTr.Translate("Skill Request"), sTimestep, ds);
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
    /// <summary>
    /// Expects dsReq sorted by skill, then project. Each distinct skill causes a scan of every row,
    /// so the work is skills × rows.
    /// </summary>
    protected void CreateGantt(AlfaPresentationGanttDiagram anObject, string aCaption, string aStep, AlfaDataSet dsReq)
    {
      try
      {
        anObject.GanttDiagram = null;

        SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, aCaption, aStep);

        // Fetch skill names
        AlfaStrArray skills = dsReq.GetColumnStrArray("Skill.Name", false);
        // Raw (unformatted) names are compared in the loop below; the formatted caption is only
        // used for the legend.
        skills.RemoveDuplications();
        AlfaRefImage rim = null;

        // GetBackground colors of the requests, grouping by them seems reasonable.
        SkillManager mngr = new SkillManager(Cntx);
        // Colors must be initialized before GetSkillBackColor is called below.
        mngr.InitColors();
        Dictionary<string, Color> skillList = new Dictionary<string, Color>();  // List of skills to build legend

        for (int capa = 0; capa < skills.Count; capa++)
        {
          string sk = skills[capa];

          // Both rows are reset per skill, so the project rows of one skill never attach under
          // another skill.
          AlfaGanttDiagramRow capaRow = null;
          AlfaGanttDiagramRow projRow = null;
          for (int i = 0; i < dsReq.Count; i++)
          {
            string skillName = dsReq.GetString(i, "Skill.Name", false);

            if (skillName.Equals(sk))
            {
              string skillCaption = dsReq.GetString(i, "Skill.Name");

              // The skill row is created by the first matching data row and takes that data row's
              // reference.
              if (capaRow == null)
              {
                rim = new AlfaRefImage(dsReq[i].Reference, skillName);
                capaRow = anObject.GanttDiagram.CreateRow(rim);
                objectColors.SetGanttRowStyle(capaRow, rim.Reference);
              }

              AlfaReference projRef = dsReq.GetReference(i, "Project.REFSTR");
              // Existing project row check
              if (projRow == null || projRow.RefImage.Reference.Equals(projRef) == false)
              {
                string projName = dsReq.GetString(i, "Project.Name");
                rim = new AlfaRefImage(projRef, projName);
                projRow = capaRow.CreateRow(rim);
                objectColors.SetGanttRowStyle(projRow, rim.Reference);
              }

              // New project row to Gantt diagram and require items
              AlfaReference redRef = dsReq.GetReference(i, "SkillRequest.REFSTR");
              DateTime start = dsReq.GetDate(i, "SkillRequest.StartDate");
              DateTime end = dsReq.GetDate(i, "SkillRequest.EndDate");

              double c = dsReq.GetReal(i, "SkillRequest.Count");

              // Each request gets its own row, labeled with its count to one decimal; for example
              // 2 shows as "2.0", with a culture-dependent separator.
              rim = new AlfaRefImage(redRef, c.ToString("F1"));
              AlfaGanttDiagramRow iRow = projRow.CreateRow(rim);
              objectColors.SetGanttRowStyle(iRow, rim.Reference);

              rim = new AlfaRefImage(redRef, "");
              // The bar itself has an empty caption and spans the request's start to end.
              AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, rim, start, end);
              item.Color = mngr.GetSkillBackColor(Cntx,sk);

              // The first color seen for each skill caption is kept for the legend.
              if (skillList.ContainsKey(skillCaption) == false)
                skillList.Add(skillCaption, item.Color);

              iRow.Items.Add(item);
            }
          }
        }

        
        // Called after all items exist so that the diagram bounds cover them.
        AdjustDiagramBeginEnd(anObject);

        if (bShowEnterpriseMilestones)
          CreateEnterpriseMilestones(anObject);

        // Color legend

        // MODDERS TIP: copy this legend creation code for other needs
        AlfaPOLegend legend = anObject.CreateLegend();
        AlfaPOLegendGroup gr = legend.CreateGroup();
        // The array is sized by distinct skill captions, so every slot receives a key.
        string[] skillcaps = new string[skillList.Count];
        skillList.Keys.CopyTo(skillcaps, 0);

        for (int i = 0; i < skillcaps.Length; i++)
        {
          string skCap = skillcaps[i];
          Color col;
          // Always succeeds, because the keys were copied from the same dictionary.
          if (skillList.TryGetValue(skCap, out col))
          {
            gr.CreateRectangle(skCap, col);
          }          
        }

        // Milestone entries are added to the legend after the skill colors.
        CreateMilestoneLegendGroup(legend);
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
