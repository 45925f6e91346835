/*
 * Turns a portfolio configuration record and per-object indicator values into bubble-chart data.
 * SolutionPortfolio owns three SolutionPortfolioAxis objects, and the calls are expected in this
 * order: Init loads the record's axis schemes, segment names, ranges and styling into the axes.
 * CreatePortfolioDataSet then evaluates each object's indicators on every axis into an X/Y/Z
 * table, and FillSvgPortfolio turns that table into chart items and scales. Throughout,
 * double.MinValue marks an undefined value or an unset bound. BusinessCapabilityPortfolio replaces
 * the indicator source and creates its schemes with indicator computation off.
 */
using System;
using AlfaCore;
using Newtonsoft.Json.Linq;
using QuanoLix;
using ZendeLin;
using PrideRen;
using System.Drawing;

namespace ITPlanSolution
{
	public class SolutionPortfolio
	{
		protected IAlfaContext cntx;

		protected SolutionPortfolioAxis xAxis;
		protected SolutionPortfolioAxis yAxis;
		protected SolutionPortfolioAxis zAxis;
		protected bool quadrantLayout;

		protected AlfaReference aspectRef = AlfaReference.Empty;
		/// <summary>
		/// Init passes this to each axis scheme, so changing it after Init has no effect on axes
		/// already set up.
		/// </summary>
		protected bool bComputeIndicators = true;

		protected string name = "";
		/// <summary>
		/// Percentage read from the record; FillSvgPortfolio divides it by 100.
		/// </summary>
		protected int transparency;
		protected int boundaryWidth = 1;

		public SolutionPortfolio(IAlfaContext aCntx)
		{
			cntx = aCntx;
			xAxis = new SolutionPortfolioAxis(aCntx);
			yAxis = new SolutionPortfolioAxis(aCntx);
			zAxis = new SolutionPortfolioAxis(aCntx);
		}

		public SolutionPortfolio(IAlfaContext aCntx, AlfaReference anAspectRef)
		{
			cntx = aCntx;
			xAxis = new SolutionPortfolioAxis(aCntx);
			yAxis = new SolutionPortfolioAxis(aCntx);
			zAxis = new SolutionPortfolioAxis(aCntx);
			aspectRef = anAspectRef;
		}

		public virtual void Dispose()
		{
			xAxis.Dispose();
			yAxis.Dispose();
			zAxis.Dispose();
		}

		public bool ComputeIndicators
		{
			get { return bComputeIndicators; }
			set { bComputeIndicators = value; }
		}

		public SolutionPortfolioAxis XAxis
		{
			get { return xAxis; }
		}

		public SolutionPortfolioAxis YAxis
		{
			get { return yAxis; }
		}

		public SolutionPortfolioAxis ZAxis
		{
			get { return zAxis; }
		}

		public bool QuadrantLayout
		{
			get { return quadrantLayout; }
			set { quadrantLayout = value; }
		}

		public AlfaReference Aspect
		{
			get { return aspectRef; }
			set { aspectRef = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public void Init(AlfaReference pRef)
		{
			// An unknown class returns with every axis lacking a scheme, so all axis values later
			// come back as double.MinValue.
			AlfaClass cls = cntx.ModelSource.FindClassById(pRef.ClassId);
			if (cls == null)
			{
				return;	// ERROR
			}
			// Collects whichever of XAxisName1..XAxisName10 exist on the class, and likewise for
			// the Y and quadrant names. Only those columns are requested below.
			AlfaStrArray xAxisProps = GetAxisNameProperties(cls, "XAxisName");
			AlfaStrArray yAxisProps = GetAxisNameProperties(cls, "YAxisName");
			AlfaStrArray quProps = GetAxisNameProperties(cls, "QuadrantName");

			AlfaStrArray colNames = new AlfaStrArray("Name,XAxis,YAxis,ZAxis,QuadrantLayout,XAxisMin,XAxisMax,YAxisMin,YAxisMax,PAxisNames,XAxisIgnoreUndefinedValues,YAxisIgnoreUndefinedValues,ZAxisIgnoreUndefinedValues,Transparency,BoundaryWidth", ',');
			colNames.Add(xAxisProps);
			colNames.Add(yAxisProps);
			colNames.Add(quProps);

			// Reads the portfolio record itself; every value below comes from row 0.
			AlfaDataSet ds = cntx.GetDataSet(pRef, colNames.ToCommaString(), "");
			if (ds.Count == 0)
			{
				return; // Should NOT happen
			}

			name = ds.GetString(0, "Name");
			xAxis.InitScheme(ds.GetReference(0, "XAxis"), bComputeIndicators, ds.GetBool(0, "XAxisIgnoreUndefinedValues"));
			yAxis.InitScheme(ds.GetReference(0, "YAxis"), bComputeIndicators, ds.GetBool(0, "YAxisIgnoreUndefinedValues"));
			zAxis.InitScheme(ds.GetReference(0, "ZAxis"), bComputeIndicators, ds.GetBool(0, "ZAxisIgnoreUndefinedValues"));
			quadrantLayout = ds.GetBool(0, "QuadrantLayout");
			if (quadrantLayout)
			{
				// Blank names are dropped before padding to four, so positions shift. For example,
				// with only QuadrantName2 = "B" the list becomes B, "", "", "", and B labels the
				// first X segment.
				AlfaStrArray quNames = GetAxisNameValues(ds, quProps);
				for (int i = quNames.Count; i < 4; i++)
				{
					quNames.Add("");
				}
				// The first two names label X segments and the last two label Y segments. Add
				// appends to whatever AxisSegNames already holds.
				xAxis.AxisSegNames.Add(quNames[0]);
				xAxis.AxisSegNames.Add(quNames[1]);
				yAxis.AxisSegNames.Add(quNames[2]);
				yAxis.AxisSegNames.Add(quNames[3]);
			}
			else
			{	// Get X-axis and Y-axis names
				AlfaStrArray axisNames = GetAxisNameValues(ds, xAxisProps);
				if (axisNames.Count == 0)
				{ // Set default names
					// Default four segment labels, used when the record gives no non-empty name
					// for this axis.
					axisNames = new AlfaStrArray(SolTr.Translate("Low") + "," + SolTr.Translate("Medium") + "," + SolTr.Translate("High") + "," + SolTr.Translate("Very High"), ',');
				}
				xAxis.AxisSegNames = axisNames;
				axisNames = GetAxisNameValues(ds, yAxisProps);
				if (axisNames.Count == 0)
				{ // Set default names
					axisNames = new AlfaStrArray(SolTr.Translate("Low") + "," + SolTr.Translate("Medium") + "," + SolTr.Translate("High") + "," + SolTr.Translate("Very High"), ',');
				}
				yAxis.AxisSegNames = axisNames;
			}
			// Stored as read. FillSvgPortfolio treats double.MinValue as meaning no explicit
			// bound.
			xAxis.AxisMin = ds.GetReal(0, "XAxisMin");
			xAxis.AxisMax = ds.GetReal(0, "XAxisMax");
			yAxis.AxisMin = ds.GetReal(0, "YAxisMin");
			yAxis.AxisMax = ds.GetReal(0, "YAxisMax");
			transparency = ds.GetInt(0, "Transparency");
			boundaryWidth = ds.GetInt(0, "BoundaryWidth");

			// The bubble-size legend captions come from the PAxisNames text.
			AlfaStrArray pAxisNames = GetPAxisLegendCaptions(ds);
			zAxis.AxisSegNames = pAxisNames;
		}

		public AlfaDataSet CreatePortfolioDataSet(AlfaDataSet dsObjects, string showProps)
		{
			AlfaDataSet ds = cntx.CreateDataSet("", "");
			ds.AddColumn("Image", AlfaValueType.String, false);
			ds.AddColumn("ToolTip", AlfaValueType.String, false);
			ds.AddColumn("XVal", AlfaValueType.Real, false);
			ds.AddColumn("YVal", AlfaValueType.Real, false);
			ds.AddColumn("ZVal", AlfaValueType.Real, false);

			int iImage = ds.Columns.IndexOf("Image");
			int iToolTip = ds.Columns.IndexOf("ToolTip");

			int iXVal = ds.Columns.IndexOf("XVal");
			int iYVal = ds.Columns.IndexOf("YVal");
			int iZVal = ds.Columns.IndexOf("ZVal");

			for (int i = 0; i < dsObjects.Count; i++)
			{
				AlfaReference aRef = dsObjects[i].Reference;
				string showText = "";
				// An empty showProps uses the default reference image; otherwise the listed
				// columns are joined with a space.
				if(showProps == "")
				{
					showText = dsObjects.GetRefImage(i, " ").Image;
				}
				else
				{
					showText = dsObjects.GetRefImage(i, showProps, " ").Image;
				}
				string toolTip = showText;


				// One indicator query runs per object, and all three axes evaluate from that same
				// result.
				AlfaDataSet ds2 = GetObjectIndicators(aRef);	// All other indicators
				double xVal = xAxis.GetValue(aRef, ds2);
				double yVal = yAxis.GetValue(aRef, ds2);
				string semVal = "";
				double zVal = zAxis.GetValue(aRef, ds2, ref semVal);
				// Example: object text "CRM", axis "Cost" and zVal 12.5 give the tooltip "CRM
				// (Cost = 12.50)". A semantic value replaces the number, and double.MinValue
				// without one shows the translated "Undefined".
				if (zAxis.Defined())
				{
					string semValText = SolTr.Translate("Undefined");
					if (zVal != double.MinValue)
					{
						semValText = zVal.ToString("N2");
					}
					if (semVal != "")
					{
						semValText = semVal;
					}

					toolTip = toolTip + " (" + zAxis.AxisName + " = " + semValText + ")";
				}
				else
				{
					zVal = 1; // size is default
				}
				AlfaDataSetRow row = ds.AddEmptyRow(aRef);
				row.Values[iImage].Set(showText);
				row.Values[iToolTip].Set(toolTip);

				// An undefined X or Y stays double.MinValue here, and FillSvgPortfolio skips such
				// rows.
				row.Values[iXVal].Set(xVal);
				row.Values[iYVal].Set(yVal);
				row.Values[iZVal].Set(zVal);
			}
			return ds;
		}

		public virtual AlfaDataSet GetObjectIndicators(AlfaReference aRef)
		{
			AlfaSql sql = new AlfaSql("Indicator", "Value,IndicatorType,EvaluationType,Object");
			// With an aspect set, only indicators of that aspect for this object are read. Without
			// one, only indicators that have no aspect are read.
			if (!aspectRef.IsEmpty)
			{
				sql.Where = "(AND Aspect Contains '" + aspectRef + "' Object Contains '" + aRef + "')";
			}
			else
			{
				sql.Where = "(AND Aspect IS NULL Object Contains '" + aRef + "')";
			}
			return cntx.GetDataSet(sql);
		}

		public void FillSvgPortfolio(AlfaPortfolioGraphics svg, AlfaDataSet ds)
		{
			// Scales start at 0..4. Data can only raise the maxima, while the minima come only
			// from this default or the configured AxisMin.
			double xAxisMinValue = 0;
			double yAxisMinValue = 0;
			double xAxisMaxValue = 4;
			double yAxisMaxValue = 4;
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference aRef = ds[i].Reference;
				string showText = ds.GetString(i, "Image");
				string toolTip = ds.GetString(i, "ToolTip");

				double xVal = ds.GetReal(i, "XVal");
				double yVal = ds.GetReal(i, "YVal");
				double zVal = ds.GetReal(i, "ZVal");

				// Rows lacking an X or Y value are left off the chart but still pass through the
				// maxima below, where double.MinValue never raises them.
				if (xVal != double.MinValue && yVal != double.MinValue)
				{
					AlfaPortfolioItem item = new AlfaPortfolioItem(xVal, yVal, zVal, showText, aRef);
					item.ToolTip = toolTip;
					// Example: transparency 40 becomes 0.4.
					item.Transparency = this.transparency / 100.0;
					item.Boundarywidth = boundaryWidth;
					svg.PortfolioData.Add(item);
				}
				yAxisMaxValue = Math.Max(yAxisMaxValue, yVal);
				xAxisMaxValue = Math.Max(xAxisMaxValue, xVal);
			}
			// Set scales for X and Y axis
			if (xAxis.AxisMin != double.MinValue)
			{
				xAxisMinValue = xAxis.AxisMin;
			}
			if (xAxis.AxisMax != double.MinValue)
			{
				xAxisMaxValue = xAxis.AxisMax;
			}
			// The bounds are swapped when the maximum does not exceed the minimum. For example,
			// AxisMin 5 with no AxisMax and data up to 3 keeps the maximum at 4, giving MinX = 4
			// and MaxX = 5.
			if (xAxisMaxValue > xAxisMinValue)
			{
				svg.MinX = xAxisMinValue;
				svg.MaxX = xAxisMaxValue;
			}
			else
			{
				svg.MinX = xAxisMaxValue;
				svg.MaxX = xAxisMinValue;
			}


			if (yAxis.AxisMin != double.MinValue)
			{
				yAxisMinValue = yAxis.AxisMin;
			}
			if (yAxis.AxisMax != double.MinValue)
			{
				yAxisMaxValue = yAxis.AxisMax;
			}
			if (yAxisMaxValue > yAxisMinValue)
			{
				svg.MinY = yAxisMinValue;
				svg.MaxY = yAxisMaxValue;
			}
			else
			{
				svg.MinY = yAxisMaxValue;
				svg.MaxY = yAxisMinValue;
			}
			svg.QuadrantLayout = QuadrantLayout;
			svg.XAxisName = xAxis.AxisName;
			svg.XZones = xAxis.AxisSegNames;
			svg.YAxisName = yAxis.AxisName;
			svg.YZones = yAxis.AxisSegNames;
			svg.BubbleSizeLegendText = zAxis.AxisSegNames;
			svg.PowerAxisName = zAxis.AxisName;
		}

		private AlfaStrArray GetAxisNameProperties(AlfaClass aClass, string prefix)
		{
			const int AXIS_NAMES_MAX = 10;		// Nr of possible Axis Name Properties
			AlfaStrArray result = new AlfaStrArray();
			for (int i = 0; i < AXIS_NAMES_MAX; i++)
			{
				// Probes prefix1..prefix10 and keeps only the properties the class defines, in
				// numeric order.
				string propName = prefix + (i + 1).ToString();
				AlfaProperty prop = aClass.GlobalProperties.Find(propName);
				if (prop != null)
				{
					result.Add(propName);
				}
			}
			return result;
		}

		private AlfaStrArray GetAxisNameValues(AlfaDataSet ds, AlfaStrArray props)
		{
			AlfaStrArray result = new AlfaStrArray();
			for (int i = 0; i < props.Count; i++)
			{
				string axisName = ds.GetString(0, props[i]);
				result.Add(axisName);
			}
			// Iterates backwards so removals do not skip entries. Gaps collapse, so Low, "", High
			// becomes Low, High.
			for (int i = result.Count - 1; i >= 0; i--)
			{
				if (result[i] == "")
				{
					result.RemoveAt(i);
				}
			}
			return result;
		}

		private AlfaStrArray GetPAxisLegendCaptions(AlfaDataSet ds)
		{
			string xml = ds.GetString(0, "PAxisNames");
			AlfaStrArray result = new AlfaStrArray();
			if (!string.IsNullOrEmpty(xml))
			{
				// An empty or missing PAxisNames leaves the caption list empty.
				result.SetFromText(xml);
			}
			return result;
		}
	}

	public class SolutionPortfolioAxis
	{
		private IAlfaContext cntx;

		/// <summary>
		/// Null when the axis has no scheme. Defined and both GetValue overloads rely on this.
		/// </summary>
		private PrioScheme scheme;
		private AlfaReference schemeRef = AlfaReference.Empty;

		private string axisName = "";
		private AlfaStrArray axisSegNames = new AlfaStrArray();
		/// <summary>
		/// double.MinValue here means no explicit bound was configured.
		/// </summary>
		private double axisMin = double.MinValue;
		private double axisMax = double.MinValue;

		public SolutionPortfolioAxis(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

		public void Dispose()
		{
		}

		public bool Defined()
		{
			return scheme != null;
		}

		public AlfaReference SchemeRef
		{
			get { return schemeRef; }
			set { schemeRef = value; }
		}

		public PrioScheme Scheme
		{
			get { return scheme; }
			set { scheme = value; }
		}

		public string AxisName
		{
			get { return axisName; }
			set { axisName = value; }
		}

		public AlfaStrArray AxisSegNames
		{
			get { return axisSegNames; }
			set { axisSegNames = value; }
		}

		public double AxisMin
		{
			get { return axisMin; }
			set { axisMin = value; }
		}

		public double AxisMax
		{
			get { return axisMax; }
			set { axisMax = value; }
		}

		public void InitScheme(AlfaReference aRef, bool bComputeIndicators, bool bIgnoreUndefinedValues)
		{
			schemeRef = aRef;
			// An empty reference leaves the scheme null and the axis name unchanged, so the axis
			// stays undefined.
			if (!schemeRef.IsEmpty)
			{
				scheme = new PrioScheme(cntx);
				scheme.ComputeIndicators = bComputeIndicators;
				scheme.IgnoreUndefinedValues = bIgnoreUndefinedValues;
				scheme.Read(schemeRef);
				axisName = scheme.Name;
			}
		}

		public double GetValue(AlfaReference aBaseRef, AlfaDataSet dsIndicators)
		{
			if (scheme != null)
			{
				return scheme.GetValue(aBaseRef, dsIndicators, true);
			}
			else
			{
				// double.MinValue signals that the axis has no value for the object.
				return double.MinValue;
			}
		}

		public double GetValue(AlfaReference aBaseRef, AlfaDataSet dsIndicators, ref string aSemValue)
		{
			// Reset first so callers get "" whenever no scheme supplies a semantic value.
			aSemValue = "";
			if (scheme != null)
			{
				return scheme.GetValue(aBaseRef, dsIndicators, true, ref aSemValue);
			}
			else
			{
				return double.MinValue;
			}
		}
	}

	public class BusinessCapabilityPortfolio : SolutionPortfolio
	{
		private IndicatorTypeFlag indFlag = IndicatorTypeFlag.Current;

		public BusinessCapabilityPortfolio(IAlfaContext aCntx, IndicatorTypeFlag aFlag)
			: base(aCntx)
		{
			indFlag = aFlag;
			// Set before Init runs, so every axis scheme is created with ComputeIndicators off.
			this.bComputeIndicators = false;
		}

		public IndicatorTypeFlag IndicatorFlag
		{
			get { return indFlag; }
			set { indFlag = value; }
		}

		public override AlfaDataSet GetObjectIndicators(AlfaReference aRef)
		{
			AlfaSql sql = new AlfaSql("CapabilityIndicator", "Value,IndicatorType,EvaluationType,Object");
			// Reads the object's CapabilityIndicator rows marked Main that carry the configured
			// flag as an integer. Unlike the base query, the aspect reference is not used.
			sql.Where = "(AND Aspect IS NULL Object Contains '" + aRef + "' Main = true Flag = " + ((int)indFlag).ToString() + ")";
			return cntx.GetDataSet(sql);
		}
	}
}
