/*
 * Builds chart objects for an organization unit from model data. Each public method reads the
 * unit's sub-units through the ConsistsOf relation, queries OrgaUnit, Application or
 * BusinessSupport rows with AlfaSql filters, adds up costs or counts, and fills a bar, line or pie
 * chart that it returns. The methods share only the context passed to the constructor and can be
 * called in any order. Each returns null when the base unit yields no sub-unit references, and
 * ORG_ProcessSupportChart also returns null when either of its queries comes back empty.
 */
using System;
using System.Drawing;
using System.Collections;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Linq;



namespace ITPlanSolution
{
  public class BusinessChartGenerator
  {
    /// <summary>
    /// Context for every query and value lookup; it is set once in the constructor and never
    /// replaced.
    /// </summary>
    AlfaCore.IAlfaContext cntx;
    public BusinessChartGenerator(AlfaCore.IAlfaContext aCntx)
    {
      cntx = aCntx;
    }
    public AlfaCore.IAlfaContext Cntx { get { return cntx; } }


    public AlfaSvgChartBusinessGraphics ORG_CostChartDemo(AlfaReference aBaseRef, string anObjName)
    {


      // Only direct ConsistsOf children become chart categories; deeper units are folded into
      // their costs further down.
      AlfaCore.AlfaRefArray refArray = Cntx.GetRefArrayValue(aBaseRef, "ConsistsOf");
      if (refArray.Count == 0)
      {
        return null;
      }
      
      AlfaSql sql = new AlfaSql("OrgaUnit", "Name,ShortName", "Name");
      // Builds a prefix OR filter: for references a and b the clause becomes (OR REFSTR = 'a'
      // REFSTR = 'b'), which matches any listed unit.
      sql.Where = "(OR";
      for (int i = 0; i < refArray.Count; i++)
      {
        sql.Where += " REFSTR = '" + refArray[i] + "'";
      }
      sql.Where += ")";

      AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);

      // The monetary unit is wrapped in parentheses with a leading space so it can be appended
      // directly to the Y axis title.
      string moneyUnit = " (" + Cntx.CustomUnitManager.MonetaryUnit + ")";

      AlfaBarchartGraphics diagram = new AlfaBarchartGraphics();

      diagram.Header = anObjName + ": " + AlfaCore.Tr.TranslateMM("Operating/Project Cost by Sub-Organization for") + " " + DateTime.Today.Year.ToString();
      diagram.Horizontal = false;
      diagram.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Overlapped;
      diagram.WriteValues = true;
      diagram.CumulativeValues = true;
      diagram.XAxisName = SolTr.Translate("Organizations");
      diagram.YAxisName = SolTr.Translate("Costs ") + moneyUnit;
      diagram.ValueTagFormat = "#0";
      // The color is changed on a clone that is then assigned back to the style, so the attributes
      // object read from the style is not edited in place.
      TextAttributes valueTagsAtt = (TextAttributes)diagram.Style.ValueTagsTextAttributes.Clone();
      valueTagsAtt.Color = Color.White;

      diagram.Style.ValueTagsTextAttributes = valueTagsAtt;
      AlfaStrArray subsNames = new AlfaStrArray();
      AlfaBarchartSerie projSerie = new AlfaBarchartSerie(SolTr.Translate("Project"));
      AlfaBarchartSerie operSerie = new AlfaBarchartSerie(SolTr.Translate("Operating"));


      // One label per direct sub-unit; the order of rows in ds sets the order of labels and bars.
      for (int i = 0; i < ds.Count; i++)
      {
        subsNames.Add(ds.GetString(i, "Name"));


        // Costs are summed over the whole ConsistsOf subtree of this sub-unit, as returned by
        // GetAllObjectsRecursive.
        refArray = Cntx.GetAllObjectsRecursive(ds[i].Reference, "ConsistsOf");
        sql = new AlfaSql("OrgaUnit", "Tmp_OperatingCost,Tmp_ProjectCost");
        sql.Where = "(OR";
        for (int j = 0; j < refArray.Count; j++)
        {
          sql.Where += " REFSTR = '" + refArray[j] + "'";
        }
        sql.Where += ")";
        AlfaCore.AlfaDataSet dataset = Cntx.GetDataSet(sql);

        // If the subtree query returns no rows, no item is added to either series for this label.
        if (!AlfaDataSet.IsNullOrEmpty(dataset))
        {
          double operValue = 0;
          double projValue = 0;
          for (int j = 0; j < dataset.Count; j++)
          {
            double val = dataset.GetReal(j, "Tmp_OperatingCost");
            // double.MinValue is treated as a missing value and skipped, so empty cost fields
            // count as 0.
            if (val != double.MinValue)
            {
              operValue += val;
            }
            val = dataset.GetReal(j, "Tmp_ProjectCost");
            if (val != double.MinValue)
            {
              projValue += val;
            }
          }
          if (operValue != double.MinValue)
          {
            // Totals under 50 are raised by 50, so 0 is drawn as 50 and 30 as 80; totals of 50 or
            // more are kept as they are.
            if (operValue < 50)
            {
              operValue += 50;
            }
            AlfaBarchartItem item = new AlfaBarchartItem(operValue);
            operSerie.Items.Add(item);
          }
          if (projValue != double.MinValue)
          {
            if (projValue < 50)
            {
              projValue += 50;
            }
            AlfaBarchartItem item = new AlfaBarchartItem(projValue);
            projSerie.Items.Add(item);
          }
        }
      }
      projSerie.Color = Color.MediumSlateBlue;
      operSerie.Color = Color.DarkMagenta;
      diagram.BarchartData.Labels = subsNames;
      diagram.BarchartData.Series.Add(operSerie);
      diagram.BarchartData.Series.Add(projSerie);
      return diagram;
    }
    /// <summary>
    /// Draws one line per direct sub-unit across the five years before the current one; only the
    /// last point is the subtree's cost total, and earlier points are that total scaled by a random
    /// factor.
    /// </summary>
    public AlfaSvgChartBusinessGraphics ORG_CostDynamicDemo(AlfaReference aBaseRef, string anObjName)
    {
      AlfaCore.AlfaRefArray refArray = Cntx.GetRefArrayValue(aBaseRef, "ConsistsOf");
      if (refArray.Count == 0)
      {
        return null;
      }
      AlfaSql sql = new AlfaSql("OrgaUnit", "Name,ShortName", "Name");
      sql.Where = "(OR";
      for (int i = 0; i < refArray.Count; i++)
      {
        sql.Where += " REFSTR = '" + refArray[i] + "'";
      }
      sql.Where += ")";
      AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);

      string moneyUnit = " (" + Cntx.CustomUnitManager.MonetaryUnit + ")";

      AlfaLinechartGraphic diagram = new AlfaLinechartGraphic();
      diagram.XValueFormat = "yyyy";
      diagram.Header = anObjName + ": " + AlfaCore.Tr.TranslateMM("Application Cost by Sub-Organization over Time");
      diagram.XAxisName = SolTr.Translate("Years");
      diagram.YAxisName = SolTr.Translate("Costs") + moneyUnit;

      int toYear = DateTime.Today.Year;
      // For current year Y the X axis holds January 1 of Y-5 through Y-1, which is five points;
      // the current year itself is not included.
      int fromYear = toYear - 5;
      for (int i = fromYear; i < toYear; i++)
      {
        diagram.LinechartData.XAxis.Add(new DateTime(i, 1, 1));
      }
      for (int i = 0; i < ds.Count; i++)
      {
        string name = ds.GetString(i, "Name");
        refArray = Cntx.GetAllObjectsRecursive(ds[i].Reference, "ConsistsOf");
        sql = new AlfaSql("OrgaUnit", "Tmp_OperatingCost,Tmp_ProjectCost");
        sql.Where = "(OR";
        for (int j = 0; j < refArray.Count; j++)
        {
          sql.Where += " REFSTR = '" + refArray[j] + "'";
        }
        sql.Where += ")";
        AlfaCore.AlfaDataSet dataset = Cntx.GetDataSet(sql);

        if (!AlfaDataSet.IsNullOrEmpty(dataset))
        {
          // Operating and project cost are summed into a single value here, unlike the two
          // separate series of ORG_CostChartDemo.
          double iValue = 0;
          for (int j = 0; j < dataset.Count; j++)
          {
            double val = dataset.GetReal(j, "Tmp_OperatingCost");
            if (val != double.MinValue)
            {
              iValue += val;
            }
            val = dataset.GetReal(j, "Tmp_ProjectCost");
            if (val != double.MinValue)
            {
              iValue += val;
            }
          }
          if (iValue != double.MinValue)
          {
            // This is the same floor as in ORG_CostChartDemo: a total of 20 becomes 70.
            if (iValue < 50)
            {
              iValue += 50;
            }
          }
          AlfaLineChartSerie serie = new AlfaLineChartSerie(name);
          diagram.LinechartData.Series.Add(serie);
          // A new Random is created for each sub-unit; earlier years get iValue times NextDouble,
          // a value in [0, 1), so they stay below the last point when iValue is positive.
          Random rnd = new Random();
          for (int j = fromYear; j < toYear; j++)
          {
            // Only the last X position, year Y-1, gets the actual total.
            if (j == toYear - 1)
            {
              AlfaLinechartItem item = new AlfaLinechartItem(iValue);
              serie.Items.Add(item);
            }
            else
            {
              AlfaLinechartItem item = new AlfaLinechartItem(iValue * rnd.NextDouble());
              serie.Items.Add(item);
            }
          }
        }
      }

      return diagram;
    }
    
        /// <summary>
        /// Bar chart of application counts per direct sub-unit, with a second series computed from
        /// the first rather than read from data.
        /// </summary>
        public AlfaSvgChartBusinessGraphics ORG_ProvidedApplicationsDynamic(AlfaReference aBaseRef, string anObjName)
        {
            AlfaCore.AlfaRefArray refArray = Cntx.GetRefArrayValue(aBaseRef, "ConsistsOf");
      if (refArray.Count == 0)
      {
        return null;
      }
      AlfaSql sql = new AlfaSql("OrgaUnit", "Name,ShortName", "Name");
      sql.Where = "(OR";
      for (int i = 0; i < refArray.Count; i++)
      {
        sql.Where += " REFSTR = '" + refArray[i] + "'";
      }
      sql.Where += ")";

      AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);

      AlfaBarchartGraphics diagram = new AlfaBarchartGraphics();

      diagram.Header = anObjName+": "+ AlfaCore.Tr.TranslateMM("Provided Applications by Sub-Organization and Year");
      diagram.Horizontal = false;
      diagram.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Area;
      diagram.WriteValues = true;
      diagram.CumulativeValues = true;
      diagram.XAxisName = SolTr.Translate("Organizations");
      diagram.YAxisName = SolTr.Translate("Applications");
      diagram.ValueTagFormat = "#0";
      TextAttributes valueTagsAtt = (TextAttributes)diagram.Style.ValueTagsTextAttributes.Clone();
      valueTagsAtt.Color = Color.White;

      diagram.Style.ValueTagsTextAttributes = valueTagsAtt;

      AlfaStrArray subsNames = new AlfaStrArray();
      // The series names are fixed strings and are not taken from the current date.
      AlfaBarchartSerie year1 = new AlfaBarchartSerie("2008");
      AlfaBarchartSerie year2 = new AlfaBarchartSerie("2009");

      for (int i = 0; i < ds.Count; i++)
      {
        string name = ds.GetString(i, "Name");
        subsNames.Add(name);

        refArray = Cntx.GetAllObjectsRecursive(ds[i].Reference, "ConsistsOf");
        // The first entry of the recursive list is removed before querying; if nothing remains,
        // the unit falls through to the zero bars below.
        refArray.RemoveAt(0);
        bool added = false;
        if (refArray.Count != 0)
        {
          sql = new AlfaSql("Application", "");
          // Applications are tied to units through their ICTObject's Owner, so the filter below
          // matches on OrgaUnit.REFSTR of the joined row.
          sql.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR\r\nINNERJOIN OrgaUnit ON ICTObject.Owner = OrgaUnit.REFSTR";
          sql.Where = "(OR";
          for (int j = 0; j < refArray.Count; j++)
          {
            sql.Where += " OrgaUnit.REFSTR = '" + refArray[j] + "'";
          }
          sql.Where += ")";
          AlfaCore.AlfaDataSet dataset = Cntx.GetDataSet(sql);
          if (!AlfaDataSet.IsNullOrEmpty(dataset))
          {
            // The bar value is the number of matching application rows.
            double value = dataset.Count;
            AlfaBarchartItem item = new AlfaBarchartItem((double)value);
            year1.Items.Add(item);
            // The second series is 80% rounded up, so 7 applications give ceil(5.6) = 6; for the
            // fifth row (i == 4) it is 120%, so 7 give ceil(8.4) = 9.
            double valuePercent = Math.Ceiling(value * 0.8);
            if (i == 4)
            {
              valuePercent = Math.Ceiling(value * 1.2);
            }

            item = new AlfaBarchartItem((double)valuePercent);
            year2.Items.Add(item);
            added = true;
          }
        }
        // Zero items keep both series the same length as subsNames, so every label has a bar in
        // each series.
        if (!added)
        {
          year1.Items.Add(new AlfaBarchartItem(0.0));
          year2.Items.Add(new AlfaBarchartItem(0.0));
        }
      }
      year1.Color = Color.MediumSlateBlue;
      year2.Color = Color.DarkMagenta;
      diagram.BarchartData.Labels = subsNames;
      diagram.BarchartData.Series.Add(year1);
      diagram.BarchartData.Series.Add(year2);
      return diagram;


    }

    /// <summary>
    /// Pie chart of how many applications owned in the unit's subtree support each business
    /// process, grouped by the process name reached through BelongsTo.
    /// </summary>
    public AlfaSvgChartBusinessGraphics ORG_ProcessSupportChart(AlfaReference aBaseRef, string anObjName)
    {
      AlfaCore.AlfaRefArray refArray = Cntx.GetAllObjectsRecursive(aBaseRef, "ConsistsOf");
      // As in ORG_ProvidedApplicationsDynamic the first recursive entry is dropped; if nothing is
      // left there is no chart.
      refArray.RemoveAt(0);
      if (refArray.Count == 0)
      {
        return null;
      }
      AlfaSql sql = new AlfaSql("Application", "");
      sql.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR\r\nINNERJOIN OrgaUnit ON ICTObject.Owner = OrgaUnit.REFSTR";
      sql.Where = "(OR";
      for (int j = 0; j < refArray.Count; j++)
      {
        sql.Where += " OrgaUnit.REFSTR = '" + refArray[j] + "'";
      }
      sql.Where += ")";
      AlfaCore.AlfaDataSet ds = Cntx.GetDataSet(sql);

      if (AlfaDataSet.IsNullOrEmpty(ds))
      {
        return null;
      }
      // Application references from the join are deduplicated, so each application appears once in
      // the CONTAINSOR filter.
      refArray = ds.GetRowsReferences();
      refArray.RemoveDuplications();
      sql = new AlfaSql("BusinessSupport", "XObject,Object");
      // Matches BusinessSupport rows whose Object holds any of the comma-joined application
      // references.
      sql.Where = "Object CONTAINSOR '" + refArray.ToCommaString() + "'";
      ds = Cntx.GetDataSet(sql);
      if (AlfaDataSet.IsNullOrEmpty(ds))
      {
        return null;
      }
      // refArray now holds the distinct XObject values, and its positions are reused as row
      // indexes into startDataSet further down.
      refArray = ds.GetColumnRefArray("XObject");
      refArray.RemoveDuplications();
      // startDataSet is read by refArray position, so its rows must follow the same order as
      // refArray.
      AlfaCore.AlfaDataSet startDataSet = Cntx.GetDataSet(refArray, "BelongsTo.Name", "");
      QuanoLix.AlfaStrArray processNames = startDataSet.GetColumnStrArray("BelongsTo.Name", false);
      processNames.RemoveDuplications();
      // The table is pre-filled with every distinct process name, so a process with no collected
      // applications still gets a slice of size 0.
      Hashtable appsTable = new Hashtable();
      for (int i = 0; i < processNames.Count; i++)
      {
        appsTable[processNames[i]] = new AlfaCore.AlfaRefArray();
      }

      for (int i = 0; i < ds.Count; i++)
      {
        AlfaReference startRef = ds.GetReference(i, "XObject");
        // IndexOf maps the row's XObject to its position, which is the row of startDataSet that
        // holds its process name.
        int nProcess = refArray.IndexOf(startRef);
        if (nProcess != -1)
        {
          string processName = startDataSet.GetString(nProcess, "BelongsTo.Name");
          AlfaReference pointRef = ds.GetReference(i, "Object");
          // Rows with an empty Object are ignored; the others are added to that process's list
          // through Adjoin.
          if (!pointRef.IsEmpty)
          {
            AlfaCore.AlfaRefArray pointArray = (AlfaRefArray)appsTable[processName];
            // pointArray is null only when processName was not among the pre-filled keys.
            if (pointArray != null)
            {
              pointArray.Adjoin(pointRef);
            }
          }
        }
      }
      AlfaPiechartGraphics pieChart = new AlfaPiechartGraphics();
      pieChart.Header = anObjName+": "+SolTr.Translate("Application Process Support Based On Main Business Process");
      // Hashtable enumeration has no defined order, so the slice order follows neither name nor
      // size.
      IDictionaryEnumerator enumerator = appsTable.GetEnumerator();
      while (enumerator.MoveNext())
      {
        string key = (string)enumerator.Key;
        AlfaRefArray value = (AlfaRefArray)enumerator.Value;
        // The slice size is the number of references collected for that process.
        AlfaPiechartItem item = new AlfaPiechartItem(value.Count);
        item.Text = key;
        pieChart.PiechartData.Add(item);
      }
      return pieChart;
    }
    

    

  } 

}
