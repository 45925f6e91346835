/*
 * Holds the data for one item of an SVG business graphic: its model reference, a navigation link
 * reference, its text, tooltip, color, transparency, label colors and legend placement. It also
 * defines a typed ArrayList that holds such items, and a style object with text attributes for
 * each chart region plus the selection color and width. Items receive their id from a runtime
 * counter when they are created. The style replaces its initial text attributes with fonts from
 * the current GUI scheme in its constructor.
 */
using System;
using System.Collections;
using System.Drawing;

using QuanoLix;
using AlfaCore;
using Newtonsoft.Json;

namespace PrideRen
{
	public class AlfaSvgBusinessGraphicItem
	{
		protected double transparency;
		protected double boundarywidth;

		public string LabelText { get; set; } = string.Empty;
		public string LabelHeight { get; set; } = string.Empty;

		protected Color color = Color.Empty;
		protected AlfaReference reference = AlfaReference.Empty;
		protected AlfaReference linkRef = AlfaReference.Empty;
		protected String text = "";
		/// <summary>
		/// The id is assigned by this initialiser under both constructors. Assigning Id afterwards
		/// replaces it.
		/// </summary>
		protected String id = "torlafenIt" + AlfaRunTimeEnv.GetCounterAsString();
		protected String toolTip = "";
		protected String view = "";
		protected String refContext = "";
		protected bool bVisible = true;
		protected String legendtext = "";
		protected String legendgroup = "";

		public AlfaSvgBusinessGraphicItem(AlfaReference aRef)
		{
			this.reference = aRef;
		}

		/// <summary>
		/// Leaves reference at AlfaReference.Empty, so subclasses that use this constructor must
		/// set Reference themselves.
		/// </summary>
		protected AlfaSvgBusinessGraphicItem()
		{
		}

		public bool Visible
		{
			get => bVisible;
			set => this.bVisible = value;
		}

		public String RefContext
		{
			get => refContext;
			set => refContext = value;
		}

		/// <summary>
		/// Both references are left out of JSON serialization, so serialized items carry only their
		/// display data.
		/// </summary>
		[JsonIgnore]
		public AlfaReference Reference
		{
			get => reference;
			set => reference = value;
		}

		[JsonIgnore]
		public AlfaReference LinkRef
		{
			get => linkRef;
			set => linkRef = value;
		}

		public String Text
		{
			get => text;
			set => text = value;
		}

		public String View
		{
			get => view;
			set => view = value;
		}

		public String Id
		{
			get => id;
			set => id = value;
		}
		public String ToolTip
		{
			get => toolTip;
			set => toolTip = value;
		}

		public Color Color
		{
			get => color;
			set => color = value;
		}

		public double Transparency
		{
			get => transparency;
			set => transparency = value;
		}

		public double Boundarywidth
		{
			get => boundarywidth;
			set => boundarywidth = value;
		}

		public string LegendText
		{
			get => legendtext;
			set => legendtext = value;
		}

		public string LegendGroup
		{
			get => legendgroup;
			set => legendgroup = value;
		}

		public Color? LabelForeColor { get; set; }
		public Color? LabelBackgroundColor { get; set; }
		public Color? LabelBorderColor { get; set; }
		public Color? LabelConnectionColor { get; set; }
		/// <summary>
		/// Converts a percentage string to a fraction clamped to 0..1. For example, "40" gives 0.4,
		/// "150" gives 1 and "-5" gives 0. Null, empty or unparsable input gives 0. Parsing uses
		/// the current culture, so the accepted decimal separator depends on it.
		/// </summary>
		public static double ToTransparency(string designString)
		{
			double tmp = 0;
			if (!string.IsNullOrEmpty(designString))
			{
				if (double.TryParse(designString, out tmp))
				{
					tmp = Math.Max(0, Math.Min(1, tmp / 100));
				}
			}
			return tmp;
		}
	}

	/// <summary>
	/// The indexer hides the base indexer and casts on read, so every stored entry must be an item
	/// or null. The inherited Add does not check the type.
	/// </summary>
	public class AlfaSvgBusinessGraphicItemArray : ArrayList
	{
		public AlfaSvgBusinessGraphicItemArray()
		{
		}
		public AlfaSvgBusinessGraphicItemArray(int aSize) : base(aSize)
		{
		}
		public new AlfaSvgBusinessGraphicItem this[int index]
		{
			get { return (AlfaSvgBusinessGraphicItem)base[index]; }
			set { base[index] = value; }
		}
	}

	public class AlfaSvgBusinessGraphicStyle
	{
		/// <summary>
		/// These instances are replaced in the constructor by the scheme fonts. They matter only if
		/// a subclass reads a field before that happens.
		/// </summary>
		private TextAttributes headerTextAttributes = new TextAttributes();
		private TextAttributes footerTextAttributes = new TextAttributes();
		private TextAttributes labelsTextAttributes = new TextAttributes();
		private TextAttributes captionsTextAttributes = new TextAttributes();
		private TextAttributes legendTextAttributes = new TextAttributes();
		private TextAttributes valueTagsTextAttributes = new TextAttributes();
		private Color selectionColor = Color.Black;
		private int width = 648;

		/// <summary>
		/// Reads each font from AlfaGuiScheme.CurrentScheme at the moment the style is constructed.
		/// </summary>
		public AlfaSvgBusinessGraphicStyle()
		{
			labelsTextAttributes = AlfaGuiScheme.CurrentScheme.SvgLabelFont;
			headerTextAttributes = AlfaGuiScheme.CurrentScheme.SvgHeaderFont;
			footerTextAttributes = AlfaGuiScheme.CurrentScheme.SvgFooterFont;
			legendTextAttributes = AlfaGuiScheme.CurrentScheme.SvgLegendFont;
			valueTagsTextAttributes = AlfaGuiScheme.CurrentScheme.SvgValueFont;
			captionsTextAttributes = AlfaGuiScheme.CurrentScheme.SvgCaptionFont;
		}

		public TextAttributes HeaderTextAttributes
		{
			get => (headerTextAttributes); 
			set => headerTextAttributes = value;
		}

		public TextAttributes FooterTextAttributes
		{
			get => (footerTextAttributes); 
			set => footerTextAttributes = value; 
		}

		public TextAttributes LabelsTextAttributes
		{
			get => (labelsTextAttributes); 
			set => labelsTextAttributes = value;
		}

		public TextAttributes CaptionTextAttributes
		{
			get => (captionsTextAttributes); 
			set => captionsTextAttributes = value; }

		public TextAttributes LegendTextAttributes
		{
			get => (legendTextAttributes); 
			set => legendTextAttributes = value;
		}

		public TextAttributes ValueTagsTextAttributes
		{
			get => (valueTagsTextAttributes); 
			set => valueTagsTextAttributes = value;
		}

		public Color SelectionColor
		{
			get => (selectionColor); 
			set => selectionColor = value;
		}

		/// <summary>
		/// Builds an inline SVG stroke declaration from SelectionColor. ColorTranslator.ToHtml
		/// gives a name for named colors and hex otherwise. The default black gives "stroke:Black;
		/// stroke-width:30", while Color.FromArgb(255,0,0) gives "stroke:#FF0000; stroke-width:30".
		/// </summary>
		public string SelectionStyle
		{
			get => ("stroke:" + ColorTranslator.ToHtml(selectionColor) + "; stroke-width:30");
		}

		public int Width
		{
			get => (width); 
			set => width = value; }
	}
}
