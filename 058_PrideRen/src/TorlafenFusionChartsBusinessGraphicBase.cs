using System;
using QuanoLix;
using QuanoLix.Utilities;

namespace PrideRen
{
	/// <summary>
	/// Represents a base for a business chart that can be displayed
	/// as an HTML5 object.
	/// </summary>
	/// <remarks>
	/// The implementation relies on the part of Fusion Tools.NET
	/// Lib that is responsible for rendering FusionCharts. Some
	/// basic functionality like handling click events is also provided
	/// by Fusion Tools.NET Lib.
	/// </remarks>
	public abstract class AlfaFusionChartsBusinessGraphicBase 
		 : AlfaSvgChartBusinessGraphics
	{
		#region Constants

		private const string chartJsonPropName = "chart";
		/// <summary>
		/// The handler defers the publication notice by 10 ms through window.setTimeout, so it
		/// fires after the chart's own rendered event has returned; the same script is used for the
		/// FusionCharts rendered event and the DevExpress onDrawn option.
		/// </summary>
		private const string onRenderedHandlerScript= "function() {window.setTimeout(function() {"
			+ "alfapublicationservices.notifyObjectRendered();},10);}";

		#endregion

		#region Protected methods

		protected abstract Newtonsoft.Json.Linq.JObject CreateFusionChartJSON (int aWidth, int aHeight, bool bCockpit);

		protected abstract string GetFusionChartName ();

		protected static string SanitizeStringForJson(string source)
		{
			if (!source.HasContent())
			{
				return string.Empty;
			}

			// Just replace angle brackets by preventing from replacing a newline into "<br/>"
			return new System.Text.StringBuilder(source)
				.Replace("<", "&lt;")
				.Replace(">", "&gt;")
				.ToString();
		}

		#endregion

		#region Protected properties

		/// <summary>
		/// This determines whether the business chart is implemented by DevExpress.
		/// </summary>
		protected virtual bool IsDevExpressChartImplemented => false;

		/// <summary>
		/// Specifies the web client vendor to be used to render this business chart.
		/// </summary>
		public AlfaCore.SolutionOptions.ChartWebClientVendor WebClientVendor
		{
			get
			{
				if (!IsDevExpressChartImplemented)
				{
					return AlfaCore.SolutionOptions.ChartWebClientVendor.FusionCharts;
				}

				var options = AlfaCore.SolutionOptionsManager.GetOptions(presObject.ModelSource.Context);
				var vendor = options.BusinessChartWebClientVendor;
				return vendor;
			}
		}

		/// <summary>
		/// When overridden by a sub-class returns a value representing
		/// the web client interactivity handling that is used by
		/// the class that implements this business chart.
		/// </summary>
		protected virtual FusionChartsInteractiviyHandlingType InteractiviyHandlingType 
		{
			get { return FusionChartsInteractiviyHandlingType.OnClick; }
		}

		#endregion

		#region Private methods

		private void AddDataPlotHandlingAttribute (Newtonsoft.Json.Linq.JObject aChartObject)
		{
			if (!aChartObject.ContainsKey (chartJsonPropName))
			{
				return;
			}

			var chartPropValue = aChartObject [chartJsonPropName];
			if (chartPropValue == null)
			{
				return;
			}

			// FusionCharts gets "0" when the link property carries the click, and "1" when the
			// data plot click event should be raised instead, matching how
			// AddFusionChartLinkJsonProperty writes the item.
			chartPropValue ["handleDataPlotClickEvent"] = InteractiviyHandlingType
				== FusionChartsInteractiviyHandlingType.OnClick ? "0" : "1";
		}

		protected void AddDevExpressChartNavigationProperty (
			Newtonsoft.Json.Linq.JObject anObject,
			AlfaSvgBusinessGraphicItem anItem)
		{
			RegisterDevExpressChartNavigationLink (anItem,
				item => anObject ["torlafenId"] = item.Reference.ToString ());
		}

		protected void RegisterDevExpressChartNavigationLink (
			AlfaSvgBusinessGraphicItem anItem,
			System.Action<AlfaSvgBusinessGraphicItem> registerNavigationAction)
		{
			// Web export renders a static picture, so no link item is created and no navigation is
			// registered unless web export is disabled.
			if (presObject.RenderForWebExport != WebExportRenderingOptions.None)
			{
				return;
			}

			// An item is navigable only through a reference or a view; with neither, nothing is
			// created or registered.
			if (anItem.Reference.IsEmpty
					&& string.IsNullOrEmpty (anItem.View))
			{
				return;
			}

			CreateLinkItem (anItem);
			registerNavigationAction (anItem);
		}

		protected void AddFusionChartLinkJsonProperty (
			Newtonsoft.Json.Linq.JObject anObject,
			AlfaSvgBusinessGraphicItem anItem)
		{
			if (presObject.RenderForWebExport != WebExportRenderingOptions.None)
			{
				return;
			}

			if (anItem.Reference.IsEmpty
				&& string.IsNullOrEmpty(anItem.View))
			{
				return;
			}

			CreateLinkItem (anItem);
			// Dashes in the link reference become 'x', so the id passed into the inline script or
			// stored as torlafenId carries no '-' characters.
			string linkId = anItem.LinkRef.ToString().Replace ('-', 'x');
			if (InteractiviyHandlingType == FusionChartsInteractiviyHandlingType.OnClick)
			{
				anObject ["link"] = "javascript: " + ClientObjectVariableName + ".OnClickItem('"
					+ linkId + "');";
			}
			else
			{
				anObject ["torlafenId"] = linkId;
			}
		}

		protected void AddFusionChartsLinkAttribute (
			System.Text.StringBuilder sb,
			AlfaSvgBusinessGraphicItem anItem)
		{
			if (anItem.Reference.IsEmpty
				&& string.IsNullOrEmpty(anItem.View))
			{
				return;
			}

			CreateLinkItem (anItem);
			// The quotes are written as backslash plus quote, so this fragment is meant to sit
			// inside a string that is already quoted.
			sb.Append(" link=\\\"javascript: ")
				.Append(ClientObjectVariableName)
				.Append (".OnClickItem('")
				.Append(anItem.LinkRef)
				.Append ("');\\\"")
				;
		}

		/// <summary>
		/// Applies the application GUI scheme to the specified JSON
		/// </summary>
		private void ApplyApplicationGUIScheme (Newtonsoft.Json.Linq.JObject aBusinessChartObject)
		{
			// Do it for now only for the chart
			if (!aBusinessChartObject.ContainsKey (chartJsonPropName))
			{
				return;
			}

			// Set the app font family
			var appFontFamily = presObject?.ModelSource.GuiScheme.AppFontFamily;
			if (appFontFamily.IsEmptyOrNull ())
			{
				return;
			}

			var chart = aBusinessChartObject [chartJsonPropName];
			chart ["baseFont"] = appFontFamily;
			chart ["outCnvBaseFont"] = appFontFamily;
		}

		#endregion

		#region Public methods

		protected virtual Newtonsoft.Json.Linq.JObject CreateDevExpressChartJSON (int aWidth, int aHeight, bool bCockpit)
		{
			return null;
		}

		public virtual MibeNor.Model.Response.AlfaControlModels.Chart.PlainChartModel
			CreateDevExpressChartModel (int aWidth, int aHeight, bool bShowTitleAndLegend)
		{
			return null;
		}

		public Newtonsoft.Json.Linq.JObject CreateFusionChartsOptionsModel (string targetConainerId, int aWidth, int aHeight, bool bShowTitleAndLegend)
		{
			var sFusionChartName = GetFusionChartName ();
			// The cockpit flag is the inverse of showing title and legend.
			var chartJson = CreateFusionChartJSON (aWidth, aHeight, !bShowTitleAndLegend);

			// Both steps change only the "chart" member of the returned JSON, so they must run
			// before it is wrapped into dataSource below.
			AddDataPlotHandlingAttribute (chartJson);
			ApplyApplicationGUIScheme (chartJson);

			// JObject implements IDictionary, so we could write like this
			// as well. A JSON property type is identified by its value type.

			var result = new Newtonsoft.Json.Linq.JObject {
				{"type", sFusionChartName },
				{"id", FusionChartsObjectID },
				{"width", "100%"},
				{"height", "100%" },
				{ "renderAt", targetConainerId },
				{ "dataFormat", "json"},
				{ "dataSource", chartJson}
			};

			return result;
		}

		public Newtonsoft.Json.Linq.JObject CreateDevExpressChartClientObject (int aWidth, int aHeight, bool bCockpit)
		{
			if (WebClientVendor == AlfaCore.SolutionOptions.ChartWebClientVendor.DevExpress)
			{
				var jsonObj = CreateDevExpressChartJSON (aWidth, aHeight, bCockpit);
				// This throws a NullReferenceException if a subclass picks DevExpress as vendor
				// without overriding CreateDevExpressChartJSON, because the default returns null.
				jsonObj ["onDrawn"]
					= new Newtonsoft.Json.Linq.JRaw (onRenderedHandlerScript);
				return jsonObj;
			}
			return null;
		}

		public string CreateFusionChartsClientScript (string targetId,
			int aWidth, int aHeight, bool bCockpit)
		{
			// Link items are cleared before the options are built, so the links created while
			// building them are fresh for this render.
			if (PresentationObject.RenderForWebExport == WebExportRenderingOptions.None)
			{
				Clear ();
			}

			var sb = new System.Text.StringBuilder ();
			// Registration comes first, so the publication service waits for the rendered notice
			// that is sent later from onRenderedHandlerScript.
			sb.AppendLine ("alfapublicationservices.registerRenderingObject();");
			sb.AppendLine ("FusionCharts.ready(function() {");
			// bCockpit is negated again here, so CreateFusionChartJSON receives the original
			// cockpit value.
			var optionsObject = CreateFusionChartsOptionsModel (targetId, aWidth, aHeight, ! bCockpit);

			// In web export only the rendered notice is wired; click handlers are left out because
			// no links were created.
			if (PresentationObject.RenderForWebExport != WebExportRenderingOptions.None)
			{
				optionsObject ["events"] = new Newtonsoft.Json.Linq.JObject {
						{
							"rendered",
							new Newtonsoft.Json.Linq.JRaw(onRenderedHandlerScript)
						}
					};
			}
			else
			{
				var fctNotifyRenderingHandler = "function(eventObj){ " + ClientObjectVariableName
					+ ".OnClickChart(eventObj); }";
				var fctNotifyDataPlotRenderingHandler = "function(eventObj){ " + ClientObjectVariableName
					+ ".OnDataPlotClick(eventObj); }";
				var fctNotifyLinkRenderingHandler = "function(eventObj){ " + ClientObjectVariableName
					+ ".OnLinkClick(eventObj); }";

				var eventsProp = new Newtonsoft.Json.Linq.JObject
				{
					{ "chartClick", new Newtonsoft.Json.Linq.JRaw (fctNotifyRenderingHandler) },
					{ "dataPlotClick", new Newtonsoft.Json.Linq.JRaw (fctNotifyDataPlotRenderingHandler) },
					{ "linkClick", new Newtonsoft.Json.Linq.JRaw (fctNotifyLinkRenderingHandler) },
					{ "rendered", new Newtonsoft.Json.Linq.JRaw (onRenderedHandlerScript) },
				};

				optionsObject ["events"] = eventsProp;
			}

			sb.Append("var vChart=new FusionCharts(")
				.Append(optionsObject.ToString ())
				.AppendLine (").render();");

			sb.AppendLine("});");
			return sb.ToString();
		}

		protected string ReplaceAngleBrackets(string aStr)
		{
			aStr = aStr.Replace("<", "&lt;");
			aStr = aStr.Replace(">", "&gt;");
			return aStr;
		}

		protected void SetRenderSpecificProperties (Newtonsoft.Json.Linq.JObject aJObject)
		{
			// If the animation is disabled, the web animation also
			// should be disabled
			if (presObject.RenderForWebExport.HasFlag (
				WebExportRenderingOptions.DisableAnimation) || ! presObject.IsAnimationEnabled)
			{
				aJObject ["defaultAnimation"] = "0";
				aJObject ["animation"] = "0";
			}
		}

		protected void SetRenderSpecificPropertiesForDevExpressChart (Newtonsoft.Json.Linq.JObject aJObject)
		{
			SetRenderSpecificProperties (bEnabled =>
			{
				if (!bEnabled)
				{
					aJObject ["animation"] = new Newtonsoft.Json.Linq.JObject { { "enabled", false } };
				}
			});
		}

		protected void SetRenderSpecificProperties (System.Action<bool> onEnableOrDisableAnimation)
		{
			// If the animation is disabled, the web animation also
			// should be disabled
			bool bAnimationIsEnabled = !presObject.RenderForWebExport.HasFlag(
				WebExportRenderingOptions.DisableAnimation) && presObject.IsAnimationEnabled;

			// Enable / disable animation as requested
			onEnableOrDisableAnimation (bAnimationIsEnabled);
		}

		protected void SetLabelOrientationJSONProperties(Newtonsoft.Json.Linq.JObject aJObject)
		{
			// Any other orientation leaves the label attributes unset, so the chart defaults
			// apply.
			switch (LabelOrientation)
			{
				case LabelOrientation.Auto:
					{
						aJObject["labelDisplay"] = "auto";
						break;
					}
				case LabelOrientation.Diagonal:
					{
						aJObject["labelDisplay"] = "rotate";
						aJObject["slantLabels"] = "1";
						aJObject["useEllipsesWhenOverflow"] = "1";
						break;
					}
				case LabelOrientation.Vertical:
					{
						aJObject["labelDisplay"] = "rotate";
						aJObject["slantLabels"] = "0";
						aJObject["useEllipsesWhenOverflow"] = "1";
						break;
					}
			}
		}
		#endregion

		protected enum FusionChartsInteractiviyHandlingType
		{
			OnClick,
			OnDataPlotClick
		}

		/// <summary>
		/// Each instance gets a new "fc_"-prefixed base-36 id, so several charts on one page do not
		/// share a FusionCharts id.
		/// </summary>
		public string FusionChartsObjectID { get; }
			= "fc_" + QuanoLix.Cryptography.Base36Utility.CreateBase36Guid ();

		public AlfaFusionChartsBusinessGraphicBase ()
		{
			bSupportSvgExport = true;
		}
	}
}
