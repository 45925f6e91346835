/*
 * Serves example dashboard data for a world map view: a master table of organisation units that
 * own ICT objects, and two slave charts driven by the selected master row. Each handler clears its
 * output first, builds an AlfaSql query run through Cntx, reshapes the rows in memory and then
 * assigns the result. A failure therefore leaves the output null, and any exception is shown on
 * the caption bar instead of escaping. The chart handlers produce nothing when no master row is
 * selected, and both read an optional width-by-height size from ControlParameters.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class WorldMapExample : WorldMapReportHandler
    {
        [AlfaMethod("ViewHandler", AlfaMethodNames.OnGetPresentationData)]
        public virtual void OnGetMasterTable(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.ObjectDef.HasNavigateButton = true;
                anObject.ObjectDef.DoubleClickAction = "Navigate";

                // Cleared before querying so an exception leaves the table empty rather than
                // holding earlier data.
                anObject.DataSet = null;

                // this is exapmple of implementation functionality for the old universal portal implementation of the dashboards
                // usually, we use xml reports files in solution 
                AlfaSql lookupQuery = new AlfaSql("OrgaUnit", "OrgaUnit.Name", "OrgaUnit.Name");
                lookupQuery.Join = "INNERJOIN ICTObject ON ICTObject.Owner = OrgaUnit.REFSTR";

                AlfaDataSet aList = Cntx.GetDataSet(lookupQuery);

                // The join yields one row per owned ICT object, so a unit owning three objects
                // appears three times until duplicate names are removed.
                aList = aList.RemoveDuplications("OrgaUnit.Name");

                anObject.DataSet = aList;
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }

        [AlfaMethod("ViewHandler", AlfaMethodNames.OnGetPresentationData)]
        public virtual void OnGetSlaveBG1(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                anObject.GraphicObject = null;

                if (anObject.MasterReference.IsEmpty)
                    return;

                // this is exapmple of implementation functionality for the old universal portal implementation of the dashboards
                // usually, we use xml reports files in solution 

                AlfaSql sql = new AlfaSql("ICTObject", "ICTObject.Name", "Name");
                sql.Join = "INNERJOIN Application ON Application.ICTObject = ICTObject.REFSTR";
                // The master reference is embedded as a string literal with each single quote
                // doubled.
                sql.Where = "ICTObject.Owner = '" + anObject.MasterReference.ToString().Replace("'", "''") + "'";

                AlfaDataSet owners = Cntx.GetDataSet(sql);


                // Counts rows per object name. The join gives one row per application, so an
                // object with two applications ends with count 2.
                Hashtable hash = new Hashtable();

                for (int i = 0; i < owners.Count; i++)
                {
                    string uName = owners.GetString(i, "ICTObject.Name");
                    Object oVal = hash[uName];

                    if (oVal == null)
                    {
                        hash[uName] = 1;
                    }
                    else
                    {
                        int val = (int)oVal;
                        val++;
                        hash[uName] = val;
                    }
                }

                AlfaStrArray names = owners.GetColumnStrArray("ICTObject.Name", false);
                names.RemoveDuplications();

                AlfaBarchartGraphics graphic = new AlfaBarchartGraphics();

                graphic.BarchartData.Labels.Set(names);
                // A single unnamed series holds one item per label, in the same order as names.
                AlfaBarchartSerie serie = new AlfaBarchartSerie("", names.Count);
                graphic.BarchartData.Series.Add(serie);

                for (int i = 0; i < names.Count; i++)
                {
                    Object oVal = hash[names[i]];
                    // A name without an entry in the hash is plotted as Double.MinValue rather
                    // than zero.
                    double val = Double.MinValue;
                    if (oVal != null)
                        val = (int)oVal;

                    AlfaBarchartItem item = new AlfaBarchartItem(val);
                    serie.Items.Add(item);
                }

                graphic.Horizontal = false;
                graphic.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;

                graphic.Header = "Number of owned applications";
                graphic.XAxisName = "ICT Objects";
                graphic.YAxisName = "Applications number";

                //	use 600, 500 as default size
                graphic.Width = 600;
                graphic.Height = 500;


                // ControlParameters in the form width x height, such as "800x400", gives width 800
                // and height 400. A part that fails to parse keeps its default of 600 or 500, and
                // a string that does not split into exactly two parts keeps both defaults.
                if (anObject.ControlParameters != "")
                {
                    AlfaStrArray parArray = new AlfaStrArray(anObject.ControlParameters, 'x');
                    if (parArray.Count == 2)
                    {
                        try
                        {
                            graphic.Width = Int32.Parse(parArray[0]);
                        }
                        catch
                        { }

                        try
                        {
                            graphic.Height = Int32.Parse(parArray[1]);
                        }
                        catch
                        { }
                    }
                }

                anObject.GraphicObject = graphic;
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }

        [AlfaMethod("ViewHandler", AlfaMethodNames.OnGetPresentationData)]
        public virtual void OnGetSlaveBG2(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                anObject.GraphicObject = null;

                if (anObject.MasterReference.IsEmpty)
                    return;

                // this is exapmple of implementation functionality for the old universal portal implementation of the dashboards
                // usually, we use xml reports files in solution 

                AlfaSql ictObjectQuery = new AlfaSql("Application", "ICTObject.Name,BV.Year,BV.Value", "ICTObject.Name");
                ictObjectQuery.Join = "INNERJOIN ICTObject ON Application.ICTObject = ICTObject.REFSTR\r\n" +
                                      "INNERJOIN BudgetValue AS BV ON BV.Owner = Application.REFSTR\r\n" +
                                      "INNERJOIN CostType ON BV.MonetaryType = CostType.REFSTR";
                // The condition requires the owner to match the master, MonetaryCodeId to be
                // Commited, and the cost type to be one of the two named kinds.
                ictObjectQuery.Where = "(AND ICTObject.Owner = '" + anObject.MasterReference.ToString().Replace("'", "''") + "' BV.MonetaryCodeId = 'Commited'" + "\r\n" +
                                       "(OR CostType.Name = 'Application Management Costs' CostType.Name = 'License Costs'))";

                AlfaDataSet ictObjects = Cntx.GetDataSet(ictObjectQuery);

                AlfaStrArray years = ictObjects.GetColumnStrArray("BV.Year", false);
                years.RemoveDuplications();
                years.Sort();

                // With no years there is nothing to plot, so the handler returns with
                // GraphicObject still null.
                if (years.Count == 0)
                    return;

                Hashtable hash = new Hashtable();

                for (int i = 0; i < ictObjects.Count; i++)
                {
                    string name = ictObjects.GetString(i, "ICTObject.Name");
                    AlfaRealArray data = (AlfaRealArray)hash[name];

                    if (data == null)
                    {
                        // Each object gets one slot per distinct year, prefilled with
                        // Double.MinValue for years without data.
                        data = new AlfaRealArray(Double.MinValue, years.Count);
                        hash[name] = data;
                    }

                    string year = ictObjects.GetString(i, "BV.Year");
                    double val = ictObjects.GetReal(i, "BV.Value");

                    // Rows are placed by the year's index in the sorted list: with two years, a
                    // row for the second one writes slot 1. A later row with the same object and
                    // year overwrites the earlier value rather than adding to it.
                    int index = years.IndexOf(year);
                    if (index != -1)
                        data[index] = val;
                }

                AlfaStrArray names = ictObjects.GetColumnStrArray("ICTObject.Name", false);
                names.RemoveDuplications();
                // Sorting gives the series a fixed order independent of the row order of the
                // result.
                names.Sort();

                AlfaLinechartGraphic graphic = new AlfaLinechartGraphic();

                for (int i = 0; i < years.Count; i++)
                {
                    graphic.LinechartData.XAxis.Add(years[i]);
                }

                for (int i = 0; i < names.Count; i++)
                {
                    // Each series is sized to the year count, so a line has one item per X axis
                    // point.
                    AlfaLineChartSerie serie = new AlfaLineChartSerie(names[i], years.Count);
                    graphic.LinechartData.Series.Add(serie);

                    AlfaRealArray data = (AlfaRealArray)hash[names[i]];
                    if (data != null)
                    {
                        for (int j = 0; j < data.Count; j++)
                        {
                            AlfaLinechartItem item = new AlfaLinechartItem(data[j]);
                            serie.Items.Add(item);
                        }
                    }
                }

                graphic.Header = "Costs";
                graphic.XAxisName = "Years";
                graphic.YAxisName = "$";

                //	use 600, 500 as default size
                graphic.Width = 600;
                graphic.Height = 500;

                // Same width x height parsing as in OnGetSlaveBG1.
                if (anObject.ControlParameters != "")
                {
                    AlfaStrArray parArray = new AlfaStrArray(anObject.ControlParameters, 'x');
                    if (parArray.Count == 2)
                    {
                        try
                        {
                            graphic.Width = Int32.Parse(parArray[0]);
                        }
                        catch
                        { }

                        try
                        {
                            graphic.Height = Int32.Parse(parArray[1]);
                        }
                        catch
                        { }
                    }
                }

                anObject.GraphicObject = graphic;
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }
    }
}
