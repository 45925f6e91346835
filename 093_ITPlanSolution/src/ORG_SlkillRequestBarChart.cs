using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
  /// <summary>
  /// Bar chart of requested counts per skill for each of the next twelve months, starting with the
  /// current month.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class ORG_SlkillRequestBarChart : AlfaExecutable
  {
    public ORG_SlkillRequestBarChart()
    {
      
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public virtual void OnGetData(AlfaPresentationBusinessGraphics anObject)
    {
      try
      {
        // ContextRef seems to contain always a reference to the current model if not defined otherwise in model builder
        anObject.CaptionBarString = "";

        AlfaModelSource pr = Cntx.ModelSource;
        AlfaClass project = pr.FindClassByName("Project");

        AlfaStrArray statusList = AlfaStrArray.FromText(Cntx.GetStrValue(anObject.ContextReference, "ProjectStatuses"));
        AlfaStrArray stereotypeList = AlfaStrArray.FromText(Cntx.GetStrValue(anObject.ContextReference, "ProjectStereotypes"));

        if (stereotypeList.Count == 0 || statusList.Count == 0)
          return;

        // Read in skill requests
        AlfaReference org = anObject.BaseReference;
        AlfaSql sql = new AlfaSql("SkillRequest", "Skill.Name,SkillRequest.REFSTR,SkillRequest.Name,SkillRequest.Count,SkillRequest.StartDate,SkillRequest.EndDate,SkillRequest.Type,Project.Stereotype,Project.Status");
        sql.Join = "INNERJOIN Skill ON SkillRequest.Skill = Skill.REFSTR\r\nINNERJOIN Project ON SkillRequest.Project = Project.REFSTR\r\nINNERJOIN OrgaUnit ON SkillRequest.Organization = OrgaUnit.REFSTR";
        sql.Where = "(AND ";

        // MODDERS TIP: replace OrgaUnit.REFSTR. with a <CLASSNAME>.REFSTR. if you are creating your own manager to select skills from.
        sql.Where = sql.Where + "\tSkillRequest.Organization Contains '" + org + "'";
        // MODDERS TIP: replace Project.State with your own project state
        sql.Where = sql.Where + "\tProject.Stereotype ContainsOR '" + stereotypeList.ToCommaString() + "'";
        sql.Where = sql.Where + "\tProject.Status ContainsOR '" + statusList.ToCommaString() + "'";
        sql.Where += ")";

        AlfaDataSet ds = Cntx.GetDataSet(sql);
        if (ds.Count == 0)
        {
          anObject.CaptionBarString = SolTr.Translate("No skill requests have been found for the selected organization.");
          return;
        }
        
        // Stack for the chart
        AlfaStrArray skills = ds.GetColumnStrArray("Skill.Name", false);        
        // The sorted skill order sets the series indices. capaIndex below must be looked up in
        // this same array.
        skills.RemoveDuplications();      
        skills.Sort();    // Sort capacity names for better look

        var chart = new EasyBarChart(Tr.TranslateMM(anObject.Control.View.ViewDef.Caption),skills );

        DateTime today = DateTime.Today;
        // Bars start on the first day of the current month, so the current month is always the
        // first bar.
        DateTime start = new DateTime(today.Year, today.Month, 1); // Month start
        string[] monthNames = new CultureInfo(Cntx.ModelSource.DataCulture).DateTimeFormat.MonthNames;

        // Prepare the counts per month
        // We are using Hash instead of changing the data set as data set is not designed for
        // millions of updates!
        System.Collections.Hashtable reqHash = new System.Collections.Hashtable();
        for (int i = 0; i < ds.Count; i++)
        {           
          // Count zero or double.MinValue counts as empty. Those requests get no hash entry and so
          // never show in the chart.
          double c = ds.GetReal(i, "SkillRequest.Count");  
         
          // Ignore the empty records
          if (c == 0 || c == double.MinValue)
            continue;
        
          AlfaReference redRef = ds.GetReference(i, "SkillRequest.REFSTR");

          // If type is planned capacity, then we divide capacity per month between start and end dates
          // This causes the bar chart to present only the eqaully divided per month capaties. 

          if (ds.GetString(i, "SkillRequest.Type") != SkillRequest.ManDaysType)
            reqHash.Add(redRef, c);
          else
          {
            DateTime projStart = ds.GetDate(i, "SkillRequest.StartDate");
            DateTime projEnd = ds.GetDate(i, "SkillRequest.EndDate");

            // Get the capacity per month. Capacity is defined before the count starting from the project end date.
            int noOfMonth = 0;
            // Counts the calendar months the request overlaps, as the bars below do. For example,
            // 15 Jan to 10 Apr gives 4 months, so 30 man-days become 7.5 per month.
            for (DateTime m = new DateTime(projStart.Year, projStart.Month, 1); projStart < projEnd && m <= projEnd; m = m.AddMonths(1))
              noOfMonth++;

            // Add to hash. Same reference, different value depending on the month
            if (noOfMonth != 0)
            {
              // Requests whose end date is not after the start date give zero months and are
              // skipped, which avoids dividing by zero.
              double v = c / (double)noOfMonth;
              // Hashtable.Add throws on a duplicate key, so each request reference must appear
              // only once in the result set.
              reqHash.Add(redRef, v);
            }
          }
        }

        // Each bar one month
        for (int mth = 0; mth < 12; mth++)
        {                    
          string monthname = monthNames[start.Month - 1] + " " + start.Year.ToString();
          EasyBarChartItem barItem = chart.CreateItem(monthname);

          DateTime end = start.AddMonths(1);

          // Following adding of counts of skills into the chart series is cumbersome. First we iterate
          // through data set to find the skill ref and add the count value from hash.
          // Then we look for proper skill, in this case item reference, and increase the 
          // value for the item.

          for (int i = 0; i < ds.Count; i++)
          {
            AlfaReference redRef = ds.GetReference(i, "SkillRequest.REFSTR");
            object val = reqHash[redRef];

            if (val != null)
            {
              double val1 = (double)val;

              DateTime projStart = ds.GetDate(i, "SkillRequest.StartDate");
              DateTime projEnd = ds.GetDate(i, "SkillRequest.EndDate");

              string skill = ds.GetString(i, "Skill.Name");

              // Only if the request overlaps this month
              if (projStart < end && projEnd >= start)
              {
                // IndexOf returns -1 if the skill name was not found in the series list.
                int capaIndex = skills.IndexOf(skill);

                // Sum the current counts of this project.
                barItem.SumValue(capaIndex, val1);
              }
            }
          }
          
          // The end of this month becomes the start of the next bar.
          start = end;
        }

        AlfaBarchartGraphics gr = chart.CreateGraphicObject();
        gr.Horizontal = true;
        gr.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
        gr.XAxisName = SolTr.Translate("Count");       
        anObject.GraphicObject = gr;
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
