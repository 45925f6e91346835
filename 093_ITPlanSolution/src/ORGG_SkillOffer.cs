/*
 * Builds a Gantt chart of skill offers, grouped by organization and then by skill, and handles the
 * edit, create and clear actions on it. OnGetData reads the organizations and the date range from
 * the context and widens the range to whole months. It then loads the matching SkillOffer records
 * with their skill names and hands them to CreateSkillOfferRows, which nests skill rows under
 * organization rows. The month-aligned range is kept in the start and end fields, which the action
 * handlers later read to fill editor globals, prefill new offers and bound deletions. A new offer
 * is created through OnDuplicateInstance and edited; OnAfterEdit then splits it into one record
 * per month, which replace it.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Drawing;
using System.Linq;

namespace ITPlanSolution
{
  /*
  * Presentation object handler for the organization skill offer Gantt diagram
  */
  [AlfaClass("PresentationObjectHandler")]
  public class ORGG_SkillOffer : ObjectsTimeSchedule
  {
    /// <summary>
    /// Range of the diagram as last set by OnGetData. After a passing validation it runs from the
    /// first day of the start month to the last day of the end month. The action handlers use
    /// whatever values the last OnGetData call left, which is MinValue before any call.
    /// </summary>
    private DateTime start = DateTime.MinValue;
    private DateTime end = DateTime.MinValue;

    /// <summary>
    /// Constructor.
    /// </summary>
    public ORGG_SkillOffer()
    {
    }

    /// <summary>
    /// Handler for method OnGetData.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationGanttDiagram anObject)
    {
      try
      {
        base.ReadGanttContext(anObject);
        base.SetGanttButtonState(anObject);
        // The diagram is cleared before the checks below, so each early return leaves no diagram
        // instead of the previous one.
        anObject.GanttDiagram = null;
        // Orgs
        AlfaRefArray orgaRefs = (AlfaRefArray)Cntx.GetRefArrayValue(anObject.BaseReference, "Organizations");
        if (orgaRefs.Count == 0)
        {
          // With no organizations the diagram stays null and no caption is set.
          return;
        }
        // Organizations sorted by name; this order becomes the order of the top-level rows.
        AlfaDataSet dsOrga = Cntx.GetDataSet(orgaRefs, "Name", "Name");
        // Timestep
        string aStep = Cntx.GetStrValue(anObject.ContextReference, "TimeStep");
        // Start, end
        start = Cntx.GetDateTimeValue(anObject.ContextReference, "StartDate");
        end = Cntx.GetDateTimeValue(anObject.ContextReference, "EndDate");
        // Validation
        if (start == DateTime.MinValue || end == DateTime.MinValue || end <= start)
        {
          // A missing date, or an end not after the start, shows an error caption and disables the
          // offer editing button instead of drawing.
          anObject.CaptionBarString = SolTr.Translate("Start and end dates must be defined");
          anObject.CaptionBarType = CaptionBarType.Error;
          anObject.EnableButton("EditOffer",false);
          return;
        }
        // Skills
        start = new DateTime(start.Year, start.Month, 1);
        // Together with the line above, this widens the range to whole months: a start on the 15th
        // moves back to the 1st, and an end in a 30-day month moves to day 30.
        end = new DateTime(end.Year, end.Month, DateTime.DaysInMonth(end.Year, end.Month));
        AlfaSql sqlSkillOffer = new AlfaSql("SkillOffer", "Skill.Name,SkillOffer.Count,SkillOffer.StartDate,SkillOffer.EndDate,SkillOffer.Organization,SkillOffer.Skill", "Skill.Name");
        sqlSkillOffer.Join = "INNERJOIN Skill ON SkillOffer.Skill = Skill.RefStr";
        // Loads only offers of the listed organizations whose start and end both lie inside the
        // month-aligned range, so an offer that crosses either boundary is not loaded.
        sqlSkillOffer.Where = "(AND SkillOffer.Organization CONTAINSOR '" + orgaRefs.ToCommaString() + "' SkillOffer.StartDate >= " + AlfaSql.GetDateSql(start, Cntx.ModelSource.DatabaseDriver) + " SkillOffer.StartDate <= " + AlfaSql.GetDateSql(end, Cntx.ModelSource.DatabaseDriver) + " SkillOffer.EndDate >= " + AlfaSql.GetDateSql(start, Cntx.ModelSource.DatabaseDriver) + " SkillOffer.EndDate <= " + AlfaSql.GetDateSql(end, Cntx.ModelSource.DatabaseDriver) + ")";
        AlfaDataSet dsSkillOffer = base.Cntx.GetDataSet(sqlSkillOffer);
        // Set start and end dates for the data set dates not fitting in the range
        SetDataSetStartEnd(dsSkillOffer, "SkillOffer.StartDate", "SkillOffer.EndDate", start, end);
        // Skill
        AlfaSql sqlSK = new AlfaSql("Skill", "Name", "Name");
        // All skills, sorted by name, set the order of the skill subrows under each organization;
        // a skill without offers produces no subrow.
        AlfaDataSet dsSkill = base.Cntx.GetDataSet(sqlSK);
        string aTitle = SolTr.Translate("Organization Skill Offer");
        anObject.GanttDiagram = null;
        // The default diagram must exist before CreateSkillOfferRows, which adds its rows to
        // anObject.GanttDiagram.
        SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, aTitle, aStep, PrideRen.AlfaGanttStyle.DetailedGantt);
        CreateSkillOfferRows(anObject, dsOrga, dsSkill, dsSkillOffer, aStep, start, end);
        // Begin and End are set to the month-aligned range, not to the dates typed in the context.
        anObject.GanttDiagram.Begin = start;
        anObject.GanttDiagram.End = end;
        // Enterprise milestones
        if (bShowEnterpriseMilestones)
        {
          CreateEnterpriseMilestones(anObject);
        }
        // Create the legend
        CreateGanttLegend(anObject);
        
      }
      catch (Exception exc)
      {
        // Any exception is reported through the error state instead of propagating.
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }

    // Set start and end dates for the data set dates not fitting in the range
    private void SetDataSetStartEnd(AlfaDataSet ds, string aStartProp, string anEndProp, DateTime aStart1, DateTime anEnd1)
    {
      // Clamps each record in place: a start before aStart1 becomes aStart1 and an end after
      // anEnd1 becomes anEnd1, so no bar reaches past the diagram range. Records are changed,
      // never removed.
      for (int i = ds.Count - 1; i >= 0; i--)
      {
        // Set start
        if (ds.GetDate(i, aStartProp) < aStart1)
        {
          ds.PutValue(i, aStartProp, aStart1);
        }
        // Set end
        if (ds.GetDate(i, anEndProp) > anEnd1)
        {
          ds.PutValue(i, anEndProp, anEnd1);
        }
      }
    }

    /// <summary>
    /// Builds one row per organization and, under it, one subrow for each skill that has offers for
    /// that organization, with each offer shown as a blue bar captioned with its count. A first
    /// pass groups the offer record indices by organization and skill, so the nested loops below
    /// look up each pair once instead of scanning all offers.
    /// </summary>
    private void CreateSkillOfferRows(AlfaPresentationGanttDiagram anObject, AlfaDataSet dsOrga, 
      AlfaDataSet dsSkill, AlfaDataSet dsSkillOffer, string aStep, DateTime aStart1, DateTime anEnd1)
    {
      // Create a list for the data
      System.Collections.Hashtable lst = new System.Collections.Hashtable();
      // Fill the list
      for (int i = 0; i < dsSkillOffer.Count; i++)
      {
        AlfaReference org = dsSkillOffer.GetReference(i, "SkillOffer.Organization");
        AlfaReference sk = dsSkillOffer.GetReference(i, "SkillOffer.Skill");
        // The key joins the organization and skill references, and the same text is rebuilt from
        // dsOrga and dsSkill below. For example, offers at indexes 0 and 3 with the same
        // organization and skill end up in one list, [0, 3], and so become two bars on one subrow.
        String key = org + "_" + sk;
        AlfaIntArray ais = (AlfaIntArray)lst[key];
        // Create the array if doesn't exist already
        if (ais == null)
        {
          ais = new AlfaIntArray();
          lst.Add(key, ais);
        }
        // Add the index into the array
        ais.Add(i);
      }
      // Create the rows and items for the diagram
      for (int i = 0; i < dsOrga.Count; i++)
      {
        AlfaRefImage rimg1 = dsOrga.GetRefImage(i, "Name", "");
        AlfaGanttDiagramRow row = anObject.GanttDiagram.CreateRow(rimg1);
        objectColors.SetGanttRowStyle(row, rimg1.Reference);
        for (int j = 0; j < dsSkill.Count; j++)
        {
          String key = dsOrga[i].Reference + "_" + dsSkill[j].Reference;
          AlfaIntArray ais = (AlfaIntArray)lst[key];
          // A pair with no offers gets no subrow, so an organization without offers shows as a row
          // with nothing under it.
          if (ais != null)
          {
            AlfaGanttDiagramRow subrow1 = row.CreateRow(dsSkill.GetRefImage(j, "Name", ""));
            subrow1.Color = Color.White;
            objectColors.SetGanttRowStyle(subrow1, subrow1.RefImage.Reference);
            for (int k = 0; k < ais.Count; k++)
            {
              int index = ais[k];
              // Bar dates come from the data set as already clamped by SetDataSetStartEnd.
              AlfaGanttItem itm = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, dsSkillOffer.GetRefImage(index, "Skill.Name", ""),
                 dsSkillOffer.GetDate(index, "SkillOffer.StartDate"), dsSkillOffer.GetDate(index, "SkillOffer.EndDate"));
              itm.Row = subrow1;
              itm.BackColor = Color.Blue;
              itm.TextColor = Color.White;
              itm.Caption = dsSkillOffer.GetInt(index, "SkillOffer.Count").ToString();
              subrow1.Items.Add(itm);
            }
          }
        }
      }        
    }

    /// <summary>
    /// Handler for method OnDeleteInstance.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    /// <param name="anInfo">The OnExecuteAction info</param>
    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public void OnDeleteInstance(AlfaPresentationGanttDiagram anObject, AlfaActionInfo anInfo)
    {
    }

    /// <summary>
    /// Handler for method OnBeforeEdit.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    /// <param name="anInfo">The AlfaExecuteInfo of the action</param>
    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public void OnBeforeEdit(AlfaPresentationGanttDiagram anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anObject.SelectedItem != null)
        {
          // The class of the edited reference tells which kind of element is selected. Each case
          // finds the owning organization, passes it with the current range to the editor through
          // Globals, and opens ORG_SkillOffer_Editor.
          switch (Cntx.GetClassName(anInfo.Reference))
          {
            case "OrgaUnit":
              // An organization row is selected, so the row itself holds the organization.
              QuanoLix.AlfaReference anOrgRef = ((AlfaGanttDiagramRow)anObject.SelectedItem).RefImage.Reference;
              anObject.Globals["SkillOffer_Start"] = start;
              anObject.Globals["SkillOffer_End"] = end;
              anObject.Globals["SkillOffer_OrgaUnit"] = anOrgRef;
              anInfo.View = "ORG_SkillOffer_Editor";
              break;
            case "Skill":
              // A skill subrow is selected, so its parent row is the organization. The edit
              // reference is switched to that organization so the editor opens on it rather than
              // on the skill.
              QuanoLix.AlfaReference anOrgRef1 = ((AlfaGanttDiagramRow)anObject.SelectedItem).Parent.RefImage.Reference;
              anObject.Globals["SkillOffer_Start"] = start;
              anObject.Globals["SkillOffer_End"] = end;
              anObject.Globals["SkillOffer_OrgaUnit"] = anOrgRef1;
              anInfo.Reference = anOrgRef1;
              anInfo.View = "ORG_SkillOffer_Editor";
              break;
            case "SkillOffer":
              // A bar is selected: its row is the skill subrow, and that row's parent is the
              // organization.
              QuanoLix.AlfaReference anOrgRef2 = (anObject.SelectedItem as AlfaGanttItem).Row.Parent.RefImage.Reference;
              anObject.Globals["SkillOffer_Start"] = start;
              anObject.Globals["SkillOffer_End"] = end;
              anObject.Globals["SkillOffer_OrgaUnit"] = anOrgRef2;
              anInfo.Reference = anOrgRef2;
              anInfo.View = "ORG_SkillOffer_Editor";
              break;
            default:
              // Other classes leave anInfo unchanged.
              break;
          }
        }
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }

    /// <summary>
    /// Handler for method OnDuplicateInstance.
    /// The source instance is the seleceted row in the gantt diagram.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    /// <param name="anInfo">The OnExecuteAction info</param>
    /// <param name="aSrcRef">The reference of the source instance if the action is copy</param>
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public void OnDuplicateInstance(AlfaPresentationGanttDiagram anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        if (anObject.IsRowSelected)
        {
          // The selected row is treated as a skill subrow whose parent row is the organization.
          AlfaGanttDiagramRow row = (AlfaGanttDiagramRow)anObject.SelectedItem;
          // Create skill offer
          if (anInfo.Name == "CreateSkillOffer")
          {
            QuanoLix.AlfaReference skillRef = row.RefImage.Reference;
            QuanoLix.AlfaReference orgRef = row.Parent.RefImage.Reference;
            // Data
            anInfo.Instance.PutValue("Skill", skillRef);
            anInfo.Instance.PutValue("Organization", orgRef);
            // Dates
            anInfo.Instance.PutValue("StartDate", start);
            anInfo.Instance.PutValue("EndDate", end);
            anObject.Globals["TmpSkill"] = true;
          }
        }
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }

    /// <summary>
    /// Handler for method OnAfterEdit.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    /// <param name="anInfo">The OnExecuteAction info</param>
    /// <param name="bRes">The result of the execution</param>
    [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
    public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
    {
      // When the edit did not succeed, nothing is written.
      if (!bRes)
      {
        return;
      }
      try
      {
        if (anInfo.Name == "CreateSkillOffer")
        {
          double cnt = base.Cntx.GetRealValue(anInfo.Instance, "Count");
          // A Count that was left unset reads as MinValue; then no records are replaced or
          // created.
          if (cnt == double.MinValue)
          {
            return;
          }
          QuanoLix.AlfaReference skillRef = base.Cntx.GetRefValue(anInfo.Instance, "Skill");
          QuanoLix.AlfaReference orgRef = base.Cntx.GetRefValue(anInfo.Instance, "Organization");
          DateTime sts = base.Cntx.GetDateTimeValue(anInfo.Instance, "StartDate");
          DateTime eds = base.Cntx.GetDateTimeValue(anInfo.Instance, "EndDate");
          // Like the diagram range, the edited dates are widened to whole months.
          sts = new DateTime(sts.Year, sts.Month, 1);
          eds = new DateTime(eds.Year, eds.Month, DateTime.DaysInMonth(eds.Year, eds.Month));
          // Dates outside the diagram range are pulled back to it: a start outside it becomes
          // start, and an end outside it becomes end.
          if (sts < start || sts > end)
          {
            sts = start;
          }
          if (eds > end || eds < start)
          {
            eds = end;
          }
          // Delete old from database
          AlfaDeleteSql aDelSql = new AlfaDeleteSql("SkillOffer");
          // Removes the existing offers of this skill and organization that lie fully inside the
          // new range, so the monthly records created below replace them instead of adding to
          // them.
          aDelSql.Where = "(AND Skill CONTAINS '" + skillRef + "' Organization CONTAINS '" + orgRef + "' StartDate >= " + AlfaCore.AlfaSql.GetDateSql(sts, Cntx.ModelSource.DatabaseDriver) + " EndDate <= " + AlfaCore.AlfaSql.GetDateSql(eds, Cntx.ModelSource.DatabaseDriver) + ")";
          base.Cntx.ModelSource.ExecuteCommandSqlDirect(aDelSql, true);
          // Create new ones to database
          base.Cntx.StartTransaction();
          // bRes is reused as the transaction outcome. It becomes true only after every step below
          // completes, so an exception passes false to EndTransaction.
          bRes = false;
          try
          {
            // Creates one record per month from sts up to eds, each with the same count and each
            // ending on the last day of its month. For example, with sts on 1 January and eds on
            // 31 March, the loop runs for January, February and March and stops at 1 April.
            for (DateTime i = sts; i < eds; i = i.AddMonths(1))
            {
              AlfaInstance inst = base.Cntx.CreateInstance("SkillOffer");
              inst.PutValue("Skill", skillRef);
              inst.PutValue("Organization", orgRef);
              inst.PutValue("StartDate", i);
              inst.PutValue("EndDate", i.AddMonths(1).AddDays(-1));
              inst.PutValue("Count", cnt);
            }
            // Instance created to be deleted
            base.Cntx.DeleteInstance(anInfo.Reference);
            bRes = true;
          }
          finally
          {
            base.Cntx.EndTransaction(bRes);
          }
        }
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }

    /// <summary>
    /// Handler for method OnExecuteAction.
    /// </summary>
    /// <param name="anObject">The instance of the presentation object</param>
    /// <param name="anInfo">The OnExecuteAction info</param>
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.Name == "ClearSkillOffer")
        {
          if (((AlfaPresentationGanttDiagram)anObject).IsRowSelected)
          {
            AlfaGanttDiagramRow row = (AlfaGanttDiagramRow)((AlfaPresentationGanttDiagram)anObject).SelectedItem;
            // For this action the reference is the skill, and the selected row's parent is the
            // organization.
            QuanoLix.AlfaReference skillRef = anInfo.Reference;
            QuanoLix.AlfaReference orgRef = row.Parent.RefImage.Reference;
            // Delete old from database
            AlfaDeleteSql aDelSql = new AlfaDeleteSql("SkillOffer");
            // Deletes this skill's offers for the organization that lie fully inside the current
            // diagram range; offers crossing its edges are kept.
            aDelSql.Where = "(AND Skill CONTAINS '" + skillRef + "' Organization CONTAINS '" + orgRef + "' StartDate >= " + AlfaCore.AlfaSql.GetDateSql(start, Cntx.ModelSource.DatabaseDriver) + " EndDate <= " + AlfaCore.AlfaSql.GetDateSql(end, Cntx.ModelSource.DatabaseDriver) + ")";
            base.Cntx.ModelSource.ExecuteCommandSqlDirect(aDelSql, true);
          }
        }
        else
        {
          // All other actions get the base handling.
          base.OnExecuteAction(anObject, anInfo);
        }
      }
      catch (Exception exc)
      {
        anObject.ErrorState.Set(exc, AppError.Error);
      }
    }
  }
}
