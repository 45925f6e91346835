/*
 * Supplies a sample horizontal bar chart for a business-graphics view. The chart has one series
 * with three items, constructed with 1, 2 and 3, each linked to a different graphic view. The
 * chart is built afresh on each data request and cast to the SVG chart type that the presentation
 * object holds. A navigation hook names two actions but does nothing for either.
 */
using System;
using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using static PrideRen.AlfaBarchartGraphics;
using System.Collections;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ITPlanSolution
{
	[AlfaClassAttribute("ViewHandler")]
	public class TestBusinessGraphicHandler : AlfaExecutable 
	{
		[AlfaMethodAttribute("ViewHandler", "OnGetPresentationData")]
        public void OnGetBarChart(AlfaPresentationBusinessGraphics anObject)
        {
            anObject.GraphicObject = (AlfaSvgChartBusinessGraphics)CreateBarchart();
        }

        private AlfaBarchartGraphics CreateBarchart()
        {
            AlfaBarchartGraphics bmap = new AlfaBarchartGraphics();
            bmap.EnableNavigation = true;
            bmap.ShowLegend = true;
            bmap.ShowTooltip = true;
            bmap.SelectionEnabled = true;


            // Labels are added in the same order as items, so the nth label belongs to the nth
            // item.
            AlfaBarchartSerie serie1 = new AlfaBarchartSerie("Name");
            AlfaBarchartItem item = new AlfaBarchartItem(1);
            item.View = "View=GraphicView:ObjectObligations";
            serie1.Items.Add(item);
            bmap.BarchartData.Labels.Add("Value 1");

            // The first item gets a temporary instance reference, the second gets one that is also
            // its LinkRef, and the third gets neither.
            item.Reference = Cntx.CreateTmpInstance("CntxSystemClass").Reference;

            item = new AlfaBarchartItem(2);
            item.View = "View=GraphicView:ObjectEvaluation";
            serie1.Items.Add(item);
            bmap.BarchartData.Labels.Add("Value 2");

            item.Reference = Cntx.CreateTmpInstance("CntxSystemClass").Reference;
            item.LinkRef = item.Reference;
            
            item = new AlfaBarchartItem(3);
            item.View = "View=GraphicView:ObjectMandates";
            serie1.Items.Add(item);
            bmap.BarchartData.Labels.Add("Value 3");
            

            // The series carries its own view in addition to the views on its items.
            serie1.View = "View=GraphicView:ObjectAssignments";

            bmap.Horizontal = true;
            bmap.BarSeriesPlacement = BarSeriesPlacementType.Beside;
            bmap.WriteValues = true;
            bmap.CumulativeValues = true;
            bmap.ValueTagFormat = "#0";

            // Assigning the clone gives the style its own copy of the value-tag text attributes,
            // detached from the object it was cloned from.
            TextAttributes ta = (TextAttributes)bmap.Style.ValueTagsTextAttributes.Clone();
            bmap.Style.ValueTagsTextAttributes = ta;
            ObjectColorMap colorMap = bmap.GetColorMap();
            // The series is added to the chart only after all three items are in it.
            bmap.BarchartData.Series.Add(serie1);

            return bmap;
        }

        [AlfaMethodAttribute("ViewHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Both named actions just break, and any other name falls through the switch
                // untouched.
                switch (anInfo.Name)
                {
                    case "Navi1":
                        break;

                    case "Navi2":
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
