/*
 * Builds and runs a report view that draws a percentage distribution chart from query results.
 * CreateView sets up the view: a parameters panel with a submit button, and a business-graphics
 * control wired to OnGetData and OnExecuteAction with a show/hide list button. When data is
 * requested, the handler reads the control's XML once into a PercentageDistributionReportDef. It
 * turns each row of the main query into a chart item through ItemFactory, and runs the optional
 * title and subtitle queries through CaptionInfoFactory. The definition class reads and writes
 * that XML and exposes its queries for translation scanning and query listing.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class PercentageDistributionReportViewHandler : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
	{
		#region Defines

		/// <summary>
		/// CreateView adds a button with this name, OnExecuteAction matches on it and
		/// ConfigureListControlButton looks it up by it, so all three must agree.
		/// </summary>
		private const string ShowHideListButtonName = "btnShowHideList";

		#endregion
		/// <summary>
		/// Stays null until Init runs; OnGetData and OnExecuteAction both call Init first when
		/// _initialized is false.
		/// </summary>
		private PercentageDistributionReportDef _reportDef;
		/// <summary>
		/// Once set, the parsed definition is kept, so the list toggle made in OnExecuteAction
		/// survives to later OnGetData calls on the same handler instance.
		/// </summary>
		private bool _initialized = false;

		#region Public Methods
		/// <summary>
		/// Returns the first control of type Presentation with subtype BusinessGraphics, which is
		/// the kind of control CreateView adds. Returns null for a null view definition or when no
		/// such control exists.
		/// </summary>
		public static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			if (aViewDef == null)
				return null;

			return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "BusinessGraphics");
		}

		/// <summary>
		/// Parses the graphic control's XML into a fresh definition and scans each non-empty query
		/// for translatable strings. With no view definition or an empty control XML, the result is
		/// an empty array.
		/// </summary>
		public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
		{
			AlfaStrArray aStrArray = new AlfaStrArray();

			if (aReport.ViewDef == null)
				return aStrArray;

			AlfaControlDef graphicControlDef = GetGraphicControlDef(aReport.ViewDef);
			if (graphicControlDef == null || graphicControlDef.XmlDef.IsEmptyOrNull())
				return aStrArray;

			PercentageDistributionReportDef reportDef = new PercentageDistributionReportDef();
			reportDef.ReadXml(graphicControlDef.XmlDef);

			// The null-conditional skips null query defs, and HasContent drops empty query texts,
			// so a report without title or subtitle queries scans only its main query.
			foreach (string query in reportDef.AllQueryDefs.Select(el => el?.Query).Where(qr => qr.HasContent()))
			{
				// A failing query is logged at debug level and skipped, so the remaining queries
				// are still scanned.
				try
				{
					AlfaTranslationScanner.ScanReportQuery(query, aStrArray, Cntx.ModelSource);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Report, e.Message, e);
				}
			}

			return aStrArray;
		}

		/// <summary>
		/// Registers every non-null query definition with the query info object, labelled with the
		/// definition's Name. Owners that are not AlfaReport, and reports without graphic XML, add
		/// nothing.
		/// </summary>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			AlfaReport aReport = aQueryInfoObj.Owner as AlfaReport;
			if (aReport == null)
				return;

			AlfaControlDef graphicControlDef = GetGraphicControlDef(aReport.ViewDef);
			if (graphicControlDef == null || graphicControlDef.XmlDef.IsEmptyOrNull())
				return;

			PercentageDistributionReportDef reportDef = new PercentageDistributionReportDef();
			reportDef.ReadXml(graphicControlDef.XmlDef);

			foreach (ReportQueryDef queryDef in reportDef.AllQueryDefs.Where(qd => qd != null))
			{
				try
				{
					aQueryInfoObj.AddQuery(queryDef, string.Format(SolTr.Translate("'{0}' Query"), reportDef.Name));
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.Report, e.Message, e);
				}
			}
		}
		#endregion
		#region Create View
		/// <summary>
		/// Builds the complete view definition for a report and stores it on the report both as an
		/// object and as serialized XML.
		/// </summary>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
		{
			AlfaViewDef viewDef = new AlfaViewDef()
			{
				CanCreateBookmark = true,
				OwnerTag = aReport,
				Name = "Report_View",
				Caption = aReport.Caption.TranslateMM(),
				SaveContext = true,
				Type = AlfaViewDef.Types.GraphicView,
				DesignType = AlfaViewDef.DesignTypes.Undefined,
				Accessibility = AlfaAccessibility.Read,
				ObjectViewMode = ObjectViewMode.Workspace,
				AssemblyName = typeof(PercentageDistributionReportViewHandler).Assembly.GetName().Name,
				AssemblyClass = typeof(PercentageDistributionReportViewHandler).FullName
			};
			viewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

			// Counter for top-level controls: the panel gets tab index 0 and the graphic control
			// 1. The submit button sits inside the panel and uses its own index 0.
			int tabIndex = 0;

			AlfaControlDef parametersPanelCD = new AlfaControlDef()
			{
				Name = "ParametersPanel",
				Collapsable = true,
				Type = "Panel",
				Dock = "Top",
				Height = 87,
				TabIndex = tabIndex++
			};
			viewDef.Controls.Add(parametersPanelCD);

			AlfaControlDef submitButtonCD = new AlfaControlDef()
			{
				Name = "SubmitButton",
				Type = "Button",
				DefaultButton = true,
				Height = 20,
				Width = 100,
				Caption = "Update",
				Submit = true,
				Left = 300,
				Top = 20,
				TabIndex = 0
			};
			submitButtonCD.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
			parametersPanelCD.Controls.Add(submitButtonCD);

			// Links the graphic control's Source to the presentation definition's Name, so both
			// must use the same value.
			string DefaultPresentationName = "PO1";
			AlfaControlDef graphicControlDef = new AlfaControlDef()
			{
				Name = "PercentageDistributionList",
				Type = "Presentation",
				SubType = "BusinessGraphics",
				Dock = "Fill",
				RefreshOnSubmit = true,
				Source = DefaultPresentationName,
				TabIndex = tabIndex++
			};
			// The second arguments match the AlfaMethod attributes on OnGetData and
			// OnExecuteAction below, which is how the control reaches this handler.
			graphicControlDef.Methods.Add(new AlfaMethod("OnGetData", "OnGetPresentationData"));
			graphicControlDef.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
			viewDef.Controls.Add(graphicControlDef);

			AlfaPresentationDef presentationDef = new AlfaPresentationDef()
			{
				Name = DefaultPresentationName,
				AssemblyName = string.Empty,
				AssemblyClass = string.Empty,
				HasActionButton = false,
				HasDeleteButton = false,
				HasDetachButton = false,
				HasEditButton = false,
				HasShowButton = false,
				HasExportButton = true,
				HasNavigateButton = true,
				HasToolBar = true,
				HasCaptionBar = true,
				HasZoomButton = false
			};
			viewDef.PresentationObjects.Add(presentationDef);

			AlfaPresentationItemDef artifactItem = new AlfaPresentationItemDef("Artifact")
			{
				CanDelete = false,
				CanDetach = false,
				CanEdit = false,
				CanShow = false,
				CanNavigate = true
			};
			presentationDef.Items.Add(artifactItem);

			// The initial caption fits the ShowItemsList default of true.
			// ConfigureListControlButton rewrites it whenever a chart is built.
			presentationDef.Buttons.Add(new AlfaButton(ButtonOperation.ExecuteMethod)
			{
				Transaction = false,
				ApplyTo = "System",
				RescanAfterExecution = true,
				Caption = "Hide List",
				Name = ShowHideListButtonName
			});
			
			// A publication control is inserted only when the report has publication definitions.
			if (aReport.PublicationDefs.Count > 0)
			{
				aReport.InsertPublicationControl(viewDef, graphicControlDef);
			}

			// Both the object and its XML are assigned, so the stored View text matches ViewDef.
			aReport.ViewDef = viewDef;
			aReport.View = viewDef.WriteXml();
		}
		#endregion Create View
		#region View Events
		/// <summary>
		/// Reads the base artifact reference from the view context, but uses the presentation's
		/// master reference instead whenever that is not empty. Any exception is recorded in the
		/// object's error state instead of propagating.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				// When bExecute is false, nothing is drawn and the existing graphic object is left
				// as it is.
				if (!bExecute)
					return;

				AlfaReference artefactRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
				AlfaReference masterRef = anObject.MasterReference;
				if (!masterRef.IsEmpty)
					artefactRef = masterRef;

				if (!_initialized)
					Init(anObject);

				CreateGraphics(anObject, artefactRef, anObject.ContextReference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// The show/hide list button only flips ShowItemsList. The chart and the button caption
		/// pick up the new value the next time CreateGraphics runs. Every other action goes to the
		/// base handler.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == ShowHideListButtonName)
				{
					if (!_initialized)
						Init(anObject);
					_reportDef.ShowItemsList = !_reportDef.ShowItemsList;
				}
				else
				{
					base.OnExecuteAction(anObject, anInfo);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
		#endregion View Events
		#region Private
		/// <summary>
		/// Copies the definition's layout into a new chart and fills it from the main query. Width
		/// and bar height are copied only when positive, and colors only when not Color.Empty, so
		/// otherwise the chart keeps its own defaults.
		/// </summary>
		private void CreateGraphics(AlfaPresentationBusinessGraphics anObject, AlfaReference anArtefactRef, AlfaReference aContextReference)
		{
			PercentageDistributionGraphics chart = new PercentageDistributionGraphics();

			if (_reportDef.Width > 0)
				chart.Width = _reportDef.Width;
			if (_reportDef.ForegroundColor != Color.Empty)
				chart.TextColor = _reportDef.ForegroundColor;
			if (_reportDef.BackgroundColor != Color.Empty)
				chart.BackgroundColor = _reportDef.BackgroundColor;
			if (_reportDef.BorderColor != Color.Empty)
				chart.BorderColor = _reportDef.BorderColor;

			// Presentation mode, list visibility and the two spacings are copied without checks,
			// so zero spacing reaches the chart as is.
			chart.PresentationMode = _reportDef.ReportPresentationMode;
			if (_reportDef.BarHeight > 0)
				chart.BarHeight = _reportDef.BarHeight;
			if (_reportDef.CircleDiameterInWidthPct > 0)
				chart.CircleDiameterPctOfWidth = _reportDef.CircleDiameterInWidthPct;
			chart.ShowList = _reportDef.ShowItemsList;
			chart.SpaceBetweelListRows = _reportDef.SpaceBetweenListRows;
			chart.SpaceBetweenGraphicsAndList = _reportDef.SpaceBetweenGraphicsAndList;

			// A null or empty main result returns early. GraphicObject and the button caption then
			// stay as they were.
			AlfaDataSet graphDataSet = GetDataSet(anObject, _reportDef.QueryDef, anArtefactRef, aContextReference);
			if (AlfaDataSet.IsNullOrEmpty(graphDataSet))
				return;

			// Column indexes are resolved once per dataset, and each row is mapped to an item in
			// row order.
			ItemFactory factory = new ItemFactory(graphDataSet, _reportDef);
			foreach (var item in graphDataSet.Rows.Enumerate().Select(factory.CreateItem))
			{
				chart.PortfolioData.Add(item);
			}

			// Title and subtitle queries run only when their text is non-empty. Both reuse the
			// graphDataSet variable, since the main rows are already turned into items.
			if (_reportDef.TitleQueryDef.Query.HasContent())
			{
				graphDataSet = GetDataSet(anObject, _reportDef.TitleQueryDef, anArtefactRef, aContextReference);
				chart.Title = CaptionInfoFactory.GetCaption(graphDataSet, _reportDef);
			}

			if (_reportDef.SubtitleQueryDef.Query.HasContent())
			{
				graphDataSet = GetDataSet(anObject, _reportDef.SubtitleQueryDef, anArtefactRef, aContextReference);
				chart.Subtitle = CaptionInfoFactory.GetCaption(graphDataSet, _reportDef);
			}

			ConfigureListControlButton(anObject);

			anObject.GraphicObject = chart;
		}

		private void ConfigureListControlButton(AlfaPresentationBusinessGraphics anObject)
		{
			AlfaButton btn = anObject.FindButtonByName(ShowHideListButtonName);
			if (btn == null)
				return;
			
			btn.Caption = _reportDef.ShowItemsList ? SolTr.Translate("Hide List") : SolTr.Translate("Show List");

		}

		/// <summary>
		/// A missing control or empty XML leaves every setting at its default, and still marks the
		/// handler as initialized.
		/// </summary>
		private void Init(AlfaPresentationObject anObject)
		{
			_reportDef = new PercentageDistributionReportDef();
			string reportDef = anObject?.Control?.XmlDef;
			if (reportDef.HasContent())
			{
				_reportDef.ReadXml(reportDef);
			}
			_initialized = true;
		}

		#endregion
		#region Factories
		/// <summary>
		/// Maps dataset rows to chart items using column indexes looked up once by the configured
		/// column names.
		/// </summary>
		private class ItemFactory
		{
			/// <summary>
			/// -1 marks a column with no configured name. CreateItem reads a column only when its
			/// index is zero or more.
			/// </summary>
			int LabelColIndex = -1;
			int ItemColorColIndex = -1;
			int ValueColIndex = -1;
			int ItemReferenceColIndex = -1;
			int ItemViewColIndex = -1;
			int ToolTipColIndex = -1;

			internal ItemFactory(AlfaDataSet aDs, PercentageDistributionReportDef aReportDef)
			{
				AlfaStrArray Cols = aDs.Columns;
				if (aReportDef.LabelColName.HasContent())
					LabelColIndex = Cols.IndexOf(aReportDef.LabelColName);
				if (aReportDef.ItemColorColName.HasContent())
					ItemColorColIndex = Cols.IndexOf(aReportDef.ItemColorColName);
				if (aReportDef.ValueColName.HasContent())
					ValueColIndex = Cols.IndexOf(aReportDef.ValueColName);
				if (aReportDef.ItemReferenceColName.HasContent())
					ItemReferenceColIndex = Cols.IndexOf(aReportDef.ItemReferenceColName);
				if (aReportDef.ItemViewColName.HasContent())
					ItemViewColIndex = Cols.IndexOf(aReportDef.ItemViewColName);
				if (aReportDef.ToolTipColName.HasContent())
					ToolTipColIndex = Cols.IndexOf(aReportDef.ToolTipColName);
			}

			/// <summary>
			/// Fills each item from the configured columns. Unconfigured ones keep their defaults:
			/// empty text, view and tooltip, Color.Empty, and the row's own Reference when no
			/// reference column is set.
			/// </summary>
			internal PercentageDistributionGraphics.PercentageDistributionGraphicsItem CreateItem(AlfaDataSetRow aRow)
			{
				string Caption = string.Empty;
				System.Drawing.Color color = System.Drawing.Color.Empty;
				// double.MinValue remains the value when no value column is configured.
				double value = double.MinValue;
				
				AlfaReference reference = ItemReferenceColIndex >= 0 ? aRow.GetReference(ItemReferenceColIndex) : aRow.Reference;
				string view = string.Empty;
				
				if (LabelColIndex >= 0)
					Caption = aRow.GetString(LabelColIndex, true);
				if (ItemColorColIndex >= 0)
					color = aRow.GetColorValueSafe(ItemColorColIndex);
				if (ValueColIndex >= 0)
					value = aRow.GetValueAsDoubleSafe(ValueColIndex);
				if (ItemViewColIndex >= 0)
					view = aRow.GetString(ItemViewColIndex, true);

				string toolTip = ToolTipColIndex >= 0 ? aRow.GetString(ToolTipColIndex, true) : string.Empty;

				return new PercentageDistributionGraphics.PercentageDistributionGraphicsItem()
				{
					Text = Caption,
					Color = color,
					Value = value,
					View = view,
					Reference = reference,
					ToolTip = toolTip
				};
			}
		}

		/// <summary>
		/// Builds title and subtitle captions from the first row of a query result.
		/// </summary>
		private class CaptionInfoFactory
		{
			internal static PercentageDistributionGraphics.CaptionInfo GetCaption(AlfaDataSet aDs, PercentageDistributionReportDef aReportDef)
			{
				PercentageDistributionGraphics.CaptionInfo captionInfo = new PercentageDistributionGraphics.CaptionInfo();
				// A null or empty result gives a CaptionInfo with all default values.
				if (AlfaDataSet.IsNullOrEmpty(aDs))
					return captionInfo;

				int textContentColIndex = aReportDef.TextContentColName.HasContent() ? aDs.GetColIndex(aReportDef.TextContentColName) : -1;
				int textFontSizeColIndex = aReportDef.TextFontSizeColName.HasContent() ? aDs.GetColIndex(aReportDef.TextFontSizeColName) : -1;
				int textColorColIndex = aReportDef.TextColorColName.HasContent() ? aDs.GetColIndex(aReportDef.TextColorColName) : -1;
				// Only the first row is used; any further rows are ignored.
				AlfaDataSetRow row = aDs[0];

				if (textContentColIndex >= 0)
				{
					captionInfo.Content = row.GetString(textContentColIndex, true);
				}

				if (textFontSizeColIndex >= 0)
				{
					// GetReal returns a double, which is narrowed to float for the font size.
					captionInfo.FontSize = (float)row.GetReal(textFontSizeColIndex);
				}

				if (textColorColIndex >= 0)
				{
					captionInfo.TextColor = row.GetColorValueSafe(textColorColIndex);
				}

				return captionInfo;
			}
		}
		#endregion Factories
	}

	/// <summary>
	/// Holds the chart settings, the column names and the three queries. Instances are filled from
	/// the control XML by ReadXml and written back by WriteXml.
	/// </summary>
	public class PercentageDistributionReportDef : IAlfaXmlSerializable, IReportQuery
	{
		#region Consts
		public const string XMLTAG = "PercentageDistributionReportDef";
		#endregion Consts
		#region Properties
		public string Name { get; set; } = string.Empty;
		public int Width { get; set; } = 200;
		public int BarHeight { get; set; } = 20;
		public double CircleDiameterInWidthPct { get; set; } = 80;
		public Color ForegroundColor { get; set; } = Color.Empty;
		public Color BackgroundColor { get; set; } = Color.Empty;
		public Color BorderColor { get; set; } = Color.Empty;
		/// <summary>
		/// Without a parsable attribute, this keeps the enum's default value.
		/// </summary>
		public PercentageDistributionGraphics.DistributionPresentationMode ReportPresentationMode { get; set; }
		public bool ShowItemsList { get; set; } = true;
		public int SpaceBetweenListRows { get; set; } = 2;
		public int SpaceBetweenGraphicsAndList { get; set; } = 2;

		public string XmlElementTag => XMLTAG;
		/// <summary>
		/// These three properties all read and write the main QueryDef.Query. The setters trim the
		/// value, so assigning null throws.
		/// </summary>
		public string NativeSqlEditor { get => QueryDef.Query; set => QueryDef.Query = value.Trim(); }
		public string AQLEditor { get => QueryDef.Query; set => QueryDef.Query = value.Trim(); }
		public string Query { get => QueryDef.Query; set => QueryDef.Query = value.Trim(); }

		/// <summary>
		/// Yields main, title and subtitle queries in that order. Callers filter out null entries.
		/// </summary>
		public IEnumerable<ReportQueryDef> AllQueryDefs => new ReportQueryDef[]
			{
				QueryDef,
				TitleQueryDef,
				SubtitleQueryDef
			}.ToEnumerable();
		#endregion Properties
		#region XML Methods
		public ReportQueryDef QueryDef { get; set; } = new ReportQueryDef();
		public string LabelColName { get; set; } = string.Empty;
		public string ItemColorColName { get; set; } = string.Empty;
		public string ValueColName { get; set; } = string.Empty;
		public string ItemReferenceColName { get; set; } = string.Empty;
		public string ItemViewColName { get; set; } = string.Empty;
		public string ToolTipColName { get; set; } = string.Empty;
		public string TextColorColName { get; set; } = string.Empty;
		public string TextFontSizeColName { get; set; } = string.Empty;
		public string TextContentColName { get; set; } = string.Empty;
		/// <summary>
		/// These preset names are what ReadXml matches to route a Query element back to the title
		/// or subtitle. Any other name lands in QueryDef.
		/// </summary>
		public ReportQueryDef TitleQueryDef { get; set; } = new ReportQueryDef {Name = "TitleQueryDef"};
		public ReportQueryDef SubtitleQueryDef { get; set; } = new ReportQueryDef { Name = "SubtitleQueryDef" };

		/// <summary>
		/// Reads the first element and, if it is the XMLTAG element, hands the reader to
		/// ReadXml(XmlReader). Empty or null input leaves all properties unchanged.
		/// </summary>
		public void ReadXml(string aDef)
		{
			if (aDef.IsEmptyOrNull())
				return;

			XmlTextReader xr = null;
			StringReader sr = null;
			try
			{
				sr = new StringReader(aDef);
				xr = new XmlTextReader(sr);

				while (xr.Read())
				{
					switch (xr.NodeType)
					{
						case XmlNodeType.Element:
							if (xr.Name == XMLTAG)
							{
								ReadXml(xr);
							}
							break;

						case XmlNodeType.EndElement:
							// The first end tag that reaches this loop ends parsing.
							return; // we are done
					}
				}
			}
			finally
			{
				// Both readers are closed even when parsing throws. Parse exceptions still
				// propagate, since there is no catch.
				if (sr != null)
					sr.Close();
				if (xr != null)
					xr.Close();
			}
		}

		/// <summary>
		/// Expects the reader on the definition element. Attributes are read first, then Query
		/// child elements until the element's end tag.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			int ii;
			// Copy attributes
			for (ii = 0; ii < reader.AttributeCount; ii++)
			{
				reader.MoveToAttribute(ii);
				string attrName = reader.Name;
				switch (attrName)
				{
					// An attribute value that fails to parse is swallowed, so the property keeps
					// its previous value. For example, Width="abc" leaves Width at 200.
					case "Width":
						try
						{
							Width = XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;
					case "BarHeight":
						try
						{
							BarHeight = XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;
					case "CircleDiameterInWidthPct":
						try
						{
							CircleDiameterInWidthPct = XmlConvert.ToDouble(reader.Value);
						}
						catch
						{
						}
						break;
					case "ForegroundColor":
						try
						{
							ForegroundColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch
						{
						}
						break;
					case "BackgroundColor":
						try
						{
							BackgroundColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch
						{
						}
						break;
					case "BorderColor":
						try
						{
							BorderColor = AlfaColorTranslator.FromHtml(reader.Value);
						}
						catch
						{
						}
						break;
					// Column names are copied verbatim with no validation; a name missing from the
					// dataset is only detected when the factories look it up.
					case "LabelColName":
						LabelColName = reader.Value;
						break;
					case "ItemColorColName":
						ItemColorColName = reader.Value;
						break;
					case "ValueColName":
						ValueColName = reader.Value;
						break;
					case "ItemReferenceColName":
						ItemReferenceColName = reader.Value;
						break;
					case "ItemViewColName":
						ItemViewColName = reader.Value;
						break;
					case "ToolTipColName":
						ToolTipColName = reader.Value;
						break;
					case "ReportPresentationMode":
						// A value that does not parse as a member of the enum leaves the
						// presentation mode unchanged.
						if (Enum.TryParse(reader.Value, out PercentageDistributionGraphics.DistributionPresentationMode presentationMode))
							ReportPresentationMode = presentationMode;
						break;
					case "ShowItemsList":
						try
						{
							ShowItemsList = XmlConvert.ToBoolean(reader.Value);
						}
						catch
						{
						}
						break;
					case "SpaceBetweenListRows":
						try
						{
							SpaceBetweenListRows = XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;
					case "SpaceBetweenGraphicsAndList":
						try
						{
							SpaceBetweenGraphicsAndList = XmlConvert.ToInt32(reader.Value);
						}
						catch
						{
						}
						break;
					case "TextColorColName":
						TextColorColName = reader.Value;
						break;
					case "TextFontSizeColName":
						TextFontSizeColName = reader.Value;
						break;
					case "TextContentColName":
						TextContentColName = reader.Value;
						break;
				}
			}

			// The attribute loop leaves the reader on the last attribute. IsEmptyElement has to be
			// checked on the element itself.
			reader.MoveToElement(); // move back to element
			// is the element empty? then return
			if (reader.IsEmptyElement)
				return;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Each Query child is routed by its Name. A later Query with the same name
						// replaces an earlier one.
						if (reader.Name == "Query")
						{
							ReportQueryDef qDef = new ReportQueryDef();
							qDef.ReadXml(reader);
							switch (qDef.Name)
							{
								case nameof(TitleQueryDef):
									TitleQueryDef = qDef;
									break;
								case nameof(SubtitleQueryDef):
									SubtitleQueryDef = qDef;
									break;
								default:
									QueryDef = qDef;
									break;
							}
						}
						break;

					case XmlNodeType.EndElement:
						return; // we are done
				}
			}
		}

		/// <summary>
		/// Numeric, color and boolean settings are always written. Column names are written only
		/// when non-empty, and queries only when their text is non-empty, in main, title, subtitle
		/// order.
		/// </summary>
		public void WriteXml(AlfaXmlWriter writer)
		{
			writer.WriteStartElement(XMLTAG);
			// XmlConvert writes culture-independent text that matches the XmlConvert parsing in
			// ReadXml. For example, 80.5 is written as "80.5" whatever the current culture.
			writer.WriteAttributeString("Width", XmlConvert.ToString(Width));
			writer.WriteAttributeString("BarHeight", XmlConvert.ToString(BarHeight));
			writer.WriteAttributeString("CircleDiameterInWidthPct", XmlConvert.ToString(CircleDiameterInWidthPct));
			writer.WriteAttributeString("ForegroundColor", AlfaColorTranslator.ToHtml(ForegroundColor));
			writer.WriteAttributeString("BackgroundColor", AlfaColorTranslator.ToHtml(BackgroundColor));
			writer.WriteAttributeString("BorderColor", AlfaColorTranslator.ToHtml(BorderColor));
			writer.WriteAttributeString("ReportPresentationMode", ReportPresentationMode.ToString());
			writer.WriteAttributeString("ShowItemsList", XmlConvert.ToString(ShowItemsList));
			writer.WriteAttributeString("SpaceBetweenListRows", XmlConvert.ToString(SpaceBetweenListRows));
			writer.WriteAttributeString("SpaceBetweenGraphicsAndList", XmlConvert.ToString(SpaceBetweenGraphicsAndList));

			if (LabelColName.HasContent())
				writer.WriteAttributeString("LabelColName", LabelColName);
			
			if (ItemColorColName.HasContent())
				writer.WriteAttributeString("ItemColorColName", ItemColorColName);
			
			if (ValueColName.HasContent())
				writer.WriteAttributeString("ValueColName", ValueColName);
			
			if (ItemReferenceColName.HasContent())
				writer.WriteAttributeString("ItemReferenceColName", ItemReferenceColName);
			
			if (ItemViewColName.HasContent())
				writer.WriteAttributeString("ItemViewColName", ItemViewColName);

			if (ToolTipColName.HasContent())
				writer.WriteAttributeString("ToolTipColName", ToolTipColName);

			if (TextColorColName.HasContent())
				writer.WriteAttributeString("TextColorColName", TextColorColName);

			if (TextFontSizeColName.HasContent())
				writer.WriteAttributeString("TextFontSizeColName", TextFontSizeColName);

			if (TextContentColName.HasContent())
				writer.WriteAttributeString("TextContentColName", TextContentColName);
			
			if (QueryDef.Query.HasContent())
				QueryDef.WriteXml(writer);

			if (TitleQueryDef.Query.HasContent())
				TitleQueryDef.WriteXml(writer);

			if (SubtitleQueryDef.Query.HasContent())
				SubtitleQueryDef.WriteXml(writer);

			writer.WriteEndElement();
		}

		#endregion XML methods
	}
}
