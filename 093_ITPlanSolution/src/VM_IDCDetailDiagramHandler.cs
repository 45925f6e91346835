/*
 * Builds a per-period chart for one goal's year: a header row of period names, coloured tolerance
 * bands around each period's target, dots for actual and target values, polylines joining them,
 * and a small legend. OnGetData reads the goal and template from the presentation object's base
 * reference and collects actual and target values per period. It then derives a vertical scale
 * from their combined range and draws everything through GetValuePosition and DrawLightRectangle.
 * Both helpers read maxVal, rate and headerSize, which OnGetData sets earlier in the same call, so
 * their results are only meaningful after the scale is computed. Exceptions are recorded on the
 * object's error state rather than rethrown.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class VM_IDCDetailDiagramHandler : AlfaExecutable
	{
        const string showProps = "Value,TargetValue,TimePeriodBegin,TimePeriodEnd";
        AlfaReference goal = AlfaReference.Empty;
        int iYear = int.MinValue;
        /// <summary>
        /// Tolerance percentages read from the template; they are applied relative to each period's
        /// target value.
        /// </summary>
        double devRed = 0;
        double devYellow = 0;
        AlfaDiagram aDiagram = null;
        TimePeriodicity takt = TimePeriodicity.None;
        /// <summary>
        /// Selects the band layout in the drawing loop; only "Exact", "Above" and "Below" draw
        /// bands, and any other text draws dots and lines without bands.
        /// </summary>
        string trgDirect = "Exact";
        /// <summary>
        /// Pixels per value unit, set as body height divided by the value range.
        /// </summary>
        double rate = 0;
        /// <summary>
        /// Height stays 5; the width chosen per periodicity is reused as the column width for
        /// header boxes, bands, legend boxes and the diagram width.
        /// </summary>
        AlfaDSize headerSize = new AlfaDSize(0, 5);
        /// <summary>
        /// Only the Y coordinates of the two body points are set and read.
        /// </summary>
        AlfaDPoint bodyTopPos = new AlfaDPoint(0, 0);
        AlfaDPoint bodyBottomPos = new AlfaDPoint(0, 0);
        AlfaDSize bodySize = new AlfaDSize(0, 0);
        /// <summary>
        /// MaxValue and MinValue serve as "not yet set" markers during the range scan; each is
        /// replaced by the first present value, or by 0 if none is found.
        /// </summary>
        double maxVal = double.MaxValue;
        double minVal = double.MinValue;
        /// <summary>
        /// Both series colours are black, so the target series is told apart only by its dotted pen
        /// style.
        /// </summary>
        Color targetColor = Color.Black;
        Color currentColor = Color.Black;
        

        public VM_IDCDetailDiagramHandler()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDiagram anObject)
		{

			// The early returns below leave anObject.Diagram unassigned, because the diagram is
			// only attached at the very end.
			try
			{
                // Retrieve the goal and the template
                AlfaDataSet ds = Cntx.GetDataSet(anObject.BaseReference, "Goal,Template", "");
                if (ds.Count == 0) return;
                goal = ds.GetReference(0, "Goal");
                AlfaReference template = ds.GetReference(0, "Template");
                ds = Cntx.GetDataSet(goal, "EvaluationPeriodicity,Year", "");
                if (ds.Count == 0) return;
                iYear = ds.GetInt(0, "Year");
                String takstr = ds.GetString(0, "EvaluationPeriodicity");
                takt = ValueManager30.ParsePeriodicity(takstr);
                // One row per period of iYear at the goal's evaluation periodicity; each row's Tag
                // is read later for the period start.
                AlfaDataSet periods = ValueManager30.CreatePeriodDataSet(Cntx, takt, DateTime.Now, iYear, iYear, false);
                aDiagram = anObject.CreateDiagram();
                // create top header
                switch (takt)
                {
                    // Column width per period; any other periodicity keeps the initial width of 0,
                    // which makes every header box and band zero wide.
                    case TimePeriodicity.Quarterly:
                        headerSize.Width = 90;
                        break;
                    case TimePeriodicity.Monthly:
                        headerSize.Width = 30;
                        break;
                    case TimePeriodicity.Weekly:
                        headerSize.Width = 30;
                        break;
                }
                AlfaDPoint topPos = new AlfaDPoint(0, 0);
                for (int i = 0; i < periods.Count; i++)
                {
                    String name = periods.GetString(i, "Name");
                    // For example "January" becomes "JAN"; names of three characters or fewer are
                    // kept unchanged.
                    if (name.Length > 3)
                    {
                        name = name.Substring(0, 3).ToUpperInvariant();
                    }
                    AlfaDiagramTextBox textBox = (AlfaDiagramTextBox)aDiagram.CreateObject("Text Box");
                    textBox.Text = name;
                    textBox.TextAttr.Name = "Tahoma";
                    textBox.TextAttr.Size = 8;
                    textBox.PenAttr.Color = Color.White;
                    textBox.BackColor = Color.Gainsboro;
                    textBox.SetPosition(new AlfaDRect(topPos, headerSize), false);
                    // Boxes are placed side by side, so box i starts at x = i * width.
                    topPos = new AlfaDPoint(topPos.X + headerSize.Width, 0);
                }
                // get goal data - deviations
                ds = Cntx.GetDataSet(template, "DeviationYellow,DeviationRed,TargetDirection", "");
                // Deviations are percentages of the target. DeviationYellow bounds the green band
                // and DeviationRed bounds the yellow band. This reads row 0 after checking the
                // count first.
                if (ds.Count == 0) return;
                devYellow = ds.GetReal(0, "DeviationYellow");
                devRed = ds.GetReal(0, "DeviationRed");
                trgDirect = ds.GetString(0, "TargetDirection");
                // get indicators
                AlfaDataSet ind = ValueManager30.GetGoalPublicIndicators(Cntx, goal,
                    template, "Value,TargetValue,TimePeriodBegin,TrafficLight", "TimePeriodBegin");
                // Three parallel arrays indexed by period; a period without an indicator row still
                // gets an entry (double.MinValue and "") so the indexes stay aligned with the
                // header columns.
                AlfaRealArray values = new AlfaRealArray(periods.Count);
                AlfaRealArray targetValues = new AlfaRealArray(periods.Count);
                AlfaStrArray lightColor = new AlfaStrArray(periods.Count);
                for (int i = 0; i < periods.Count; i++)
                {
                    // Element 0 of the Tag array is the period start, matched exactly against the
                    // indicators' TimePeriodBegin.
                    DateTime period = ((DateTime[])periods[i].Tag)[0];
                    AlfaDataSetRow row = ind.FindRowByValue("TimePeriodBegin", new AlfaDateTimeValue(period));
                    double val = double.MinValue;
                    double trgVal = double.MinValue;
                    string light = "";
                    if (row != null)
                    {
                        // Column indexes follow the requested column list: 0 is Value, 1
                        // TargetValue, 3 TrafficLight.
                        val = row.GetReal(0);
                        trgVal = row.GetReal(1);
                        light = row.GetString(3);
                    }
                    values.Add(val);
                    targetValues.Add(trgVal);
                    lightColor.Add(light);
                    // Only periods with both values present widen the range. For example, value 90
                    // with target 100 and value 110 with target 100 give maxVal 110 and minVal 90.
                    if (val != double.MinValue && trgVal != double.MinValue)
                    {
                        if (this.maxVal != double.MaxValue)
                        {
                            this.maxVal = Math.Max(this.maxVal, val);
                        }
                        else
                        {
                            this.maxVal = val;
                        }
                        this.maxVal = Math.Max(this.maxVal, trgVal);
                        if (this.minVal != double.MinValue)
                        {
                            this.minVal = Math.Min(this.minVal, val);
                        }
                        else
                        {
                            this.minVal = val;
                        }
                        this.minVal = Math.Min(this.minVal, trgVal);
                    }
                }
                // No complete period was found, so the range collapses to 0..0 and is widened
                // below.
                if (this.maxVal == double.MaxValue)
                {
                    this.maxVal = 0;
                }
                if (this.minVal == double.MinValue)
                {
                    this.minVal = 0;
                }

                // With header height 5 this gives a body from Y 6 to Y 110, which is 104 units
                // tall; its width is one column per period.
                bodyTopPos.Y = headerSize.Height + 1;
                bodyBottomPos.Y = bodyTopPos.Y + 104;
                bodySize.Height = bodyBottomPos.Y - bodyTopPos.Y;
                bodySize.Width = headerSize.Width * periods.Count;
                // When every present value equals the target and all are the same, or when nothing
                // is present (both ends 0), maxVal-minVal is 0. The range is then widened by one
                // on each side so the rate stays finite.
                if (maxVal == minVal)
                {
                    maxVal += 1;
                    minVal -= 1;
                }
                // Example: maxVal 120 and minVal 80 give rate = 104 / 40 = 2.6 units per value.
                rate = bodySize.Height / (maxVal - minVal);
                AlfaDiagramLine aLine;

                //  create target and value lines
                aLine = (AlfaDiagramLine)aDiagram.CreateObject("Line");
                // The legend sits below the body: a dotted target sample at +7 and a solid current
                // sample at +10, each labelled by a text box to its right.
                aLine.Points.Add(new AlfaDPoint(5, bodyBottomPos.Y + 7));
                aLine.Points.Add(new AlfaDPoint(30, bodyBottomPos.Y + 7));
                aLine.PenAttr.Color = targetColor;
                aLine.PenAttr.Width = 2;
                aLine.PenAttr.Style = DashStyle.Dot;
                AlfaDiagramTextBox textBox1 = (AlfaDiagramTextBox)aDiagram.CreateObject("Text Box");
                textBox1.Text = "Target";
                textBox1.TextAttr.Name = "Tahoma";
                textBox1.TextAttr.Size = 8;
                textBox1.PenAttr.Color = Color.Transparent;
                textBox1.BackColor = Color.Transparent;
                textBox1.SetPosition(new AlfaDRect(new AlfaDPoint(35, bodyBottomPos.Y + 4), headerSize), false);
                aLine = (AlfaDiagramLine)aDiagram.CreateObject("Line");
                aLine.Points.Add(new AlfaDPoint(5, bodyBottomPos.Y + 10));
                aLine.Points.Add(new AlfaDPoint(30, bodyBottomPos.Y + 10));
                aLine.PenAttr.Color = currentColor;
                aLine.PenAttr.Width = 2;
                AlfaDiagramTextBox textBox2 = (AlfaDiagramTextBox)aDiagram.CreateObject("Text Box");
                textBox2.Text = "Current";
                textBox2.TextAttr.Name = "Tahoma";
                textBox2.TextAttr.Size = 8;
                textBox2.PenAttr.Color = Color.Transparent;
                textBox2.BackColor = Color.Transparent;
                textBox2.SetPosition(new AlfaDRect(new AlfaDPoint(35, bodyBottomPos.Y + 7), headerSize), false);

                // determine diagram size
                int diagramHeight = (int)(headerSize.Height + bodySize.Height + 30);
                Size diagramSize = new Size((int)(headerSize.Width * periods.Count), diagramHeight);
                aDiagram.FormatSize = diagramSize;

                // create diagram entries
                AlfaDPoint prevPoint = new AlfaDPoint(double.MinValue, double.MinValue);
                AlfaDPoint prevTrgPoint = new AlfaDPoint(double.MinValue, double.MinValue);
                bool valid = false;
                AlfaDPointArray points = new AlfaDPointArray();
                AlfaDPointArray trgPoints = new AlfaDPointArray();
                // xw is the horizontal centre of the current column; it starts at half a column
                // and advances one column per period.
                double xw = headerSize.Width / 2;
                AlfaDiagramObjectArray toFront = new AlfaDiagramObjectArray();
                for (int i = 0; i < values.Count; i++)
                {
                    valid = false;
                    // get actual and target values
                    double val = values[i];
                    double trgVal = targetValues[i];
                    // check values to be present
                    if (val != double.MinValue && trgVal != double.MinValue)
                    {
                        // Bands are drawn only for periods with both values; left is the column's
                        // left edge.
                        double left = i * (headerSize.Width);
                        // draw green/yellow/red rectangles
                        double pct = trgVal / 100.0;
                        switch (trgDirect)
                        {
                            case "Exact":
                                {
                                    // Exact example with target 100, devYellow 10 and devRed 20:
                                    // green covers 90..110, yellow covers 110..120 and 80..90, and
                                    // red fills the rest; every edge is clamped to the body.
                                    double valTop = GetValuePosition(pct * (100 + this.devYellow));
                                    valTop = Math.Max(valTop, bodyTopPos.Y);
                                    double valBottom = GetValuePosition(pct * (100 - this.devYellow));
                                    valBottom = Math.Min(valBottom, bodyBottomPos.Y);
                                    DrawLightRectangle(aDiagram, left, valTop, valBottom, "Green");
                                    // Yellow and red above are drawn only when the green band
                                    // stops short of the body top; otherwise there is no room left
                                    // above it.
                                    if (valTop > bodyTopPos.Y)
                                    {
                                        double topY = GetValuePosition(pct * (100 + this.devRed));
                                        double bottomY = valTop;
                                        topY = Math.Max(topY, bodyTopPos.Y);
                                        DrawLightRectangle(aDiagram, left, topY, bottomY, "Yellow");
                                        if (topY > bodyTopPos.Y)
                                        {
                                            DrawLightRectangle(aDiagram, left, bodyTopPos.Y, topY, "Red");
                                        }
                                    }
                                    // Mirror of the upper branch for the space between the green
                                    // band and the body bottom.
                                    if (valBottom < bodyBottomPos.Y)
                                    {
                                        double topY = valBottom;
                                        double bottomY = GetValuePosition(pct * (100 - this.devRed));
                                        bottomY = Math.Min(bottomY, bodyBottomPos.Y);
                                        DrawLightRectangle(aDiagram, left, topY, bottomY, "Yellow");
                                        if (bottomY < bodyBottomPos.Y)
                                        {
                                            DrawLightRectangle(aDiagram, left, bottomY, bodyBottomPos.Y, "Red");
                                        }
                                    }
                                    break;
                                }
                            case "Above":
                                {
                                    // Above treats every higher value as good: green runs from the
                                    // body top down to the target less devYellow percent, and
                                    // yellow and red fill the space below.
                                    double valTop = bodyTopPos.Y;
                                    double valBottom = GetValuePosition(pct * (100 - this.devYellow));
                                    valBottom = Math.Min(valBottom, bodyBottomPos.Y);
                                    DrawLightRectangle(aDiagram, left, valTop, valBottom, "Green");
                                    if (valBottom < bodyBottomPos.Y)
                                    {
                                        double topY = valBottom;
                                        double bottomY = GetValuePosition(pct * (100 - this.devRed));
                                        bottomY = Math.Min(bottomY, bodyBottomPos.Y);
                                        DrawLightRectangle(aDiagram, left, topY, bottomY, "Yellow");
                                        if (bottomY < bodyBottomPos.Y)
                                        {
                                            DrawLightRectangle(aDiagram, left, bottomY, bodyBottomPos.Y, "Red");
                                        }
                                    }
                                    break;
                                }
                            case "Below":
                                {
                                    // Below mirrors Above: green runs from the target plus
                                    // devYellow percent down to the body bottom, and yellow and
                                    // red fill the space above.
                                    double valTop = GetValuePosition(pct * (100 + this.devYellow));
                                    valTop = Math.Max(valTop, bodyTopPos.Y);
                                    double valBottom = bodyBottomPos.Y;
                                    DrawLightRectangle(aDiagram, left, valTop, valBottom, "Green");
                                    if (valTop > bodyTopPos.Y)
                                    {
                                        double topY = GetValuePosition(pct * (100 + this.devRed));
                                        double bottomY = valTop;
                                        topY = Math.Max(topY, bodyTopPos.Y);
                                        DrawLightRectangle(aDiagram, left, topY, bottomY, "Yellow");
                                        if (topY > bodyTopPos.Y)
                                        {
                                            DrawLightRectangle(aDiagram, left, bodyTopPos.Y, topY, "Red");

                                        }
                                    }
                                    break;
                                }
                        }
                        // get points
                        double posY = GetValuePosition(val);
                        prevPoint = new AlfaDPoint(xw-1, posY);
                        posY = GetValuePosition(trgVal);
                        prevTrgPoint = new AlfaDPoint(xw-1, posY);
                        // Each dot is a 2x2 circle whose top-left corner is (xw-1, posY), so its
                        // centre is (xw, posY+1); the polyline points add 1 to match, so the lines
                        // pass through the dot centres.
                        AlfaDRect aRect = new AlfaDRect(prevPoint, new AlfaDSize(2, 2));
                        AlfaDiagramCircle aCircle = (AlfaDiagramCircle)aDiagram.CreateObject("Circle");
                        aCircle.SetPosition(aRect, false);
                        aCircle.ToolTip = val.ToString();
                        String cellColor = lightColor[i];
                        Color backColor = Color.Blue;
                        if (cellColor != "")
                        {
                            backColor = ValueManager30.GetColor(cellColor);
                        }
                        aCircle.BackColor = currentColor;
                        aCircle.PenAttr.Color = Color.Transparent;
                        toFront.Add(aCircle);
                        aRect = new AlfaDRect(prevTrgPoint, new AlfaDSize(2, 2));
                        aCircle = (AlfaDiagramCircle)aDiagram.CreateObject("Circle");
                        aCircle.SetPosition(aRect, false);
                        aCircle.ToolTip = trgVal.ToString();
                        aCircle.BackColor = targetColor;
                        aCircle.PenAttr.Color = Color.Transparent;
                        toFront.Add(aCircle);
                        // The points are buffered rather than drawn at once, so consecutive
                        // present periods form one polyline.
                        points.Add(new AlfaDPoint(prevPoint.X + 1, prevPoint.Y + 1));
                        trgPoints.Add(new AlfaDPoint(prevTrgPoint.X + 1, prevTrgPoint.Y + 1));
                        valid = true;
                    }
                    else
                    {
                        // value not available
                        valid = false;
                    }
                    // check if current lines should be closed
                    if (!valid)
                    {
                        // line broken, draw line
                        if (points.Count > 1)
                        {
                            // A gap ends the current run: a run of two or more points becomes a
                            // polyline, a lone point keeps only its dots, and clearing both
                            // buffers below starts the next run fresh.
                            AlfaDiagramLine line = (AlfaDiagramLine)aDiagram.CreateObject("Line");
                            line.PenAttr.Color = currentColor;
                            line.PenAttr.Width = 2;
                            for (int j = 0; j < points.Count; j++)
                            {
                                line.Points.Add(points[j]);
                            }
                        }
                        if (trgPoints.Count > 1)
                        {
                            AlfaDiagramLine line = (AlfaDiagramLine)aDiagram.CreateObject("Line");
                            line.PenAttr.Color = targetColor;
                            line.PenAttr.Width = 2;
                            line.PenAttr.Style = DashStyle.Dot;
                            for (int j = 0; j < trgPoints.Count; j++)
                            {
                                line.Points.Add(trgPoints[j]);
                            }
                        }
                        points.Clear();
                        trgPoints.Clear();
                    }
                    // go to next period
                    xw += headerSize.Width;
                }
                // check if line needs to be closed after last value
                if (points.Count > 1)
                {
                    // Flushes the run still open after the last period, using the same two-point
                    // minimum as inside the loop.
                    AlfaDiagramLine line = (AlfaDiagramLine)aDiagram.CreateObject("Line");
                    line.PenAttr.Color = currentColor;
                    line.PenAttr.Width = 2;
                    for (int j = 0; j < points.Count; j++)
                    {
                        line.Points.Add(points[j]);
                    }
                }
                if (trgPoints.Count > 1)
                {
                    AlfaDiagramLine line = (AlfaDiagramLine)aDiagram.CreateObject("Line");
                    line.PenAttr.Color = targetColor;
                    line.PenAttr.Width = 2;
                    line.PenAttr.Style = DashStyle.Dot;
                    for (int j = 0; j < trgPoints.Count; j++)
                    {
                        line.Points.Add(trgPoints[j]);
                    }
                }
                // Each dot is moved to the end of the diagram's object list, after every band
                // rectangle and polyline created above.
                for (int i = 0; i < toFront.Count; i++)
                {
                    AlfaDiagramObject obj = toFront[i];
                    int index = aDiagram.Objects.IndexOf(obj);
                    if (index >= 0)
                    {
                        aDiagram.Objects.RemoveAt(index);
                        aDiagram.Objects.Add(obj);
                    }
                }
                // The diagram is attached only once every step has succeeded.
                anObject.Diagram = aDiagram;
            }
			catch (Exception e)
			{
				// Any failure is stored on the presentation object, and no diagram is attached.
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

        private double GetValuePosition(double aVal)
        {
            // Maps a value to a Y coordinate, with higher values placed higher: maxVal maps to 6
            // (the body top) and minVal to 6 + 104 = 110 (the body bottom). With the range 80..120
            // from above, 100 maps to 20 * 2.6 + 6 = 58.
            return (this.maxVal - aVal) * rate + 6;
        }
        private AlfaDiagramRectObj DrawLightRectangle(AlfaDiagram aDiagram, double left, double top, double bottom, String aColor)
        {
            // The rectangle spans one column; it starts 2 units below top and is bottom - top
            // tall.
            AlfaDPoint pos = new AlfaDPoint(left, top+2);
            AlfaDSize size = new AlfaDSize(headerSize.Width, bottom - top);
            AlfaDiagramRectObj rect = (AlfaDiagramRectObj)aDiagram.CreateObject("Rectangle");

            // The colour comes from ValueManager30 by band name ("Green", "Yellow" or "Red").
            rect.BackColor = ValueManager30.GetColor(aColor);
            rect.PenAttr.Color = Color.Transparent;
            rect.SetPosition(new AlfaDRect(pos, size), false);
            return rect;

        }

    }
}
