/*
 * Ranks the columns of per-application report data by how unevenly their values are spread, and
 * draws the top-ranked columns as bar charts. On entering the view, OnEnterView runs
 * DoVarianceAnalysis. That calls GetDataSet to run a report and trim it into updateddataString,
 * then stores the columns in ColumnVarianceSortedList, sorted by descending variance of their
 * value counts. Each of the nine presentation-data handlers asks CreateBarchart for one rank
 * position, 0 through 8, so both fields must be filled before any chart is built. CreatePiechart
 * builds its own ranking and pie chart from a local CSV file and does not use that shared state.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core
{
  [AlfaClass("ViewHandler")]
  public class ARViewHandler : AlfaExecutable
  {

    /// <summary>
    /// Columns ordered by descending variance of their value counts; written by DoVarianceAnalysis
    /// and read by rank in CreateBarchart.
    /// </summary>
    private List<ColumnVariance> ColumnVarianceSortedList;
    /// <summary>
    /// Trimmed report table built by GetDataSet: only the listed columns, at most the first 332
    /// rows, and empty cells replaced with NoValue.
    /// </summary>
    System.Data.DataTable updateddataString;

    /// <summary>
    /// Rebuilds the table and the ranking on every view entry, then clears the colSelectList
    /// global; the chart handlers depend on this having run first.
    /// </summary>
    [AlfaMethod("ViewHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      DoVarianceAnalysis();
      aView.Activator.Globals["colSelectList"] = null;
    }

    /// <summary>
    /// Charts rank 0, the column whose value counts vary most; the eight handlers below differ only
    /// in the rank they pass.
    /// </summary>
    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetApplicationAR(AlfaPresentationBusinessGraphics anObject)
    {
      anObject.GraphicObject = CreateBarchart(0);
    }

    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetApplicationAR1(AlfaPresentationBusinessGraphics anObject)
    {
      anObject.GraphicObject = CreateBarchart(1);
    }

    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetApplicationAR2(AlfaPresentationBusinessGraphics anObject)
    {
      anObject.GraphicObject = CreateBarchart(2);
    }

    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetApplicationAR3(AlfaPresentationBusinessGraphics anObject)
    {
      anObject.GraphicObject = CreateBarchart(3);
    }

    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetApplicationAR4(AlfaPresentationBusinessGraphics anObject)
    {
      anObject.GraphicObject = CreateBarchart(4);
    }

    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetApplicationAR5(AlfaPresentationBusinessGraphics anObject)
    {
      anObject.GraphicObject = CreateBarchart(5);
    }

    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetApplicationAR6(AlfaPresentationBusinessGraphics anObject)
    {
      anObject.GraphicObject = CreateBarchart(6);
    }

    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetApplicationAR7(AlfaPresentationBusinessGraphics anObject)
    {
      anObject.GraphicObject = CreateBarchart(7);
    }

    [AlfaMethod("ViewHandler", "OnGetPresentationData")]
    public void OnGetApplicationAR8(AlfaPresentationBusinessGraphics anObject)
    {
      anObject.GraphicObject = CreateBarchart(8);
    }

    /// <summary>
    /// For each column, groups rows by cell value, counts each group, and scores the column by the
    /// sample variance of those counts. A column where one value dominates scores high, and one
    /// with evenly spread values scores near zero.
    /// </summary>
    private void DoVarianceAnalysis()
    {
      GetDataSet();
      List<ColumnVariance> ColumnVarianceList = new List<ColumnVariance>();

      for (int i = 0; i < updateddataString.Columns.Count; i++)
      {
        // NoValue has already replaced empty cells, so blanks form their own group instead of
        // being dropped.
        List<ColumnValues> List1 = updateddataString.AsEnumerable()
          .GroupBy(b => b.Field<string>(updateddataString.Columns[i]))
          .Select(g => new ColumnValues { Tag = g.Key, Count = g.Count() })
          .ToList();

        // Group sizes are copied into an array in group order; order does not matter to the
        // variance.
        int[] numbers = new int[List1.Count];

        int j = 0;
        List1.ForEach(column =>
        {
          numbers[j] = column.Count;
          j++;
        });

        // Example: groups of sizes 3 and 1 give a mean of 2 and squared deviations of 1 and 1, so
        // the variance is 2 / (2 - 1) = 2.
        double var = variance(numbers);

        var columnVariance = new ColumnVariance();
        columnVariance.colName = updateddataString.Columns[i].ColumnName;
        columnVariance.colVariance = var;
        ColumnVarianceList.Add(columnVariance);
      }

      // OrderByDescending is stable, so columns with equal variance keep their table order.
      ColumnVarianceSortedList = ColumnVarianceList.OrderByDescending(o => o.colVariance).ToList();

    }

    private void GetDataSet()
    {
      AlfaDataSet data = null;
      QuanoLix.AlfaNameValueCollection parameters = new QuanoLix.AlfaNameValueCollection();
      AlfaCore.AlfaReport report = base.Cntx.ModelSource.ReportManager.GetReport("ScalarObjectDataPerClass");
      parameters.Add("@ClassName", "application");
      data = new CustomReportExecutor(base.Cntx.ModelSource).ExecuteQuery(report.Query, string.Empty, QuanoLix.AlfaReference.Empty, QuanoLix.AlfaReference.Empty, parameters);


      // Whitelist of column names to keep; any report column not named here exactly is removed
      // below.
      string[] colname = "ID1,Application Type,Adaptability (local): Exposed and reusable Services,Adaptability (local): Function Points,Adaptability (local): Level of Standardization,Adaptability (local): Resulting Adaptability,Agreement of Service Level: SLA Level,Amount of Loss: Amount of Loss,Application Budget: Application Budget,Application Protection Requirements: Affecting Regulations,Application Protection Requirements: Application Contractual Relevance,Application Protection Requirements: Application Financial Implications,Application Protection Requirements: Application PR Damage Potential,Application Protection Requirements: Application Regulatory Relevance,Business Relevance: Agility Required,Business Relevance: Application Business Criticality,Business Relevance: Business Contribution,Business Relevance: Functionality,Business Relevance: Mission Critical,Business Relevance: Usability,Business Value: Cost Savings Potential,Business Value: Market Opportunity,Business Value: Need for Change,Business Value: Strategic Value,Complexity(Aggr): Complexity,Complexity: Number of Interfaces,Complexity: Number of Modules,Complexity: State of the Art,Cost Assessment: Operating Costs Score,Criticality (aggr.): Criticality (aggr.),Criticality: Criticality -- Customer Impact,Criticality: Criticality -- Operational Impact,Criticality: Criticality -- Revenue Impact,DCAC Operation Costs: Operating Costs,Domain Application Portfolio: Cost,Domain Application Portfolio: Criticality,Domain Application Portfolio: SLA Compliancy Rate,Functional Distinction: Functional Competitiveness,Functional Distinction: Functional Overlap,Functional Distinction: Functional Uniqueness,Functional Distinction: Functionally Encapsulated Design,Functional Distinction: User Satisfaction,Incidence Rate: Incidence Rate,Operations Simplicity: Information Dependency,Operations Simplicity: Number of Non-Production Instances,Operations Simplicity: Number of Production Instances,Operations Simplicity: SLA Achievement,Performance: Fault Tolerance,Performance: Scalability,Risk Coverage: Application Incidence Risk,Risk Coverage: Open Compliance Issues,Risk Coverage: Security Policy Adherence,Sourcing Flexibility Assessment: Business Flexibility,Sourcing Flexibility Assessment: Infrastructure Commonality,Standardardization Status: Standardization Status,Technical Coherence: Degree of Customization,Technical Coherence: Documentation,Technical Coherence: Impact on Landscape,Technical Coherence: Localization Support,Technical Coherence: Mobility Support,Technical Coherence: Multi-currency Support,Technical Coherence: Multi-time Zone Support,Technical Coherence: Number of Inbound Integrations,Technical Coherence: Number of Outbound Integrations,Technical Coherence: Scalability,Usage Prominence: Frequency of Usage,Usage Prominence: Geographic Reach,Usage Prominence: Number of Business Partner Users,Usage Prominence: Number of Customer Users,Usage Prominence: Number of Internal Users,Usage Prominence: Usage Variations,User Satisfaction: User Satisfaction".Split(',');


      CustomReportExecutor executor2 = new CustomReportExecutor(base.Cntx.ModelSource);
      QuanoLix.AlfaNameValueCollection parameters2 = new QuanoLix.AlfaNameValueCollection();
      AlfaCore.AlfaReport report2 = base.Cntx.ModelSource.ReportManager.GetReport("ScalarObjectDataPerClass2");
      parameters2.Add("@ClassName", "application");
      executor2.ExecuteQuery(report2.Query, string.Empty, QuanoLix.AlfaReference.Empty, QuanoLix.AlfaReference.Empty, parameters2);

      System.Data.DataTable dataString = new System.Data.DataTable("dataString");

      // The report result is copied into a plain DataTable so the LINQ and DataRow operations
      // elsewhere can work on it.
      for (int i = 0; i < data.Columns.Count(); i++)
      {
        dataString.Columns.Add(data.Columns[i]);
      }
      for (int i = 0; i < data.Count; i++)
      {
        dataString.Rows.Add(data.Rows[i].Values.ToArray());
      }

      // Columns are removed by name from the copy while the loop walks the untouched original, so
      // removals never shift the indexes being iterated.
      updateddataString = dataString.Copy();
      for (int i = 0; i < dataString.Columns.Count; i++)
      {
        if (!colname.Contains(dataString.Columns[i].ColumnName))
        {
          updateddataString.Columns.Remove(dataString.Columns[i].ColumnName);
        }
      }

      // Walks backwards so removing a row never shifts the indexes still to be visited. With 500
      // rows, indexes 332 to 499 are removed and 332 rows remain.
      for (int i = dataString.Rows.Count - 1; i >= 0; i--)
      {
        if (i > 331)
        {
          updateddataString.Rows.RemoveAt(i);
        }
      }

      // DBNull and empty strings both give an empty ToString, so either becomes NoValue.
      for (int i = 0; i < updateddataString.Rows.Count; i++)
      {
        for (int j = 0; j < updateddataString.Columns.Count; j++)
        {
          if (string.IsNullOrEmpty(updateddataString.Rows[i][j].ToString()))
          {
            updateddataString.Rows[i][j] = "NoValue";
          }
        }
      }

    }

    /// <summary>
    /// Builds a horizontal bar chart for the column at the given rank. columnindex must be below
    /// the number of ranked columns, and DoVarianceAnalysis must already have run, or the lookup
    /// fails.
    /// </summary>
    private AlfaBarchartGraphics CreateBarchart(int columnindex)
    {
      AlfaBarchartItem anItem;
      AlfaBarchartGraphics aGraphicObject = new AlfaBarchartGraphics();

      aGraphicObject.EnableNavigation = true;
      aGraphicObject.ShowLegend = true;
      aGraphicObject.ShowTooltip = true;
      aGraphicObject.SelectionEnabled = true;

      var colName = ColumnVarianceSortedList[columnindex].colName;

      // Groups rows by that column's value and orders the groups from most to least frequent, so
      // the longest bar comes first.
      var Summaryresult = updateddataString.AsEnumerable()
        .GroupBy(b => b.Field<string>(updateddataString.Columns[colName]))
        .OrderByDescending(g => g.Count())
        .Select(g => new ColumnValues { Tag = g.Key, Count = g.Count() });

      var columnName = updateddataString.Columns[colName].ColumnName;

      aGraphicObject.Header = columnName;
      var aSerie = new AlfaBarchartSerie(updateddataString.Columns[colName].ColumnName);

      // Each group adds one label and one bar item in the same order, which keeps labels and
      // values aligned by position.
      Summaryresult.ToList().ForEach(columnvalue =>
      {
        aGraphicObject.BarchartData.Labels.Add(columnvalue.Tag);
        anItem = new AlfaBarchartItem(columnvalue.Count);
        aSerie.Items.Add(anItem);
        aSerie.View = "View=GraphicView:APPG_AugmentedReportDetails&ColumnName=" + columnName + "&ColumnValue=";
      });

      aGraphicObject.Horizontal = true;
      aGraphicObject.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
      aGraphicObject.WriteValues = true;
      // Value tags use the whole-number format #0, since the values are row counts.
      aGraphicObject.CumulativeValues = true;
      aGraphicObject.ValueTagFormat = "#0";
      TextAttributes newTextAttributes = (TextAttributes)aGraphicObject.Style.ValueTagsTextAttributes.Clone();
      aGraphicObject.Style.ValueTagsTextAttributes = newTextAttributes;
      aGraphicObject.GetColorMap();
      // The series is added only after all its items are filled.
      aGraphicObject.BarchartData.Series.Add(aSerie);
      return aGraphicObject as AlfaBarchartGraphics;
    }
    /// <summary>
    /// Reads the CSV at the given path, ranks its columns the same way as DoVarianceAnalysis, and
    /// builds a pie chart for the column at columnindex. Nothing here reads or writes the class
    /// fields.
    /// </summary>
    private AlfaPiechartGraphics CreatePiechart(int columnindex)
    {
      string filePath = "C:\\Machine Learning\\Application_1.csv";
      AlfaPiechartItem anItem;
      AlfaPiechartGraphics aGraphicObject = new AlfaPiechartGraphics();
      System.Data.DataTable dtCSV = new System.Data.DataTable("App");
      string[] headers;
      using (StreamReader sr = new StreamReader(filePath))
      {
        // The first line supplies the column names; every later line becomes one row, split on
        // each comma with no quote handling.
        headers = sr.ReadLine().Split(',');
        for (int i = 0; i < headers.Count(); i++)
        {
          dtCSV.Columns.Add(headers[i]);
        }

        while (!sr.EndOfStream)
        {
          var rows = sr.ReadLine().Split(',');
          var dr = dtCSV.NewRow();
          for (int i = 0; i < rows.Count(); i++)
          {
            // Values are assigned by position, so a line with fewer fields than headers leaves the
            // remaining cells empty.
            dr[i] = rows[i];
          }
          dtCSV.Rows.Add(dr);
        }
      }

      var ColumnVarianceList = new List<ColumnVariance>();

      for (int i = 0; i < headers.Count(); i++)
      {
        var List1 = dtCSV.AsEnumerable()
          .GroupBy(b => b.Field<string>(dtCSV.Columns[i]))
          .Select(g => new ColumnValues { Tag = g.Key, Count = g.Count() })
          .ToList();

        int[] numbers = new int[List1.Count];

        int j = 0;
        List1.ForEach(column =>
        {
          numbers[j] = column.Count;
          j++;
        });

        var var = variance(numbers);

        var columnVariance = new ColumnVariance();
        columnVariance.colName = dtCSV.Columns[i].ColumnName;
        columnVariance.colVariance = var;
        ColumnVarianceList.Add(columnVariance);
      }
      // This local list hides the field of the same name, so the shared ranking used by the bar
      // charts is not changed.
      var ColumnVarianceSortedList = ColumnVarianceList.OrderByDescending(o => o.colVariance).ToList();

      var colName = ColumnVarianceSortedList[columnindex].colName;
      var Summaryresult = dtCSV.AsEnumerable()
        .GroupBy(b => b.Field<string>(dtCSV.Columns[colName]))
        .OrderByDescending(g => g.Count())
        .Select(g => new ColumnValues { Tag = g.Key, Count = g.Count() });

      var columnName = dtCSV.Columns[colName].ColumnName;

      aGraphicObject.Header = columnName;

      var summarylist = Summaryresult.ToList();

      aGraphicObject.EnableNavigation = true;
      aGraphicObject.ShowLegend = true;
      aGraphicObject.ShowTooltip = true;
      aGraphicObject.ShowPersents = true;
      aGraphicObject.SelectionEnabled = true;
      summarylist.ForEach(columnvalue =>
      {
        anItem = new AlfaPiechartItem(columnvalue.Count);
        anItem.Text = columnvalue.Tag;
        // Each slice links to the details view with both the column name and that slice's value,
        // so selecting a slice can open its rows.
        anItem.View = "View=GraphicView:APPG_AugmentedReportDetails&ColumnName=" + columnName + "&ColumnValue=" + columnvalue.Tag;
        aGraphicObject.PiechartData.Add(anItem);
      });

      aGraphicObject.WriteValues = true;
      aGraphicObject.GetColorMap();
      return aGraphicObject;
    }

    /// <summary>
    /// Sample variance, dividing by n - 1. Arrays of length 0 or 1 return 0, which avoids dividing
    /// by zero; a column with a single distinct value therefore ranks lowest.
    /// </summary>
    double variance(int[] nums)
    {
      if (nums.Length > 1)
      {
        double avg = getAverage(nums);
        double avgSum = 0;
        foreach (int num in nums)
        {
          avgSum += Math.Pow(num - avg, 2);
        }
        return avgSum / ((float)nums.Length - 1.0);
      }
      return 0;
    }
    /// <summary>
    /// Only reached from variance with two or more values. A single value is returned as it is, and
    /// an empty array would throw at nums[0].
    /// </summary>
    double getAverage(int[] nums)
    {
      double sum = 0;
      if (nums.Length > 1)
      {
        foreach (int num in nums)
        {
          sum += num;
        }
        return sum / (float)nums.Length;
      }
      return nums[0];
    }
  }
}
