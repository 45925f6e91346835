/*
 * Renders a widget presentation as a fixed-size div sized from the widget root control. It holds
 * one child element per root child, each built by ViewPanel.CreateControl and sized by its Dock
 * and dimensions. The root's borders, background and radius go on this div through the
 * SetBordersFromControl override, while any other control uses the base behaviour. A hidden SVG
 * with four corner marker rectangles is appended for drill-down selection. Child creation shares
 * the tabIndex counter by reference, and an optional script registers a BriritorWidget under a
 * variable derived from the presentation.
 */
using System.Drawing;
using System.Globalization;

using QuanoLix;
using PrideRen;
using PrideRen.Html;




namespace TelbeVo
{
	public class WidgetPresentationControl : POControl
	{


		/// <summary>
		/// The same class name is also written literally into the script built in
		/// AddEmbededScripts.
		/// </summary>
		public const string WidgetInteractiveClassName = "widget_active";

		protected WidgetPresentationControl(IContentProvider anOwner, AlfaPresentationWidget aWidget) : base(anOwner, aWidget)
		{
		}

		private AlfaPresentationWidget widgetPresentation
		{
			// presObj is cast to the widget presentation type.
			get { return (AlfaPresentationWidget)presObj; }
		}

		public override void CreateContent(bool bInsertScript)
		{
			base.CreateContent(bInsertScript);

			AlfaControl widgetRootControl = widgetPresentation.WidgetRootControl;

			// The root's size becomes fixed pixels, so a width of 300 gives "300px".
			Style["width"] = widgetRootControl.Width.ToString() + "px";
			Style["height"] = widgetRootControl.Height.ToString() + "px";
			
			Style["overflow"] = "hidden";
			// The root control is passed here, so the override below takes its widget-specific
			// branch.
			SetBordersFromControl(widgetRootControl);

			SetColorsFromControl(widgetRootControl);

			foreach (AlfaControl ctrl in widgetRootControl.Controls)
			{
				// tabIndex is passed by reference, so each child advances the shared counter;
				// children that yield null are skipped.
				GenericControl cnt = ViewPanel.CreateControl(Owner, ctrl, true, ref tabIndex);
				if (cnt != null)
				{
					AlfaCssStylesCollection styles = cnt.Style;
					
					// Fill children copy the widget's own pixel size; other children get a width
					// or height only when that value is positive, and otherwise keep what their
					// control set.
					if (ctrl.Dock == "Fill")
					{
						styles["width"] = this.Style["width"];
						styles["height"] = this.Style["height"];
					}
					else
					{
						if (ctrl.Width > 0)
						{
							styles["width"] = ctrl.Width.ToString() + "px";
						}
						if (ctrl.Height > 0)
						{
							styles["height"] = ctrl.Height.ToString() + "px";
						}
					}

					Controls.Add(cnt);
				}
			}

			CreateWidgetDrillDownSelector();
			
			if (bInsertScript)
			{
				AddEmbededScripts();
			}
		}

		public override void SetBordersFromControl(IAlfaStyle aCtrl)  
		{
			//Widget drilldown does not support component borders. Widget instead has its margin (white space around) also always white. So just use that value to set widget border params
			if (aCtrl == widgetPresentation.WidgetRootControl)
			{
				AlfaControlStyle s = aCtrl.Style;

				// Each side is written only when defined, so a Border of 2 with color #336699
				// gives "2px solid #336699" and undefined sides get no rule.
				if (s.BorderLeft.IsDefined) Style["border-left"] = s.BorderLeft.Border.ToString() + "px solid " + ColorTranslator.ToHtml(s.BorderLeft.Color);
				if (s.BorderRight.IsDefined) Style["border-right"] = s.BorderRight.Border.ToString() + "px solid " + ColorTranslator.ToHtml(s.BorderRight.Color);
				if (s.BorderTop.IsDefined) Style["border-top"] = s.BorderTop.Border.ToString() + "px solid " + ColorTranslator.ToHtml(s.BorderTop.Color);
				if (s.BorderBottom.IsDefined) Style["border-bottom"] = s.BorderBottom.Border.ToString() + "px solid " + ColorTranslator.ToHtml(s.BorderBottom.Color);

				if (s.BgColor != Color.Empty)
					Style["background-color"] = ColorTranslator.ToHtml(s.BgColor);

				// The radius is formatted invariantly, so the CSS always gets digits in the
				// invariant format.
				if (s.BorderRadius > 0)
					Style["border-radius"] = s.BorderRadius.ToString(CultureInfo.InvariantCulture) + "px";
			}
			else
			{
				base.SetBordersFromControl(aCtrl);
			}

			
		}

		public static WidgetPresentationControl Create (IContentProvider anOwner, AlfaPresentationWidget aPresentationWidget)
		{
			WidgetPresentationControl ret = new WidgetPresentationControl(anOwner, aPresentationWidget);
			return ret;
		}
		
		
		// ================================================================================================
		// Widget drilldown
		// ================================================================================================

		private void CreateWidgetDrillDownSelector()
		{
			// The SVG has zero width and height and display none, so it takes no space in the
			// layout.
			GenericControl svgControl = CreateControl("svg");

			var attrs = svgControl.Attributes;
			attrs["xmlns"] = xmlNS;

			attrs["width"] = "0px";
			attrs["height"] = "0px";

			svgControl.Style["display"] = "none";

			svgControl.AddClass("svg_selector");

			var markerStyle = owner.GuiScheme.MatrixVisualSelectionLayout;

			// One rectangle is created for each of the four corner classes, all with the same
			// size, color and opacity from the scheme.
			foreach (string markerClassName in _drillDownMarkerClasses)
			{
				GenericControl markerRectangle = CreateMarkerRectangle (svgControl, markerStyle);
				markerRectangle.AddClass(markerClassName);
			}

		}

		private static readonly string[] _drillDownMarkerClasses = new[] {
				"mark_top_left", 
				"mark_top_right", 
				"mark_bottom_left", 
				"mark_bottom_right"};


		static private GenericControl CreateMarkerRectangle (GenericControl anSvgCtrl, AlfaGuiScheme.VisualSelectionLayout aMarkerStyle)
		{
			GenericControl ctrl = anSvgCtrl.CreateControl("rect");
			AlfaHtmlAttributesCollection attrs = ctrl.Attributes;
			
			// The chained assignments put every marker at 0,0 and make it a square whose side is
			// MarkerWidthAndHeight.
			attrs["x"] = attrs["y"] = "0" ;
			attrs["width"] = attrs["height"] = aMarkerStyle.MarkerWidthAndHeight.ToString(CultureInfo.InvariantCulture);

			attrs["stroke-width"] = "0";
			attrs["fill"] = ColorTranslator.ToHtml (aMarkerStyle.MarkerColor);

			// Invariant formatting keeps a decimal point in the attribute, so 0.5 stays "0.5"
			// under any culture.
			attrs["opacity"] = aMarkerStyle.Opacity.ToString(CultureInfo.InvariantCulture);

			return ctrl;
		}

		// ================================================================================================

		private void AddEmbededScripts()
		{
			// varName is assigned here, right before use, and the script declares it with a
			// leading underscore.
			varName = GetControlJsVarName(widgetPresentation);

			// With varName "w1", PO.Id "p2" and ID "c9", this gives var _w1 = new
			// BriritorWidget('p2', 'c9', true, 'widget_active');
			string res = "var _" + varName + " = new BriritorWidget('" + PO.Id + "', '" + ID + "', true, 'widget_active');\n";
			owner.AddContentObject(string.Empty, null, res);
		}
	}
}
