/*
 * Wraps a chart object (`graphicObject`) as a presentation object. It keeps the chart's clickable
 * areas, parsed from an HTML image map, and tracks one selected reference, mapping link references
 * to their underlying items for selection and navigation. A rescan saves scroll, zoom and
 * selection, reloads the object data, restores the settings, then pre-renders the chart and builds
 * a default legend if needed. The colour-editing button is served by a temporary instance plus a
 * data set of series and item colours placed in `Globals`. Web print cuts the chart image and its
 * legend into fixed-size PNG pages, and export formats depend on what the chart supports.
 */
using System.Text;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System;
using System.Collections.Generic;
using System.Globalization;

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
	/// <summary>
	/// Summary description for TorlafenPresentationBusinessGraphics.
	/// </summary>
	public partial class AlfaPresentationBusinessGraphics : AlfaPresentationObject, IWebExportAware
	{
        /// <summary>
        /// Name of the dynamic edit view that `LoadDynamicDefs` loads from the embedded resource
        /// and registers once per model source.
        /// </summary>
        public const string ColorGroupEditorName = "ObjectColorGroupEditor_7213794732FF4F8495C95CB409DBCE91";
        /// <summary>
        /// Button name matched both in `IsStdButtonEnabled` and in `PreprocessEvent` to recognise
        /// the standard colour-editing button; both checks also require `IsStandard`.
        /// </summary>
        public const string EditColorsButtonName = "EditColor";
        /// <summary>
        /// Class id that marks a reference as a chart link; `SetSelection` resolves such references
        /// to the linked item's own reference instead of selecting them directly.
        /// </summary>
        public const int BGClassId = 8969;

        public static string NavigationHref = "http://alfaprog.html/?Navigate_FromBusinessGraphic=";

        public class SvgImageSourceCreatedData { 
            public string HrefValue { get; set; } 
            public bool ReplaceHrefValueOnReturn { get; set; }
        }

        public interface ISvgExportConsumer { 
            void SvgImageCreated(SvgImageSourceCreatedData aData); 
            void SvgMarkupReady(string anOutput); 
        }
        
		/// <summary>
		/// The chart being presented; null after `Clear` and whenever no chart is loaded, which
		/// most members check before use.
		/// </summary>
		private AlfaSvgChartBusinessGraphics graphicObject;
		private string htmlData = "";
		/// <summary>
		/// Paths removed by `DeleteRestFiles` when the object is disposed; `Clear` leaves this list
		/// alone.
		/// </summary>
		private AlfaStrArray filesToDelete = new AlfaStrArray();
		private Size realSize = new Size(0, 0);
		private string htmlFile = "";
		private int xScroll;
		private int yScroll;
		private int xScrollSteps;
		private int yScrollSteps;
		
		private Bitmap image;
		private int legendWidth;
		/// <summary>
		/// Clickable regions rebuilt by `CreateAreas`; hit tests and reference lookups scan it from
		/// the end, so later entries win over earlier ones.
		/// </summary>
		private AlfaItemActiveAreaArray areas = new AlfaItemActiveAreaArray();
		/// <summary>
		/// `selectedArea` is the clicked region and `selectedRef` the reference behind it; going
		/// through the `SelectedArea` setter keeps them in step, while direct field writes (as in
		/// `RescanInternal`) can leave `selectedRef` set with no area.
		/// </summary>
		protected QuanoLix.AlfaItemActiveArea selectedArea;
		protected AlfaReference selectedRef = AlfaReference.Empty;
		
		private bool bStandardLegend = true;
		/// <summary>
		/// Keeps the original link reference when a selection was resolved through a link item, so
		/// `PreprocessNavigationEvent` can still find that link later.
		/// </summary>
		private AlfaReference selectedLinkRef = AlfaReference.Empty;

        #region lifecycle
		public AlfaPresentationBusinessGraphics(AlfaView aView, AlfaControl aControl)
			: base (aView, aControl)
		{
			// Zoom limits must be set before any zoom call, hence the constructor call.
			InitZoom ();
		}
        #endregion//lifecycle
		
        #region IWebExportAware
        public override IWebExportAware GetWebExportSettings()
        {
            return this;
        }

        /// <summary>
        /// False whenever no chart is loaded, otherwise the chart's own answer.
        /// </summary>
        public bool CanGenerageSvgExportInternally 
        { 
            get { return graphicObject != null && graphicObject.CanGenerageSvgExportInternally; } 
        }
       
        /// <summary>
        /// Null when no chart is loaded; a loaded chart is cast directly to `IWebExportAware`, so
        /// it must implement that interface for this getter to work.
        /// </summary>
        public Func<Size> PreferredSize {
            get { return ((IWebExportAware)graphicObject)?.PreferredSize; }
        }

        #endregion//IWebExportAware

        /// <summary>
        /// Every non-link button is shown; link buttons appear only if they are the default menu
        /// button for the item.
        /// </summary>
        public override bool ShouldShowButton(AlfaButton button)
        {
            return button.Operation != ButtonOperation.Link || IsCAItemDefaultMenuButton(button);
        }

        public static void DownloadResources(AlfaModelSource aMainMS)
        {
            LoadDynamicDefs(aMainMS);
        }
		
		
		#region Load dynamic defs
		
		/// <summary>
		/// Registers the colour-group editor view in the model's view manager at most once: if it
		/// is already present the method returns at once. If the embedded resource is missing
		/// nothing happens. If the XML fails to parse, the error is logged and whatever was read is
		/// still searched for the editor, which is added only when found.
		/// </summary>
		public static void LoadDynamicDefs( AlfaModelSource aMainMS)
		{
			object vdColorGroup = aMainMS.ViewManager.GetDynamicObject(ColorGroupEditorName, "EditView");
			if (vdColorGroup != null)
				return;
			
			System.Reflection.Assembly assembly = typeof( AlfaPresentationBusinessGraphics).Assembly;
			string strAssemblyName = assembly.GetName().Name;
			string strResourceName = "";
			
			// The resource name is the assembly's simple name followed by the fixed folder path of
			// the embedded XML.
			strResourceName = strAssemblyName + ".Resources.DynamicDefs.BusinessGraphics.xml";
			System.IO.Stream stream = assembly.GetManifestResourceStream(strResourceName);
			
			if (stream != null)
			{
				XmlTextReader reader = null;
				AlfaViewManager viewManager = new AlfaViewManager();
				
				try
				{
					reader = new XmlTextReader(new StreamReader(stream, System.Text.Encoding.UTF8));
					viewManager.ReadXml(reader);
				}
				catch (System.Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
				
				string editorViewName = ColorGroupEditorName;
				AlfaViewDef editorViewDef = (AlfaViewDef) viewManager.EditViews.FindByName(editorViewName);
				if (editorViewDef != null)
					aMainMS.ViewManager.AddDynamicObject(editorViewDef);
			}
		}
		#endregion //Load dynamic defs
		
        #region to Merge
        /// <summary>
        /// Permits zoom factors from 0.6 to 1.6 in steps of 0.2, for example 1.0, 1.2, 1.4.
        /// </summary>
        private void InitZoom()
		{
			zoom.Min		= 0.6f;
			zoom.Max		= 1.6f;
			zoom.Step	= 0.2f;
		}

		public bool StandardLegend
		{
			get { return bStandardLegend; }
		}
		
		public int XScroll
		{
			get { return xScroll; }
			set { xScroll = value; }
		}
		
		public int YScroll
		{
			get { return yScroll; }
			set { yScroll = value; }
		}
		
		public int XScrollSteps
		{
			get { return xScrollSteps; }
		}
		
		public int YScrollSteps
		{
			get { return yScrollSteps; }
		}
		
		public Size RealSize
		{
			get { return realSize; }
		}
		
		public string HtmlFile
		{
			get { return htmlFile; }
		}
		
		public Bitmap Image
		{
			get { return image; }
		}
		
		public int LegendWidth
		{
			get { return legendWidth; }
		}

		/// <summary>
		/// Setting a chart also links it back to this presentation object, so the chart can reach
		/// its owner; null is stored without a back link.
		/// </summary>
		public AlfaSvgChartBusinessGraphics GraphicObject
		{
			get { return graphicObject; }
			set 
			{ 
				graphicObject = value; 
				if (graphicObject != null)
					graphicObject.PresentationObject = this;
			}
		}
		
		public AlfaItemActiveAreaArray Areas
		{
			get { return areas; }
		}
		
		/// <summary>
		/// Setting the area also copies its reference into `selectedRef`, or clears it to Empty for
		/// null, so selection queries see the same item.
		/// </summary>
		public AlfaItemActiveArea SelectedArea
		{
			get { return selectedArea; }
			set 
			{ 
				selectedArea = value; 
				if (selectedArea != null)
				{
					selectedRef = selectedArea.Reference;
				}
				else
				{
					selectedRef = AlfaReference.Empty;
				}
			}
		}
		
		public string HtmlData
		{
			get { return htmlData; }
			set { htmlData = value; }
		}
		
		/// <summary>
		/// Drops the chart, the HTML file name, the cached bitmap and the legend; temporary files
		/// stay listed until `Dispose`.
		/// </summary>
		public override void Clear()
		{
			base.Clear ();
			graphicObject = null;
			
			ClearHtmlFile();
			
			if (image != null)
			{
				image.Dispose();
				image = null;
			}
			
			legend = null;
		}
		
		public void ClearHtmlFile()
		{
			htmlFile = "";
		}
		
		/// <summary>
		/// Disposes the cached bitmap and deletes every file recorded for cleanup, after the base
		/// has been disposed.
		/// </summary>
		public override void Dispose() 
		{
			base.Dispose();
			
			if (image != null)
			{
				image.Dispose();
				image = null;
			}
			
			DeleteRestFiles();
		}
		
		/// <summary>
		/// A missing chart counts as empty, just like a chart that reports no content.
		/// </summary>
		public override bool IsEmpty ()
		{
			return graphicObject == null || graphicObject.IsEmpty;
		}
		
		/// <summary>
		/// The solution's object colour map is emptied before the base initialisation runs, so
		/// colours from a previous load do not carry over.
		/// </summary>
		public override bool InitObject()
		{
            if (ms != null)
                ms.Solution.ObjectColorMap.Clear();

			return base.InitObject ();
		}
		
		/// <summary>
		/// `Clear` runs first, so all chart state is discarded before the base reloads the data.
		/// </summary>
		public override bool GetObjectData()
		{
			Clear ();
			bool bRes = base.GetObjectData ();
            
            // The export button is removed when the publication generator cannot produce an image
            // of this object.
            if (!AlfaPublicationGenerator.EssentialObjects.CanGeneratePresentationObjectImage(this))
            {
                RemoveExportButton();
            }
            
			return bRes;
		}
		
		/// <summary>
		/// Rescan order matters: settings are saved (only if none are pending), the data is
		/// reloaded through `Clear`, and scroll and zoom are restored afterwards. `selectedRef` is
		/// not reset, so the selection survives by reference while the stale area is dropped.
		/// </summary>
		protected override void RescanInternal()
		{
			bRescaned = true;

			if (runTimeSettings.IsEmpty)
				SaveRunTimeSettings ();

			EnableAllButtons(true);
			
			GetObjectData();
			selectedArea = null;
			RestoreRunTimeSettings();
			
			if (graphicObject != null)
			{
				
				// The chart is pre-rendered before the legend is built. The default legend is only
				// created for standard legends and only when no legend exists yet.
				graphicObject.PreRender();					
				if (bStandardLegend && legend == null) 
					CreateDefaultLegend ();
			}
		}


		/// <summary>
		/// Stores scroll offsets, zoom factor and, when one is selected, the selected reference as
		/// core settings for the next `RestoreRunTimeSettings`.
		/// </summary>
		public override void SaveRunTimeSettings()
		{
			base.SaveRunTimeSettings ();
			PresentationBusinessGraphicsSettings settings = new PresentationBusinessGraphicsSettings();

			settings.XScroll = xScroll;
			settings.YScroll = yScroll;			
			settings.ZoomFactor = zoom.Factor;
			
			if (!selectedRef.IsEmpty)
				settings.SelectedRef = selectedRef;
			
			runTimeSettings.CoreSettings = settings;
		}
		
		/// <summary>
		/// Restores scroll and zoom from the saved core settings, then clears them, so each save is
		/// applied once. The stored selected reference is not read back here.
		/// </summary>
		public override void RestoreRunTimeSettings()
		{
			base.RestoreRunTimeSettings ();
			
			if (runTimeSettings.CoreSettings == null)
				return;
			
			// Assumes the core settings were written by `SaveRunTimeSettings` of this class;
			// another settings type would fail this cast.
			PresentationBusinessGraphicsSettings settings = (PresentationBusinessGraphicsSettings)runTimeSettings.CoreSettings;
			
			xScroll = settings.XScroll;
			yScroll = settings.YScroll;
			zoom.Factor = settings.ZoomFactor;

			runTimeSettings.Clear();
		}
		
		
		/// <summary>
		/// Returns at most one reference, the current `selectedRef`; the array is empty when
		/// nothing is selected.
		/// </summary>
		public override AlfaRefArray GetSelection()
		{
			AlfaRefArray selection = new AlfaRefArray();
			if (!selectedRef.IsEmpty)
				selection.Add(selectedRef);
			return selection;
		}
		
		public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
		{
			POSelectionArray selection = new POSelectionArray();
			if (!selectedRef.IsEmpty)
				selection.Add(new POSelection (selectedRef));
			return selection;
		}
		
		/// <summary>
		/// Replaces the selection with the first reference of `aSel`. A reference of class
		/// `BGClassId` whose link item has a non-empty reference selects that item's reference, and
		/// the link reference is remembered. Any other non-empty reference is selected as given.
		/// Either path ends by raising `OnSelectionCommited` once.
		/// </summary>
		public override void SetSelection(AlfaRefArray aSel)
		{
			selectedRef = AlfaReference.Empty;
			selectedArea = null;
			selectedLinkRef = AlfaReference.Empty;
			
			// An empty first reference selects nothing.
			if (aSel.Count > 0 && !aSel[0].IsEmpty)
			{
				AlfaReference aRef = aSel[0];
				if (aRef.ClassId == BGClassId)
				{
					AlfaSvgBusinessGraphicItem b = graphicObject.GetLinkItem (aRef);
					if (b != null && !b.Reference.IsEmpty)
					{
						selectedRef = b.Reference;
						selectedArea = GetArea (selectedRef);
						selectedLinkRef = aRef;
						OnSelectionCommited ();
						return;
					}
				}
				
				// Reached for ordinary references and also for link references with no usable link
				// item, which are then selected as they are.
				selectedRef = aSel[0];
				selectedArea = GetArea(selectedRef);
			}
			OnSelectionCommited();
		}
		
		/// <summary>
		/// For events without an instance, a link reference (or, failing that, the remembered
		/// `selectedLinkRef`) is replaced by the linked item's reference. An item with a view name
		/// turns the event into a navigation to that view and skips the base handling. Otherwise
		/// the base handles the event with the rewritten reference.
		/// </summary>
		public override void PreprocessNavigationEvent(AlfaActionInfo anInfo)
		{
			if (anInfo.Instance != null || graphicObject == null)
				return;
			
			AlfaSvgBusinessGraphicItem b = graphicObject.GetLinkItem (anInfo.Reference);
			if(b == null && !selectedLinkRef.IsEmpty)
				b = graphicObject.GetLinkItem (selectedLinkRef);
			
			if (b != null)
			{
				anInfo.Reference = b.Reference;
				if (b.View != null && b.View != "")
				{
					anInfo.View = b.View;
					anInfo.SetOperation(ButtonOperation.Navigate);
					return;
				}
			}
			
			
			base.PreprocessNavigationEvent (anInfo);
		}

        #endregion

        #region Svg Export

        /// <summary>
        /// Gets or sets the interface used to consume the generated SVG export image data, if any.
        /// </summary>
        public ISvgExportConsumer SvgExportConsumer { get; set; }

        #endregion

		public void DisableStandardLegend()
		{
			bStandardLegend = false;
		}
		
		/// <summary>
		/// Clamps the scroll offsets so the visible window stays inside `RealSize`. Example:
		/// content 1000x800, control 400x300, `xScroll` 900 gives 1300, clamped to 1000, minus 400
		/// = 600. When the control is wider than the content (300 vs 400), the result goes negative
		/// and is set to 0.
		/// </summary>
		public void AdjustScrollPosition(Size aControlSize)
		{
			Size realSize = RealSize;
			int newXScroll = xScroll, newYScroll = yScroll; 
			
			newXScroll += aControlSize.Width;
			newYScroll += aControlSize.Height;
			
			if (newXScroll > realSize.Width)
				newXScroll = realSize.Width;
			if (newYScroll > realSize.Height)
				newYScroll = realSize.Height;
			
			newXScroll -= aControlSize.Width;
			newYScroll -= aControlSize.Height;
			
			if (newXScroll < 0)
				newXScroll = 0;
			if (newYScroll < 0)
				newYScroll = 0;
			
			xScroll = newXScroll;
			yScroll = newYScroll;

		}
		
		/// <summary>
		/// Rebuilds `areas` from an image-map fragment. An empty string leaves the list empty. The
		/// fragment is wrapped in a single root element so that several sibling `area` tags form
		/// well-formed XML, and DTDs are refused. Each `area` element becomes one area before the
		/// clean-up pass below.
		/// </summary>
		public void CreateAreas(string anImageMap)
		{
			areas.Clear();
			if (anImageMap == "")
				return;
			
			string text = "<root>" + anImageMap + "</root>";
			XmlTextReader reader = null;
			StringReader strReader = null;
			
			try
			{
				strReader = new StringReader (text);
				reader = new XmlTextReader(strReader);
				reader.DtdProcessing = DtdProcessing.Prohibit;

				while (reader.Read()) 
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == "area")
							ReadAreaXml(reader);
					}
				}

			}
			finally
			{
				if (strReader != null)
					strReader.Close();
				if (reader != null)
					reader.Close();
			}
			
			// Walks backwards, so `RemoveAt(i)` never shifts an entry still to be visited, and
			// `areas[i + 1]` is the next area that is already kept.
			for(int i = areas.Count - 1; i >= 0; i--)
			{
				AlfaItemActiveArea area = areas[i];
				if (!area.Visible)
				{
					//Correct position of neigbouring area
					if (i < areas.Count - 1)
					{
						// When a hidden circle is followed by an area with the same number of
						// coordinates, that next area's third coordinate becomes the hidden radius
						// times 1.5 plus 1; for a hidden radius of 4 that is (int)6.0 + 1 = 7. The
						// neighbour was already processed, so this value replaces its own scaled
						// radius.
						AlfaItemActiveArea nextArea = areas[i + 1];
						int[] coords = area.Coords;
						int[] newCoords = nextArea.Coords;
						if (coords.Length == newCoords.Length)
							if (area.Shape == ItemAreaShape.Circle)
							{
								newCoords[2] = (int)(coords[2] * 1.5) + 1;
								nextArea.SetBoundingRectangle();
							}
					}
					
					areas.RemoveAt(i);
				}
				else
				{
					// Visible circles are shifted one pixel right and down and enlarged: a radius
					// of 10 becomes (int)15.0 + 1 = 16. Their bounding rectangle is then
					// recomputed.
					if (area.Shape == ItemAreaShape.Circle)
					{
						//Adjust area border along the area
						area.Coords[0] = area.Coords[0] + 1;
						area.Coords[1] = area.Coords[1] + 1;
						area.Coords[2] = (int) (area.Coords[2] * 1.5) + 1;
						area.SetBoundingRectangle();
					}
				
					// Degenerate rectangles (zero width or height) and areas with no reference are
					// discarded, so every kept area can be hit and maps to an item.
					if (area.Shape == ItemAreaShape.Rectangle && (area.Rect.Width == 0 || area.Rect.Height == 0))
					{
						areas.RemoveAt(i);
						continue;
					}

					if (area.Reference.IsEmpty)
						areas.RemoveAt(i);
				}
			}
		}
		
		/// <summary>
		/// Builds one area from the attributes of the current element and always appends it, even
		/// if some attributes were missing. An unknown shape value leaves the default shape.
		/// Coordinates are comma-separated integers, and any entry that fails to parse is logged
		/// and stored as 0, so "10, x, 30" gives 10, 0, 30.
		/// </summary>
		private void ReadAreaXml(XmlTextReader reader)
		{
			AlfaItemActiveArea area = new AlfaItemActiveArea();

			for (int m=0; m < reader.AttributeCount; m++)
			{
				reader.MoveToAttribute (m);
				if (reader.Name == "shape") 
				{
					switch (reader.Value)
					{
						case "rect":
						case "rectangle":
							area.Shape = ItemAreaShape.Rectangle;
							break;
						case "circ":
						case "circle":
							area.Shape = ItemAreaShape.Circle;
							break;
						case "poly":
						case "polygon":
							area.Shape = ItemAreaShape.Polygon;
							break;
					}
				}
				// The shape test above is separate from this chain, so each attribute is compared
				// with both it and this if/else chain.
				if (reader.Name == "coords") 
				{
					AlfaStrArray coords = new AlfaStrArray(reader.Value, ',');
					if (coords.Count > 0)
					{
						int[] coordValues = new int[coords.Count];
						for (int i = 0; i < coords.Count; i++) 
						{
							string val = coords[i];
							val = val.Trim();
							int intVal = 0;
							try
							{
								intVal = int.Parse (val);
							}
							catch (Exception ex)
							{
								LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
							}
							
							coordValues[i] = intVal;
						}
						area.Coords = coordValues;
						area.SetBoundingRectangle();
					}
				}
				else if (reader.Name == "id")
				{
                    area.Name = reader.Value;
				}
				else if (reader.Name == "visibility")
				{
					if (reader.Value == "hidden")
						area.Visible = false;
				}
				else if (reader.Name == "reference")
				{
					area.Reference = new AlfaReference(reader.Value);
                }
				else if (reader.Name == "title")
				{
					// The title text is HTML-decoded and kept in the area's `Image` property.
					area.Image = System.Net.WebUtility.HtmlDecode(reader.Value);
				}
			}
			areas.Add (area);
		}
		
		/// <summary>
		/// Returns the last area in the list that contains the point, or null; when areas overlap,
		/// the later one wins.
		/// </summary>
		public AlfaItemActiveArea GetAreaFromPoint(Point point)
		{			
			for (int i = areas.Count-1; i >= 0; i--)
			{
				AlfaItemActiveArea area = areas[i];

				if (area.Contains(point))
					return area;
			}
			
			return null;
		}
		
		/// <summary>
		/// Returns the last area whose reference equals `aRef`, or null when none matches.
		/// </summary>
		public AlfaItemActiveArea GetArea(AlfaReference aRef)
		{
			for (int i = areas.Count-1; i >= 0; i--)
			{
				AlfaItemActiveArea area = areas[i];
				if (area.Reference.Equals(aRef))
					return area;
			}
			return null;
		}
		
		/// <summary>
		/// Matches on both reference and rectangle, so among several areas for the same item it
		/// finds the one at the same place; null input yields null.
		/// </summary>
		public AlfaItemActiveArea GetArea(AlfaItemActiveArea anArea)
		{
            if (anArea == null)
                return null;
			for (int i = areas.Count-1; i >= 0; i--)
			{
				AlfaItemActiveArea area = areas[i];
				if (area.Reference.Equals(anArea.Reference) && area.Rect == anArea.Rect)
					return area;
			}
			return null;
		}
		
		/// <summary>
		/// Re-links the selection after the areas change. With no area selected, the area is looked
		/// up by `selectedRef` through the property, which resyncs the reference. Otherwise the
		/// first area with the old area's name becomes selected, or null if none has it;
		/// `selectedRef` is left unchanged in that case.
		/// </summary>
		private void AdjustSelectionArea()
		{
			if (selectedArea == null)
			{
				if (!selectedRef.IsEmpty)
					SelectedArea = GetArea (selectedRef);
				return;
			}
			
			string areaName = selectedArea.Name;
			selectedArea = null;
			for (int i = 0; i < areas.Count; i++)
			{
				AlfaItemActiveArea area = areas[i];
				if (area.Name == areaName)
				{
					selectedArea = area;
					return;
				}
			}
		}
		
		public string GetTextXmlExport ()
		{
			string output = "";
			
			return output;
		}
		
		/// <summary>
		/// Each delete failure is only logged, and the list is emptied afterwards either way, so
		/// failed paths are not retried.
		/// </summary>
		protected void DeleteRestFiles()
		{
			for (int i = 0; i < filesToDelete.Count; i++)
			{
				string file = filesToDelete[i];
				try
				{
					File.Delete(file);
				}
				catch (System.Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
				}
			}
			
			filesToDelete.Clear();
		}
		
		/// <summary>
		/// Removes every occurrence of the runtime temp, icon and image folder paths from the HTML,
		/// leaving the rest of each link in place.
		/// </summary>
		protected string AdjustHtmlForExport(string html)
		{
			html = html.Replace(AlfaRunTimeEnv.TmpRelativePath, "");
			html = html.Replace(AlfaRunTimeEnv.SmallIconsPath, "");
			html = html.Replace(AlfaRunTimeEnv.LargeIconsPath, "");
			html = html.Replace(AlfaRunTimeEnv.FreeIconsPath, "");
			html = html.Replace(AlfaRunTimeEnv.OriginalImagePath, "");
			return html;
		}
		
		/// <summary>
		/// Starts from the generic image types. SVG is added only for a non-empty chart that
		/// supports SVG export, while the chart and PDF formats are always added. Each entry has
		/// the form "Name|.extension".
		/// </summary>
		protected override AlfaStrArray GetExportFormatTypes()
		{
			AlfaStrArray formatTypes = AlfaImage.GetExportImageTypes();
			if (graphicObject != null && !graphicObject.IsEmpty && graphicObject.SupportSvgExport)
			    formatTypes.Add("SVG" + "|.svg");
            formatTypes.Add("BusinessCharts" + "|.bs");
            formatTypes.Add("PDF" + "|.pdf");
            
			return formatTypes;
		}
		#region Zoom

        /// <summary>
		/// Resizes a miniature for the actual presentation to the regular size
		/// </summary>
		public bool ResetZoom()
		{
			// The stored HTML file name is dropped only when the zoom object reports a change; the
			// same pattern holds for the other zoom methods below.
			bool res = zoom.ResetZoom();
			if (res)
				htmlFile = "";
			
			return res;
		}
		
		/// <summary>
		/// Zoom the object in with a zooming factor
		/// </summary>
		public bool ZoomIn()
		{
			bool res = zoom.ZoomIn();
			if (res)
				htmlFile = "";
			
			return res;
		}
		
		/// <summary>
		/// Zooms the object out with a zooming factor
		/// </summary>
		public bool ZoomOut()
		{
			bool res = zoom.ZoomOut();
			if (res)
				htmlFile = "";
			
			return res;
		}
		
		/// <summary>
		/// Resizes the presentation to the needed size
		/// </summary>
		/// <param name="aNewZoomFactor">A desired zoom factor in percents (100% means an object's actual size)</param> 
		public bool ZoomTo(float aNewZoomFactor)
		{
			bool res = zoom.ZoomTo(aNewZoomFactor);
			if (res)
				htmlFile = "";
			
			return res;
		}
		#endregion
		
		/// <summary>
		/// `CreateLegend` provides the legend object that the chart fills. If the chart adds no
		/// groups, `legend` is reset to null, so no empty legend is kept.
		/// </summary>
		private void CreateDefaultLegend()
		{
			if (graphicObject == null) 
				return;
			
			AlfaPOLegend newLegend = CreateLegend();
			graphicObject.CreateDefaultLegend(newLegend);
			
			if (newLegend.Groups.Count == 0)
				legend = null;
		}
		
		/// <summary>
		/// Builds the data set for the colour editor and stores it in
		/// `Globals["ObjectColorDataSet"]`, or stores null when no chart is loaded. For each
		/// supported chart type, series and items become rows with a Name, the chart's assigned
		/// colour and the colour stored in the colour map. Rows are sorted by name.
		/// </summary>
		public void PrepareColorDataSet()
		{
			AlfaDataSet ds = null;
			
			if (graphicObject != null)
			{
				ds = ms.Context.CreateDataSet();
				ds.AddColumn ("Name", AlfaValueType.String, false);
				ds.AddColumn ("AssignedColor", AlfaValueType.String, false);
				ds.AddColumn ("Color", AlfaValueType.String, false);

				ObjectColorMap colorMap = graphicObject.GetColorMap();
				// Shared across all chart-type blocks, so a reference seen as a series and again
				// as an item, or in two blocks whose type tests both match, gets exactly one row;
				// the first occurrence sets its name and colours.
				HashSet<AlfaReference> refSet = new HashSet<AlfaReference>();
				
				// The `is` tests are not exclusive, so a chart object that satisfies several of
				// them runs each matching block.
				if (graphicObject is AlfaCombinationchartBusinessGraphic)
				{
					var graphic = (AlfaCombinationchartBusinessGraphic)graphicObject;
					if (graphic.Series.Count > 0)
					{	
						foreach (AlfaCombinationchartSerie serie in graphic.Series)
						{
							AlfaReference serieRef = serie.Reference;
							if (!serieRef.IsEmpty && !refSet.Contains(serieRef))
							{																
								refSet.Add(serieRef);
								
								AlfaDataSetRow row = ds.AddEmptyRow(serieRef); 
								ds.SetValue(row, "Name", serie.Name);
								ds.SetValue(row, "AssignedColor", GetColorString(serie.Color));
								ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(serieRef)));
							}
							
							foreach (AlfaCombinationchartItem item in serie.Items)
							{
								AlfaReference itemRef = item.Reference;
								if (!itemRef.IsEmpty && !refSet.Contains(itemRef))
								{																
									refSet.Add(itemRef);
									
									AlfaDataSetRow row = ds.AddEmptyRow(itemRef); 
									ds.SetValue(row, "Name", item.Text);
									ds.SetValue(row, "AssignedColor", GetColorString(item.Color));
									ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(itemRef)));
								}
							}
						}
					}
				}

				if (graphicObject is AlfaPortfolioGraphics)
				{
					var graphic = (AlfaPortfolioGraphics)graphicObject;
					if (graphic.PortfolioData != null && graphic.PortfolioData.Count > 0)
					{					
						for (int j = 0; j < graphic.PortfolioData.Count ; j++)
						{
							var pi = graphic.PortfolioData[j];
							
							AlfaReference itemRef = pi.Reference;
							if (!itemRef.IsEmpty && !refSet.Contains(itemRef))
							{																
								refSet.Add(itemRef);
								
								AlfaDataSetRow row = ds.AddEmptyRow(itemRef); 
								ds.SetValue(row, "Name", pi.Text);
                                ds.SetValue(row, "AssignedColor", GetColorString(pi.Color));
                                ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(itemRef)));
							}
						}
					}
				}
				
				if (graphicObject is AlfaPiechartGraphics)
				{
					var graphic = (AlfaPiechartGraphics)graphicObject;
					if (graphic.PiechartData != null && graphic.PiechartData.Count > 0)
					{					
						for (int j = 0; j < graphic.PiechartData.Count ; j++)
						{
							var pi = graphic.PiechartData[j];
							
							AlfaReference itemRef = pi.Reference;
							if (!itemRef.IsEmpty && !refSet.Contains(itemRef))
							{																
								refSet.Add(itemRef);
								
								AlfaDataSetRow row = ds.AddEmptyRow(itemRef); 
								ds.SetValue(row, "Name", pi.Text);
                                ds.SetValue(row, "AssignedColor", GetColorString(pi.Color));
                                ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(itemRef)));
							}
						}
					}
				}
				
				// Bar, line and radar charts use the same pattern: a row for the series first,
				// then one row for each of its items that has a new, non-empty reference.
				if (graphicObject is AlfaBarchartGraphics)
				{
					var graphic = (AlfaBarchartGraphics)graphicObject;
					if (graphic.BarchartData != null && graphic.BarchartData.Series.Count > 0)
					{					
						for (int j = 0; j < graphic.BarchartData.Series.Count ; j++)
						{
							var serie = graphic.BarchartData.Series[j];
							
							AlfaReference itemRef = serie.Reference;
							AlfaDataSetRow row = null;
							if (!itemRef.IsEmpty && !refSet.Contains(itemRef))
							{																
								refSet.Add(itemRef);
								
								row = ds.AddEmptyRow(itemRef);
								ds.SetValue(row, "Name", serie.Name);
								ds.SetValue(row, "AssignedColor", GetColorString(serie.Color));
								ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(itemRef)));
							}

							for (int i = 0; i < serie.Items.Count ; i++)
							{
								var item = serie.Items[i];
								
								itemRef = item.Reference;
								if (!itemRef.IsEmpty && !refSet.Contains(itemRef))
								{																
									refSet.Add(itemRef);
									
									row = ds.AddEmptyRow(itemRef); 
									ds.SetValue(row, "Name", item.Text);
                                    ds.SetValue(row, "AssignedColor", GetColorString(item.Color));
                                    ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(itemRef)));
								}
							}
						}
					}
				}
				
				if (graphicObject is AlfaLinechartGraphic)
				{
					AlfaLinechartGraphic graphic = (AlfaLinechartGraphic)graphicObject;
					if (graphic.LinechartData != null && graphic.LinechartData.Series.Count > 0)
					{					
						for (int j = 0; j < graphic.LinechartData.Series.Count ; j++)
						{
							var serie = graphic.LinechartData.Series[j];
							
							AlfaReference itemRef = serie.Reference;
							AlfaDataSetRow row = null;
							if (!itemRef.IsEmpty && !refSet.Contains(itemRef))
							{																
								refSet.Add(itemRef);
								
								row = ds.AddEmptyRow(itemRef); 
								ds.SetValue(row, "Name", serie.Name);
								ds.SetValue(row, "AssignedColor", GetColorString(serie.Color));
								ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(itemRef)));
							}
							
							for (int i = 0; i < serie.Items.Count ; i++)
							{
								var item = serie.Items[i];
								
								itemRef = item.Reference;
								if (!itemRef.IsEmpty && !refSet.Contains(itemRef))
								{																
									refSet.Add(itemRef);
									
									row = ds.AddEmptyRow(itemRef); 
									ds.SetValue(row, "Name", item.Text);
                                    ds.SetValue(row, "AssignedColor", GetColorString(item.Color));
                                    ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(itemRef)));
								}
							}
						}
					}
				}
				
				if (graphicObject is AlfaRadarchartGraphics)
				{
					AlfaRadarchartGraphics graphic = (AlfaRadarchartGraphics)graphicObject;
					if (graphic.ChartData != null && graphic.ChartData.Series.Count > 0)
					{					
						for (int j = 0; j < graphic.ChartData.Series.Count ; j++)
						{
							var serie = graphic.ChartData.Series[j];
							
							AlfaReference itemRef = serie.Reference;
							AlfaDataSetRow row = null;
							if (!itemRef.IsEmpty && !refSet.Contains(itemRef))
							{																
								refSet.Add(itemRef);
								
								row = ds.AddEmptyRow(itemRef); 
								ds.SetValue(row, "Name", serie.Name);
								ds.SetValue(row, "AssignedColor", GetColorString(serie.Color));
								ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(itemRef)));
							}
							
							for (int i = 0; i < serie.Items.Count ; i++)
							{
								var item = serie.Items[i];
								
								itemRef = item.Reference;
								if (!itemRef.IsEmpty && !refSet.Contains(itemRef))
								{																
									refSet.Add(itemRef);
									
									row = ds.AddEmptyRow(itemRef); 
									ds.SetValue(row, "Name", item.Text);
                                    ds.SetValue(row, "AssignedColor", GetColorString(item.Color));
                                    ds.SetValue(row, "Color", GetColorString(colorMap.GetDBColor(itemRef)));
								}
							}
						}
					}
				}
				
				// Column infos give the three columns widths of 60, 30 and 10. Only the Color
				// column is editable, and both colour columns are shown as colours.
				ds.SortColumns.Add("Name");
				ds.Sort();
				
				ds.Info = new AlfaDataSetInfo();
				ds.Info.CreateColInfo (Tr.Translate("Name"), ds.GetColIndex("Name"), 60);
				AlfaDataSetColInfo colorInfo = ds.Info.CreateColInfo (Tr.Translate("Color"), ds.GetColIndex("Color"), 30);
				colorInfo.SubType = AlfaDataSetColSubType.Color;
				colorInfo.ReadOnly = false;
				ds.Info.CreateColInfo (Tr.Translate("Assigned Color"), ds.GetColIndex("AssignedColor"), 10).SubType = AlfaDataSetColSubType.Color;
			}
			
			// Written even when `ds` is null, which replaces any data set left from an earlier
			// edit.
			Globals["ObjectColorDataSet"] = ds;
		}

        /// <summary>
        /// `Color.Empty` maps to an empty string; other colours use the HTML notation, for example
        /// ARGB (255, 255, 128, 0) gives "#FF8000".
        /// </summary>
        private string GetColorString(Color aColor)
        {
            if (aColor == Color.Empty)
                return "";

            return ColorTranslator.ToHtml(aColor);
        }

		protected override void CreateButtonsForStandardOperations()
		{
			base.CreateButtonsForStandardOperations();

			bool isDataWorkbench = view.IsDataWorkbench;
		}
		
		/// <summary>
		/// Disabled buttons stay disabled. Link buttons without a class name are always enabled.
		/// The standard colour-editing button needs the server option, must not be in read-only
		/// mode when it is marked `DisableInShowMode`, and needs a chart with a reference. All
		/// others defer to the base.
		/// </summary>
		protected override bool IsStdButtonEnabled (AlfaButton aBtn)
		{
			if (!aBtn.Enabled)
				return false;
			
			if (aBtn.Operation == ButtonOperation.Link && string.IsNullOrEmpty(aBtn.ClassName))
			{
				return true;
			}
			
			if (aBtn.IsStandard && aBtn.Operation == ButtonOperation.ShowEditor && aBtn.Name == EditColorsButtonName)
			{
                if (!ms.Alias.ServerOptions.AllowEditObjectColors)
                    return false;
                
				if (ViewMode == AppViewMode.ReadOnly && aBtn.DisableInShowMode)
					return false;
				
				if (graphicObject == null || graphicObject.IsRefEmpty)
					return false;
				
				return true;
			}
			
			return base.IsStdButtonEnabled (aBtn);
		}
		
		/// <summary>
		/// For the standard colour-editing button, the event gets a temporary instance of the class
		/// "SEMANTICCLASS", or of the first class if that name is absent. The fixed component id
		/// lets later clicks find and reuse the same instance. The colour data set is rebuilt
		/// before the editor opens.
		/// </summary>
		public override void PreprocessEvent(PresentationEvent e)
		{
			base.PreprocessEvent(e);
			
			if (e.ActionInfo != null && e.ActionInfo.Button != null && e.ActionInfo.Button.Name == EditColorsButtonName && e.ActionInfo.Button.IsStandard)
			{
				AlfaClass semanticClass = ms.FindClassByName("SEMANTICCLASS");
				if (semanticClass == null && ms.Classes.Count > 0)
					semanticClass = ms.Classes[0];
				
				if (semanticClass != null)
				{
					int tmpComponentId = -1000;
					AlfaReference instanceRef = new AlfaReference(semanticClass.Id, tmpComponentId);
					AlfaInstance instance = ms.GetInstance( instanceRef);
					if (instance == null)
						instance = ms.CreateTmpInstance(semanticClass, tmpComponentId);
					if (instance != null)
					{
						e.ActionInfo.Instance = instance;
						e.ActionInfo.Reference = instanceRef;
					}
				}
				
				PrepareColorDataSet();
			}
		}
		
        /// <summary>
        /// Renders the chart plus legend into pages of `aSize` at `aResolution` dpi, saves each
        /// page as a PNG in `aDirectory` and returns the file names in page order. `aDirectory` is
        /// joined to the name without a separator, so it must already end with one. The chart's
        /// zoom and resolution are restored in the finally block even if rendering fails.
        /// </summary>
        public override AlfaStrArray GetDataForWebPrint(SizeF aSize, int aResolution, float aScaling, string aDirectory)
        {
            if (graphicObject == null)
                return new AlfaStrArray();

            AlfaStrArray images = new AlfaStrArray();

            double savedZoomFactor = graphicObject.ZoomFactor;
            int savedResolution = graphicObject.Resolution;

            graphicObject.Resolution = aResolution;
            // `aScaling` is a percentage; 150 gives a chart zoom factor of 1.5.
            graphicObject.ZoomFactor = aScaling / 100d;

            Bitmap img = null;
            Image legendImage = null;
            Rectangle rectImage = Rectangle.Empty;
            Rectangle rectLegend = Rectangle.Empty;

            try
            {
                img = AlfaPublicationGenerator.EssentialObjects.GetPresentationObjectImage(this, null) as Bitmap;
                img.SetResolution(96f, 96f);


                if (legend != null)
                {
                    // The legend is scaled by the print resolution relative to 96 dpi, for example
                    // 300 dpi gives 3.125.
                    float scale = ((float)aResolution) / 96f;
                    legendImage = legend.GetImage(ms, scale);
                }

                Size totalSize = Size.Empty;

                rectImage = new Rectangle(new Point(0, 0), img.Size);

                // The legend sits 10 pixels from the left and 10 pixels below the chart image.
                // Without a legend its size stays zero, so the total height is the image height
                // plus 10.
                rectLegend = new Rectangle(10, rectImage.Bottom + 10, 0, 0);
                if (legendImage != null)
                    rectLegend.Size = legendImage.Size;

                totalSize.Width = Math.Max(rectImage.Right, rectLegend.Right);
                totalSize.Height = rectLegend.Bottom;

                Size imgSize = new Size();
                // Page size converts millimetres to pixels at the given dpi and rounds up: 210 mm
                // at 300 dpi gives ceil(2480.31) = 2481 pixels.
                imgSize.Width = (int)System.Math.Ceiling(aSize.Width * aResolution / 25.4);
                imgSize.Height = (int)System.Math.Ceiling(aSize.Height * aResolution / 25.4);

                Color back = Color.White;

                string imageBaseName = AlfaGuid.New();
                Size numPages = new Size();

                // Ceiling division: a 3000-pixel-wide picture on 2481-pixel pages needs (3000 +
                // 2480) / 2481 = 2 columns.
                numPages.Width = (totalSize.Width + imgSize.Width - 1) / imgSize.Width;
                numPages.Height = (totalSize.Height + imgSize.Height - 1) / imgSize.Height;

                bool cont = true;
                int numberWebExport = 1;

                while (cont)
                {
                    Bitmap newImg = null;
                    Graphics g = null;
                    string imageName = imageBaseName + "_" + numberWebExport.ToString(CultureInfo.InvariantCulture) + ".PNG";

                    try
                    {
                        Rectangle newImgBounds = new Rectangle(0,0, imgSize.Width, imgSize.Height);
                        try
                        {
                            newImg = new Bitmap(newImgBounds.Width, newImgBounds.Height);
                        }
                        catch (System.Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Debug, ex.Message, ex);
                            // A failed Bitmap allocation here means the page is too large. It is
                            // reported as a PrideRenException, not as the raw GDI+ error.
                            throw new PrideRenException(TooLargeImageMessage);
                        }

                        // Pages are numbered row by row from 1: with 2 columns, page 3 is row 1,
                        // column 0, so its window starts one page height down.
                        int verticalPage = (numberWebExport - 1) / numPages.Width;
                        int horizontalPage = (numberWebExport - 1) % numPages.Width;
                        Point location = new Point(imgSize.Width * horizontalPage, imgSize.Height * verticalPage);
                        Rectangle currentScreen = new Rectangle(location, imgSize);

                        g = Graphics.FromImage(newImg);
                        SolidBrush backBrush = new SolidBrush(back);
                        g.FillRectangle(backBrush, newImgBounds);
                        backBrush.Dispose();

                        // Only the part of the chart inside the current page window is copied. It
                        // is drawn at the page origin, which matches because the chart image
                        // starts at (0,0).
                        Rectangle destination = rectImage;
                        if (destination.IntersectsWith(currentScreen))
                        {
                            destination.Intersect(currentScreen);
                            g.DrawImage(img, 0, 0, destination, GraphicsUnit.Pixel);
                        }

                        if (legendImage != null)
                        {
                            destination = rectLegend;
                            if (destination.IntersectsWith(currentScreen))
                            {
                                destination.Intersect(currentScreen);
                                // `pt` is where the visible part of the legend lands on this page.
                                // The rectangle is then moved into legend-image coordinates, so it
                                // selects the matching source region.
                                Point pt = new Point(destination.Left - currentScreen.Left, destination.Top - currentScreen.Top);
                                destination.Location = new Point(destination.Left - rectLegend.Left, destination.Top - rectLegend.Top);
                                g.DrawImage(legendImage, pt.X, pt.Y, destination, GraphicsUnit.Pixel);
                            }
                        }

                        g.Dispose();
                        g = null;
                        newImg.Save(aDirectory + imageName, ImageFormat.Png);
                    }
                    finally
                    {
                        if (g != null)
                            g.Dispose();
                        if (newImg != null)
                            newImg.Dispose();
                    }

                    images.Add(imageName);
                    numberWebExport++;

                    // Stops after the last page, Width * Height pages in all; at least one page is
                    // always written.
                    cont = numberWebExport <= (numPages.Width * numPages.Height);
                }
            }
            finally
            {
                graphicObject.Resolution = savedResolution;
                graphicObject.ZoomFactor = savedZoomFactor;

                if (img != null)
                    img.Dispose();
                if (legendImage != null)
                    legendImage.Dispose();
            }
            
            return images;
        }


        /// <summary>
        /// A word-cloud chart keeps its SVG export data for the length of the export;
        /// `OnAfterExport` clears it again.
        /// </summary>
        public override object OnBeforeExport(PresentationEvent anExportEvent)
        {
            if (GraphicObject is WordsCloudGraphics wordsCloudGraphics)
                wordsCloudGraphics.SaveSvgExportData(anExportEvent);

            return base.OnBeforeExport(anExportEvent);
        }

        public override void OnAfterExport(PresentationEvent anExportEvent, object anOnBeforeExportResult)
        {
            if (GraphicObject is WordsCloudGraphics wordsCloudGraphics)
                wordsCloudGraphics.ClearSvgExportData();

            base.OnAfterExport(anExportEvent, anOnBeforeExportResult);
        }
    }
}
