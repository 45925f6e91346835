/*
 * Builds the skill-request data set behind a capacity Gantt view for a set of organization units,
 * overriding the base class's request lookup. Two queries run: one reaches the project through a
 * resource plan, the other takes requests directly and treats their requestor as the project. The
 * direct rows are given project captions and stereotypes from reference images, then appended to
 * the plan rows. The combined set has its type values translated, is grouped organization → skill
 * → project → request, and gets its columns merged for display. It returns null, possibly with a
 * caption-bar message or an error state, when there is nothing to show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class ORG_ResourcePlanSkillCapacity : ORG_RequestedSkillCapacity
  {
    public ORG_ResourcePlanSkillCapacity()
    {
    
    }

    protected override AlfaDataSet GetSkillRequests(AlfaPresentationGanttDiagram anObject,AlfaRefArray orgRefs)
    {
      try
      {
        // Cleared first so that a message from an earlier call does not stay on the diagram when
        // data is found this time.
        anObject.CaptionBarString = "";

        // With no organization refs no query runs; the caption stays empty and the caller gets
        // null.
        if (orgRefs.Count == 0)
          return null;

        AlfaDataSet dsReq = null;
        AlfaSql sql = null;

        // Ordering by organization, skill and project keeps rows in the order the grouping steps
        // below expect.
        sql = new AlfaSql("OrgaUnit", "OrgaUnit.REFSTR,OrgaUnit.Name,OrgaUnit.Stereotype,Skill.REFSTR,Skill.Name,SkillRequest.REFSTR,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Type,SkillRequest.Count,SkillRequest.CapacityPlanned,Project.REFSTR,Project.Name,Project.Stereotype,Project.Status", "OrgaUnit.Name,OrgaUnit.REFSTR,Skill.Name,Skill.REFSTR,Project.Name,Project.REFSTR");
        // SkillRequest.Project holds a resource plan here, and the project is reached through
        // ResourcePlan.Project. The inner joins drop requests that do not have that chain.
        sql.Join = "INNERJOIN SkillRequest ON SkillRequest.Organization = OrgaUnit.REFSTR\r\nINNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR\r\nINNERJOIN ResourcePlan ON ResourcePlan.REFSTR = SkillRequest.Project\r\nINNERJOIN Project ON Project.REFSTR = ResourcePlan.Project";
        sql.Where = GetWhereStatement(true,orgRefs);
        dsReq = Cntx.GetDataSet(sql);

        sql = new AlfaSql("OrgaUnit", "OrgaUnit.REFSTR,OrgaUnit.Name,OrgaUnit.Stereotype,Skill.REFSTR,Skill.Name,SkillRequest.REFSTR,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Type,SkillRequest.Count,SkillRequest.CapacityPlanned,SkillRequest.Requestor", "OrgaUnit.Name,OrgaUnit.REFSTR,Skill.Name,Skill.REFSTR,SkillRequest.Requestor");
        sql.Join = "INNERJOIN SkillRequest ON SkillRequest.Organization = OrgaUnit.REFSTR\r\nINNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR";
        // The same where builder as the first query, called with false for the direct requests.
        sql.Where = GetWhereStatement(false, orgRefs);
        AlfaDataSet dsDir = Cntx.GetDataSet(sql);
        // When the direct query is empty, dsReq keeps the plan result unchanged, which may itself
        // be null or empty.
        if (AlfaDataSet.IsNullOrEmpty(dsDir) == false)
        {
          // The requestor is renamed to take the project's place, so both data sets share column
          // names for AddDataSet and the Project grouping. The three project columns it lacks are
          // added empty.
          dsDir.RenameColumn("SkillRequest.Requestor", "Project.REFSTR");
          dsDir.AddColumn("Project.Name", AlfaValueType.String, false);
          dsDir.AddColumn("Project.Stereotype", AlfaValueType.String, false);
          dsDir.AddColumn("Project.Status", AlfaValueType.String, false);

          RefHashArray projects = new RefHashArray(dsDir.GetColumnRefArray("Project.REFSTR"));
          AlfaDataSet dsProj = Cntx.ModelSource.GetRefImagesDataSet(projects.RefArray, " ");// Hack for instances with empty name

          // Project refs go to background query, no need to know the stereotype and class
          Dictionary <AlfaReference, Tuple<string, string>> hash = new Dictionary <AlfaReference, Tuple<string, string>>();
          // Maps each project reference to its caption (column 0 of the image row) and its
          // stereotype name.
          for (int i = 0; i < dsProj.Count; i++)
          {
            AlfaReference rf = dsProj[i].Reference;
            string caption = dsProj[i].GetString(0, true);

            // Find the stereotype name, needed for dynamic stereotypes.
            string stereotype = "";
            // If the class id is not found, the stereotype stays empty.
            AlfaClass role = Cntx.FindClassById(rf.ClassId);
            if (role != null)
            {
              stereotype = role.GetStereotypeName(dsProj[i].Stereotype);
            }
            // The indexer is used rather than Add, so a reference repeated in dsProj overwrites
            // its entry instead of throwing.
            hash[rf] = new Tuple <string, string>(caption, stereotype);
          }

          // Fill project captions and stereotypes
          int projRefCol = dsDir.GetColIndex("Project.REFSTR");
          int projCol = dsDir.GetColIndex("Project.Name");
          int typeCol = dsDir.GetColIndex("Project.Stereotype");
          // Rows whose project has no map entry, or whose value is empty, keep the empty columns
          // added above.
          for (int i = 0; i < dsDir.Count; i++)
          {
            AlfaReference prRef = dsDir[i].GetReference(projRefCol);
            Tuple <string, string> projectinfo = null; 
            if (hash.TryGetValue(prRef, out projectinfo))
            {
              if (string.IsNullOrEmpty(projectinfo.Item1) == false)
                dsDir[i][projCol].Set(projectinfo.Item1);
              if (string.IsNullOrEmpty(projectinfo.Item2) == false)
                dsDir[i][typeCol].Set(projectinfo.Item2);
            }
          }

          // The direct rows become the result if the plan query found nothing; otherwise they are
          // appended.
          if (AlfaDataSet.IsNullOrEmpty(dsReq))
            dsReq = dsDir;
          else
            dsReq.AddDataSet(dsDir, true);
        }

        // Nothing has been found.
        if (AlfaDataSet.IsNullOrEmpty(dsReq))
        {
          // Reached only when both queries came back empty.
          anObject.CaptionBarString = SolTr.Translate("No skill requests have been found for the approved projects or architecture artifacts.");
          return null;
        }

        // The types are defined as reference types with option set behaviour.
        // Some internal temporary names should be shown for the user instead.
        AlfaStrArray scTypes = SkillRequest.GetCapacityTypes();
        // The type column is rewritten by TranslateColumnContents using the capacity type list and
        // this hash from the model source.
        Hashtable tyhash = SkillRequest.CreateCapacityTypeHash(Cntx.ModelSource);
        dsReq.TranslateColumnContents(dsReq.GetColIndex("SkillRequest.Type"), scTypes, tyhash);

        // Rearange for gantt
        dsReq.GroupByEx("OrgaUnit.REFSTR", "Skill.REFSTR", "OrgaUnit", 0);
        dsReq.GroupByEx("Skill.REFSTR", "Project.REFSTR", "Skill", 1);
        dsReq.GroupByEx("Project.REFSTR", "SkillRequest.REFSTR", "Project", 2);

        // After the rows are expanded, the name columns of each level are merged into one Name
        // column. The last join uses a space separator, so request type and count are appended to
        // the label.
        dsReq.RenameColumn("OrgaUnit.Name", "Name");
        dsReq.ExpandAllRows();
        dsReq.JoinColumns("Name,Skill.Name", "Name");
        dsReq.JoinColumns("Name,Project.Name", "Name");
        dsReq.JoinColumns("Name,SkillRequest.Type,SkillRequest.Count", "Name", " ");

        dsReq.RenameColumn("OrgaUnit.Stereotype", "Stereotype");
        // Project stereotypes are merged into the same Stereotype column, so project rows can
        // carry their own stereotype.
        dsReq.JoinColumns("Stereotype,Project.Stereotype", "Stereotype");

        return dsReq;
      }
      catch (Exception ex)
      {
        // Any failure is recorded on the diagram's error state, and null is returned as in the
        // no-data cases.
        anObject.ErrorState.Set(ex, AppError.Error);
        return null;
      }
    }
  }
}
