/*
 * Base class for SVG business graphics. It holds layout margins, a style, the selection and a
 * hyperlink table, and it builds JavaScript snippets for scaling, clicks and tooltips that embed
 * UniqueName so the scripts can find their host element. It also measures text with GDI+ so that
 * derived charts can lay out labels. Virtual hooks such as SetStyle, PreRender, GetSize,
 * GetLegendItems, RenderToAlfaSvgGraphics, GetRawSvgText and GetBitmap return defaults here.
 * presObject supplies RenderSettings and the GUI scheme, so it must be set before UniqueName,
 * RenderSettings or the script builders are used.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Drawing;
using System.IO.Compression;
using Newtonsoft.Json;
using AlfaCore;
using QuanoLix;
using MibeNor;
using System.Xml;
using System.Reflection;
using Microsoft.Extensions.Primitives;
namespace PrideRen
{
    public class AlfaSvgBusinessGraphic 
    {
        /// <summary>
        /// The constructor sets this from the runtime counter. UniqueName and GetImageMapName both
        /// derive from it.
        /// </summary>
        protected string uniqueName="";
        public string LegendTitle {get;set;}
        protected AlfaReference selection = AlfaReference.Empty;
        protected bool selectionEnabled;
        protected int hMargin = 10;
        protected int vMargin = 10;
        protected int vButtonsBar = 24;

        protected int leftSvgBorder = 2;
        protected int rightSvgBorder = 2;
        protected int topSvgBorder = 1;
        protected int bottomSvgBorder = 2;

        protected int minSvgChartWidth = 100;
        protected int minSvgChartHeight = 100;

        protected bool bView3D;
        protected AlfaSvgBusinessGraphicStyle style = new AlfaSvgBusinessGraphicStyle();
        protected bool supportHints = true;
        /// <summary>
        /// linkHash maps an AlfaReference to its graphic item, and linkId is a running counter
        /// alongside it. Clear resets both together.
        /// </summary>
        protected int linkId = 0;
        protected Hashtable linkHash = new Hashtable();
        protected bool bSupportSvgExport;
        protected LegendItemType legendItemType = LegendItemType.Rectangle;
        protected LabelOrientation labelOrientation = LabelOrientation.Auto;
        protected int legendItemsProRow = 1;
        protected int legendItemsProCol =3;

        protected AlfaPresentationObject presObject;

        //FONT & COLOR
        protected string bgColor="";
        protected string cornerRadius = "";

        protected string wpfAssembly="SLVisifire.Charts";


        public AlfaSvgBusinessGraphic()
		{
			// The counter string becomes the base name. For example, a counter value of "42" with
			// extension "svg" gives UniqueName "42.svg" and map name "42_map".
			uniqueName = AlfaRunTimeEnv.GetCounterAsString();
		}



        [JsonIgnore()]
        public AlfaGuiScheme GuiScheme
        {
            get
            {
                // Falls back to the current global scheme when no presentation object or model
                // source is attached.
                AlfaGuiScheme aScheme = AlfaGuiScheme.CurrentScheme;
                if (presObject != null && presObject.ModelSource != null)
                {
                    aScheme = presObject.ModelSource.GuiScheme;
                }
                return aScheme;
            }
        }

		public bool SupportSvgExport { get { return bSupportSvgExport; } }

    //HYPERLINKS
    public void Clear()
    {
      linkHash.Clear();
      // Resetting the counter together with the table means link numbering starts again from zero
      // after a clear.
      linkId = 0;
    }

    public AlfaSvgBusinessGraphicItem GetLinkItem(AlfaReference aRef)
    {
      // The Hashtable indexer returns null for an absent key, and `as` turns a value of another
      // type into null. A lookup that misses therefore yields null rather than throwing.
      return linkHash[aRef] as AlfaSvgBusinessGraphicItem;
    }

    [JsonIgnore()]
    public AlfaSvgBusinessGraphicStyle Style
    {
      get { return style; }      
    }
  
    public LegendItemType LegendItemType
    {
      get { return legendItemType; }
      set { legendItemType = value; }
    }
    public LabelOrientation LabelOrientation
    {
      get { return labelOrientation; }
      set { labelOrientation = value; }
    }

    public string UniqueName
    {
      // This goes through RenderSettings, which dereferences presObject, so it throws if
      // PresentationObject has not been set. The script builders embed this value as the element
      // id they look up.
      get { return uniqueName + "." +  RenderSettings.ImageFileExtension; }
    }

    public PORenderSettings RenderSettings
    {
      // There is no null check: the presentation object must be assigned before any render setting
      // is read.
      get { return presObject.RenderSettings; }
    }


    [JsonIgnore()]
    public AlfaReference Selection 
	{
      get { return selection; }
      set { selection = value; }
    }
    
    public bool SelectionEnabled
    {
        get { return selectionEnabled; }
        set { selectionEnabled = value; }
    }

    public int LegendItemsProCol
    {
      get { return legendItemsProCol; }
      set { legendItemsProCol = value; }
    }

    public static string HtmlTagForInlineSvg
    {
      get
      {
        return "<html xmlns:iSvg='http://www.w3.org/2000/svg'>\r\n";
      }
    }

    public static string HtmlHeaderSupportForInlineSvg
    {
      get
      {
          // The namespace attribute name is built from the resource prefix. The returned header
          // ends with an open svg:svg start tag, so the caller must append the remaining
          // attributes and close the tag.
          string xmlns = "xmlns:svg" + AlfaSvgMessageResources.SVGNS_PREFFIX;
        return
          "<meta http-equiv='X-UA-Compatible' content='IE=edge,chrome=1'/>\r\n" +
          "<meta http-equiv='Content-Script-Type' content='application/ecmascript' />\r\n" +
          "<meta http-equiv='Content-Style-Type' content='text/css' />\r\n" +
                 "<meta http-equiv='Content-Type' content='image/svg+xml;charset=UTF-8' />\r\n" +
         "<?xml version='1.0' encoding='UTF-8'?>\r\n" +
          "<object data='zoomscript.svg' type='image/svg+zip'" + 
                    " id='zoom' style='position:absolute;width:0;height:0;visibility:hidden'/>\r\n"+
          "<object data='selectionscript.svg' type='image/svg+zip'" +
                    " id='select' style='position:absolute;width:0;height:0;visibility:hidden'/>\r\n" +
          "<object data='hintscript.svg' type='image/svg+zip'" + 
                    " id='hints' style='position:absolute;width:0;height:0;visibility:hidden'/>\r\n" +
			  
			  "<object data='SVGFilesJS/AlfaSvgChartBase.js' xmlns='http://www.w3.org/1999/xhtml' type='image/svg+zip'" + 
                    " id='AlfaSvgChartBase' style='position:absolute' onload='return false'/>\r\n"+
	  		  "<object data='SVGFilesJS/AlfaSvgFlChart.js' xmlns='http://www.w3.org/1999/xhtml' type='image/svg+zip'" + 
                    " id='AlfaSvgFlChart' style='position:absolute' onload='return false'/>\r\n"+
			  
			  "<script id='AlfaSvgChartBaseScript' xlink:href='SVGFilesJS/AlfaSvgChartBase.js' type='text/javascript' />\r\n" +
	  		  "<script id='AlfaSvgFlChartScript' xlink:href='SVGFilesJS/AlfaSvgFlChart.js' type='text/javascript' />\r\n"+

      	  "<svg:svg " + xmlns + "='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink' \r\n";

      }
    }
    
    
        //WPF
    [JsonIgnore()]
    public AlfaPresentationObject PresentationObject
    {
      get { return presObject; }
      set { presObject=value;}
    }

    [JsonIgnore()]
    public string WPFAssembly
    {
      get { return wpfAssembly; }
      set { this.wpfAssembly = value; }
    }

    public string BColor
    {
      get { return bgColor; }
      set { bgColor=value;}
    }
    public string CornerRadius
    {
      get { return cornerRadius; }
      set { cornerRadius=value;}
    }
    public bool View3D
    {
      get { return bView3D; }
      set { bView3D=value;}
    }

  
    protected virtual void SetStyle()
    {}
 
    /// <summary>
    /// getHtmlDocument uses window.document when document.all exists, and otherwise the parent
    /// window's document. getXScale and getYScale divide the viewBox width or height by the client
    /// size of the element whose id is UniqueName, which converts screen pixels to SVG user units.
    /// For example, a viewBox width of 800 inside a 400-pixel-wide element gives a scale of 2.
    /// Errors are swallowed, so the functions then return undefined.
    /// </summary>
    protected string GetBasicScripts()
    {
      return

        "// basic scripts\r\n" +

				"\r\n" +

        "function getHtmlDocument()\r\n" +
        "{\r\n" +
        "  try {\r\n" +
        "    var mainDoc = null;\r\n" +
        "    if ( window.document.all != null ) // IE Browser v.6.0.3790.0\r\n" +
        "      mainDoc = window.document;\r\n" +
        "    else { // regular IE Browser\r\n" +
        "      var par = window.parent;\r\n" +
        "      if(par == null) return;\r\n" +
        "      mainDoc = par.document;\r\n" +
        "    }\r\n" +
        "    return mainDoc;\r\n" +
        "  } \r\n" +
        "  catch (err) {\r\n" +
        "  }\r\n" +
        "}\r\n" +

				"\r\n" +

        "function getSvgDocument()\r\n" +
        "{\r\n" +
        "  try { return document; } catch (ex) {}\r\n" +
        "}\r\n" +

				"\r\n" +

        "function getXScale()\r\n" +
        "{\r\n" +
        "  try {\r\n" +
        "     var svgRoot = getSvgDocument().documentElement;\r\n" +
        "     var viewbox = new String(svgRoot.getAttribute('viewBox'));\r\n" +
        "     var viewboxes = viewbox.split(' ');\r\n" +
        "     var width = viewboxes[2];\r\n" +
        "     var htmlDoc = getHtmlDocument();\r\n" +
        "     var embed = htmlDoc.getElementById('" + UniqueName + "');\r\n" +
        "     var eWidth = parseFloat(embed.clientWidth);\r\n" +
        "     var scaleX = width / eWidth;\r\n" +
        "     return scaleX;\r\n" +
        "  }\r\n" +
        "  catch (ex) {}\r\n" +
        "}\r\n" +

				"\r\n" +

        "function getYScale()\r\n" +
        "{\r\n" +
        "  try {\r\n" +
        "     var svgRoot = getSvgDocument().documentElement;\r\n" +
        "     var viewbox = new String(svgRoot.getAttribute('viewBox'));\r\n" +
        "     var viewboxes = viewbox.split(' ');\r\n" +
        "     var height = viewboxes[3];\r\n" +
        "     var htmlDoc = getHtmlDocument();\r\n" +
        "     var embed = htmlDoc.getElementById('" + UniqueName + "');\r\n" +
        "     var eHeight = parseFloat(embed.clientHeight);\r\n" +
        "     var scaleY = height / eHeight;\r\n" +
        "     return scaleY;\r\n" +
        "  }\r\n" +
        "  catch (ex) {}\r\n" +
        "}\r\n" +
				"// end basic scripts\r\n";


    }

    /// <summary>
    /// The snippet calls hideHint, defined by GetTooltipScripts, and getHtmlDocument, defined by
    /// GetBasicScripts, so both must be emitted with it. It finds the element 'hlink_' plus
    /// UniqueName and sets its classid. A click count above 1 sets its href to a
    /// DoubleClickInstance URL, otherwise to a SelectInstance URL, carrying ref, and then clicks
    /// it. If the document or element is missing, it returns without acting.
    /// </summary>
    protected string GetHyperlinkScripts()
    {
      return

        "// hyperlink scripts\r\n" +
        "function goToHyperlink(event, ref, aClassId)\r\n" +
        "{\r\n" +
			  "  try {\r\n" +
				"    hideHint(null);\r\n" +
        "    var numClicks = event.getDetail();\r\n" +
        "    var mainDoc = getHtmlDocument();\r\n" +
        "    if(mainDoc==null) return;\r\n" +
        "    var hyperlink = mainDoc.getElementById('hlink_" + UniqueName + "');\r\n" +
        "    if(hyperlink==null) return;\r\n" +
        "    hyperlink.classid=aClassId;\r\n" +
        "    if(numClicks > 1) {\r\n" +
        "      hyperlink.href = 'http://AlfaProg?DoubleClickInstance=' + ref;\r\n" +
        "      hyperlink.click();\r\n" +
        "    }\r\n" +

        "    else {\r\n" +
        "      hyperlink.href = 'http://AlfaProg?SelectInstance=' + ref;\r\n" +
        "      hyperlink.click();\r\n" +
        "    }\r\n" +
			  "  }\r\n" +
			  "  catch(err) {\r\n" +
			  "  }\r\n" +
        "}\r\n" +
				"// end hyperlink scripts\r\n";
    }

    /// <summary>
    /// showHint walks up from the event target through its parents until it finds a non-empty
    /// torlafenHint attribute, and hides the tooltip if none exists. setTooltip places rectangle
    /// 'ttr' 5 pixels right of and below the pointer, with text 'ttt' 2 right and 13 lower, and
    /// multiplies by the scale factors from GetBasicScripts. The height is 17 and the width is the
    /// text length plus 4, both scaled. If the box passes the viewBox right edge it moves left by
    /// width plus 7, clamped at the left edge. For example, at scale 1 with svgWidth 500, rectX 480
    /// and width 60, it moves to 413. The vertical flip works the same way.
    /// </summary>
    protected string GetTooltipScripts()
    {
      return

        "// tooltip scripts\r\n" +
        "function showHint(event)\r\n" +
        "{\r\n" +
			  "  try {\r\n" +
        "    var elem = event.target;\r\n" +
        "    var hint = elem.getAttribute('torlafenHint');\r\n" +
        "    while(hint == null || hint == '') {\r\n" +
        "      elem = elem.parentNode;\r\n" +
        "      if(elem == null) break;\r\n" +
        "      hint = elem.getAttribute('torlafenHint');\r\n" +
        "    }\r\n" +
        "    if ( (hint == null) | (hint == '') ) {\r\n" +
        "      hideHint(event);\r\n" +
        "    }\r\n" +
        "    else {\r\n" +
        "      setTooltip(event, hint);\r\n" +
        "    }\r\n" +
			  "  } catch(err) {}\r\n" +
        "}\r\n" +
		
        "\r\n" +
        "function hideHint(event)\r\n" +
        "{\r\n" +
			  "  try {\r\n" +
        "    var ttrelem=getSvgDocument().getElementById('ttr');\r\n" +
        "    var tttelem=getSvgDocument().getElementById('ttt');\r\n" +
        "    ttrelem.setAttribute('style','visibility: hidden');\r\n" +
        "    tttelem.setAttribute('style','visibility: hidden');\r\n" +
			  "  } catch(err) {}\r\n" +
        "}\r\n" +

        "\r\n" +
        "function setTooltip(event, hint)\r\n" +
        "{\r\n" +
			  "   try {\r\n" +
        "    var tooltipRect=getSvgDocument().getElementById('ttr');\r\n" +
        "    var tooltipText=getSvgDocument().getElementById('ttt');\r\n" +
        "    var scaleX = getXScale();\r\n" +
        "    var scaleY = getYScale();\r\n" +
        "    var screenX = event.getScreenX();\r\n" +
        "    var screenY = event.getScreenY();\r\n" +
        "    var rectX = screenX + 5;\r\n" +
        "    var rectY = screenY + 5;\r\n" +
        "    tooltipRect.setAttribute('x', rectX * scaleX);\r\n" +
        "    tooltipRect.setAttribute('y', rectY * scaleY);\r\n" +
        "    var textX = rectX + 2;\r\n" +
        "    var textY = rectY + 13;\r\n" +
        "    var fontSize = 13 * scaleY;\r\n" +
        "    tooltipText.setAttribute('x', textX * scaleX);\r\n" +
        "    tooltipText.setAttribute('y', textY * scaleY);\r\n" +
        "    var strokeWidth = 0.5 * scaleY;\r\n" +
        "    var tooltipRectStyle = 'fill: #FFC; stroke: #000; stroke-width: ' + strokeWidth + '; visibility: visible';\r\n" +
        "    tooltipRect.setAttribute('style', tooltipRectStyle);\r\n" +
        "    var styleDescr = 'fill: #00C; font-size: ' + fontSize + '; visibility: visible';\r\n" +
        "    tooltipText.setAttribute('style',styleDescr);\r\n" +
        "    tooltipText.childNodes.item(0).data=hint;\r\n" +
        "    var height = 17 * scaleY;\r\n" +
        "    var width = (tooltipText.getComputedTextLength() + 4 * scaleX);\r\n" +
        "    tooltipRect.setAttribute('height', height);\r\n" +
        "    tooltipRect.setAttribute('width', width);\r\n" +
        "\r\n" +
        "    rectX = rectX * scaleX;\r\n" +
        "    textX = textX * scaleX;\r\n" +
        "    rectY = rectY * scaleY;\r\n" +
        "    textY = textY * scaleY;\r\n" +
        "\r\n" +
        "    var svgRoot = getSvgDocument().documentElement;\r\n" +
        "    var viewbox = new String(svgRoot.getAttribute('viewBox'));\r\n" +
        "    var viewboxes = viewbox.split(' ');\r\n" +
        "    var svgWidth = viewboxes[2];\r\n" +
        "    var svgLeft = viewboxes[0];\r\n" +
        "    if ( rectX + width > svgWidth ) {\r\n" +
	      "    \tvar offset = width + 7 * scaleX;//rectX + width - svgWidth;\r\n" +
        "       if ( rectX - offset < svgLeft )\r\n" +
	      "    \t\toffset = rectX - svgLeft;\r\n" +
        "    \trectX = rectX - offset;\r\n" +
        "    \ttextX = textX - offset;\r\n" +
        "    \ttooltipRect.setAttribute('x', rectX);\r\n" +
        "    \ttooltipText.setAttribute('x', textX);\r\n" +
        "    }\r\n" +
        "    var svgHeight = viewboxes[3];\r\n" +
        "    var svgTop = viewboxes[1];\r\n" +
        "    if ( rectY + height > svgHeight ) {\r\n" +
	      "    \tvar offset = height + 7 * scaleY;//rectY + height - svgHeight;\r\n" +
        "       if ( rectY - offset < svgTop )\r\n" +
	      "    \t\toffset = rectY - svgTop;\r\n" +
        "    \trectY = rectY - offset;\r\n" +
        "    \ttextY = textY - offset;\r\n" +
        "    \ttooltipRect.setAttribute('y', rectY);\r\n" +
        "    \ttooltipText.setAttribute('y', textY);\r\n" +
        "    }\r\n" +
        " }\r\n" +
			  " catch (ex) {}\r\n" +
        "}\r\n" +
				"// end tooltip scripts\r\n";

    }

    protected virtual void SetCustomBusinessContent()
    {}

    /// <summary>
    /// By default the size comes straight from the render settings; derived graphics may override
    /// it.
    /// </summary>
    protected virtual Size GetSize()
    {
      return RenderSettings.Size;
    }

	
	
		public virtual AlfaPOLegendItemArray GetLegendItems()
    {
      return new AlfaPOLegendItemArray();
    }
  
    public virtual void PreRender()
    {
    }

    public string GetImageMapName()
    {
      return uniqueName + "_map";
    }

		/// <summary>
		/// Reads the embedded zoom script resource as UTF-8 text. The stream is set back to
		/// position 0 before reading, so the text starts at the beginning, and it is closed in
		/// finally even when reading throws.
		/// </summary>
		private string WriteZoomScript()
		{
			Assembly anAssembly = this.GetType().Module.Assembly;
			Stream aStream = null;
			StreamReader aStreamReader = null;
			try
			{
				aStream = anAssembly.GetManifestResourceStream("PrideRen.Resources.SvgZoomScript.txt");
				new XmlTextReader(aStream);
				aStream.Position =0;

				aStreamReader = new StreamReader(aStream, Encoding.UTF8);
				string astring = aStreamReader.ReadToEnd();
				return astring;
			}
			finally
			{
				if(aStream != null)
					aStream.Close();
			}
		}

		/// <summary>
		/// Callers check this flag before calling RenderToAlfaSvgGraphics. In the base class the
		/// flag is false and the method yields null.
		/// </summary>
		public virtual bool UseAlfaSvgGraphicsRendering { get { return false; } }
		/// <summary>
		/// Base returns null and UseTorlafenSvgGraphicsRendering returns false.
		/// </summary>
		public virtual AlfaSvgGraphics RenderToAlfaSvgGraphics()
		{
			return null;
		}
    
	public virtual string GetRawSvgText()
	{
		return "";
	}

    public virtual Bitmap GetBitmap()
    {
      return null;
    }

    protected virtual string GetSelectedItemId()
    {
      return "";
    }

		/// <summary>
		/// A font is created from the text attributes for this single measurement and disposed
		/// afterwards.
		/// </summary>
		public Size MeasureString(string aString, TextAttributes aTa)
		{
			Font aFont = aTa.CreateFont();
			Size aRSize = MeasureString(aString, aFont);
			aFont.Dispose();
			return aRSize;
		}

		public Size MeasureString(string aString, Font font)
		{
			// A screen Graphics is used only for measuring. PageUnit Point gives results in
			// points, not pixels, and Size.Ceiling rounds up, so 10.2 by 12.1 becomes 11 by 13.
			// The Graphics is disposed even if measuring throws.
			Graphics aGraphics = Graphics.FromHwnd(System.IntPtr.Zero);
			aGraphics.PageUnit = GraphicsUnit.Point;
			SizeF sizef = Size.Empty;
			try
			{
				sizef = aGraphics.MeasureString(aString, font);
			}
			finally
			{
				aGraphics.Dispose();
			}
			return Size.Ceiling(sizef);
		}

		public Size[] MeasureStrings(string[] strings, TextAttributes aTa)
		{
			// The font is shared across all the strings and disposed after the batch.
			Font aFont = aTa.CreateFont();
			Size[] aRSizes = MeasureStrings(strings, aFont);
			aFont.Dispose();
			return aRSizes;
		}

		public Size[] MeasureStrings(string[] strings, Font font)
		{
			// One Graphics serves the whole array. The result runs parallel to the input, so an
			// empty input yields an empty array.
			Graphics aGraphics = Graphics.FromHwnd(System.IntPtr.Zero);
			aGraphics.PageUnit = GraphicsUnit.Point;
			Size[] sizes = new Size[strings.Length];
			try
			{
				for (int i = 0; i < strings.Length; i++)
				{
					SizeF sizef = aGraphics.MeasureString(strings[i], font);
					sizes[i] = Size.Ceiling(sizef);
				}
			}
			finally
			{
				aGraphics.Dispose();
			}
			return sizes;
		}

		/// <summary>
		/// Adds up all widths, which gives the total length of items laid side by side. An empty
		/// array gives 0.
		/// </summary>
		protected int GetWidth(Size[] sizes)
		{
			int sum = 0;
			for (int i = 0; i < sizes.Length; i++)
			{
				Size size = (Size)sizes[i];
				sum += size.Width;

			}
			return sum;
		}

		/// <summary>
		/// Returns the largest width over the inclusive range iStart to iEnd. iEnd is clamped to
		/// the last index, but iStart is not checked. For widths [30, 50, 20] with iStart 1 and
		/// iEnd 5, iEnd becomes 2 and the result is 50. An empty range returns 0.
		/// </summary>
		protected int GetMaxWidth(Size[] sizes, int iStart, int iEnd)
		{
			int sum = 0;
			if(iEnd > sizes.Length - 1)
			{
				iEnd = sizes.Length - 1;
			}
			for (int i = iStart; i < iEnd + 1; i++)
			{
				Size size = (Size)sizes[i];
				if (sum < size.Width)
				  sum = size.Width;

			}
			return sum;
		}

		/// <summary>
		/// Each width is divided by √2, which is the projection of a length at 45 degrees, and
		/// subtracted from a running offset j. j grows by each height plus 2. The method returns
		/// the largest overshoot below zero. For example, sizes (100,10) and (30,10) give -71 at j
		/// 0, then j becomes 12, and 12-22 gives -10, so the result is 71. It returns 0 when
		/// nothing overshoots.
		/// </summary>
		protected int GetExtraTextLength(Size[] sizes)
		{
			int maxx = 0;
			int j = 0;
			for (int i = 0; i < sizes.Length; i++)
			{
				int x = (int) System.Math.Ceiling( sizes[i].Width / System.Math.Sqrt(2));
				int xx = j - x;
				if (maxx > xx)
				  maxx = xx;
				j = j + sizes[i].Height + 2;				
			}
			return -maxx;
		}

		/// <summary>
		/// Only items whose Color is Color.Empty receive a palette color, so explicitly set colors
		/// are kept. A new ColorCollection is created for each call.
		/// </summary>
		public void SetColors(AlfaSvgBusinessGraphicItemArray array)
		{
			ColorCollection colorCollection = new ColorCollection();
			for (int i=0; i<array.Count;i++)
			{
				AlfaSvgBusinessGraphicItem item = array[i];
				if(item.Color == Color.Empty)
				  item.Color = colorCollection.NextColor();
			}
		}

    public ObjectColorMap GetColorMap()
    {
			ObjectColorMap colorMap = null;
      // Uses the solution's shared color map when a model source is attached, otherwise a new
      // ObjectColorMap. Solution itself is not null-checked.
      if (this.presObject != null && presObject.ModelSource !=null)
        colorMap = this.presObject.ModelSource.Solution.ObjectColorMap;
      else colorMap = new ObjectColorMap();
			return colorMap;
    }
  }
}
