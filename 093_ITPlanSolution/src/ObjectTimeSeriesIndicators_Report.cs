/*
 * Reports time-series indicators for an object in two forms. OnGetData passes the table build to a
 * TimeSeriesEvaluationManager, creates it once and keeps it in evMngr for later calls.
 * OnGetIndicatorsBG queries every visible, ungrouped INDTIMESERIES row along with its
 * ASPECTINDICATOR value, where the master reference is the indicator type and the base reference
 * is the object. It draws one bar per row in a single series, sizes the chart from
 * ControlParameters, and adds a separate legend.
 */
using System;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class ObjectTimeSeriesIndicators_Report : AlfaExecutable
    {
        /// <summary>
        /// Created on the first OnGetData call and reused after that.
        /// </summary>
        private TimeSeriesEvaluationManager evMngr;

        public ObjectTimeSeriesIndicators_Report()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {

        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (evMngr == null)
                    evMngr = new TimeSeriesEvaluationManager(Cntx);

                // Passed by reference as the call requires; the value it returns is not used here.
                bool bHasAggregation = false;
                anObject.DataSet = evMngr.CreateIndicatorDataSet(anObject.BaseReference, true, ref bHasAggregation);

                // A null data set is left as it is, with no sort setting applied.
                if (anObject.DataSet == null)
                    return;

                anObject.DataSet.IsSortable = false;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

      
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetIndicatorsBG(AlfaPresentationBusinessGraphics anObject)
        {

            try
            {
                // Cleared first, so an empty base reference or an exception leaves no chart.
                anObject.GraphicObject = null;
                if (anObject.BaseReference.IsEmpty)
                    return;
                AlfaReference mr = anObject.MasterReference;
                AlfaReference br = anObject.BaseReference;
                // The left join keeps every visible, ungrouped series even without a matching
                // indicator row, so each series gets one label. The master reference is matched to
                // INDICATORTYPE and the base reference to OBJECT, with quotes doubled in both.
                String sql = String.Format(@"SELECT INDTIMESERIES.NAME Name, ASPECTINDICATOR.VALUE aValue 
                FROM INDTIMESERIES LEFT JOIN ASPECTINDICATOR ON 
                (ASPECTINDICATOR.ASPECT = INDTIMESERIES.REFSTR AND ASPECTINDICATOR.INDICATORTYPE = '{0}' AND ASPECTINDICATOR.OBJECT = '{1}') 
                WHERE (INDTIMESERIES.VISIBLE = 1 AND INDTIMESERIES.A_GROUP IS NULL) ORDER BY Name",
                    Convert.ToString(mr).Replace("'", "''"), Convert.ToString(br).Replace("'", "''"));
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
                AlfaStrArray labels = ds.GetColumnStrArray("Name", false);

                AlfaBarchartGraphics graphics = new AlfaBarchartGraphics();
                graphics.BarchartData.Labels.Set(labels);

                Color color = Color.LightCoral;
                // The series is sized to the label count, and both come from the rows of ds, so
                // there is one item per label.
                AlfaBarchartSerie newSerie = new AlfaBarchartSerie("Values", labels.Count);
                graphics.BarchartData.Series.Add(newSerie);
                newSerie.Color = color; 
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaBarchartItem item = new AlfaBarchartItem(ds.GetReal(i, "aValue"));
                    newSerie.Items.Add(item);
                }

                graphics.Horizontal = false;
                graphics.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
                
                // The master object's Name is used as the chart header and again as the legend
                // entry.
                graphics.Header = Cntx.GetStrValue(mr, "Name");
                graphics.XAxisName = SolTr.Translate("Time");
                graphics.YAxisName = SolTr.Translate("Value");

                
                // ControlParameters such as "800x600" set the width to 800 and the height to 600.
                // Any other number of parts is ignored, and a part that will not parse leaves that
                // dimension unchanged.
                if (anObject.ControlParameters != "")
                {
                    AlfaStrArray parameters = new AlfaStrArray(anObject.ControlParameters, 'x');

                    if (parameters.Count == 2)
                    {
                        try
                        {
                            graphics.Width = Int32.Parse(parameters[0]);
                        }
                        catch { }

                        try
                        {
                            graphics.Height = Int32.Parse(parameters[1]);
                        }
                        catch { }
                    }
                }

                anObject.GraphicObject = graphics;
                // The chart's own legend is turned off, and a separate legend gets one rectangle
                // in the series color.
                graphics.ShowLegend = false;
                anObject.CreateLegend().CreateGroup(Tr.TranslateMM("Indicator")).CreateRectangle(graphics.Header, newSerie.Color);

            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
