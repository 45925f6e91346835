/*
 * Holds the identity and appearance settings of one diagram item and copies them onto a diagram
 * user item when it is rendered. Both RenderToDiagramItem overloads forward to the seven-argument
 * version. That version sets the text and tooltip, resizes the "Image" text node, and applies
 * colours and pen settings to the "BorderItem" child or, without one, to the item itself. It then
 * adds the class icon and either one indicator icon or a strip of indicator nodes. The rendered
 * item is kept in diagramObject so later code can fill in values from a data row. Static helpers
 * map ReportLineCap values to GDI+, diagram and link-arrow styles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using static PrideRen.AlfaPresentationDiagram;

namespace ITPlanSolution;

public class DiagramItemBase : IRefStereotypable, IReferencable, IIndicatorValue, IColorable, IIndicatorsList
{
	protected AlfaReference reference = AlfaReference.Empty;

	/// <summary>
	/// -1 is the default until a row or caller sets a stereotype; it is copied as-is onto rendered
	/// nodes.
	/// </summary>
	protected int stereotype = -1;

	protected string category = "";

	protected string image = "";

	protected RectangleF rect = RectangleF.Empty;

	protected Color backColor = Color.Empty;

	protected Color foreColor = Color.Empty;

	protected Color borderColor = Color.Empty;

	protected string picture = "";

	protected float borderWidth = 1f;

	protected float imageHeight = 0f;

	protected IndicatorInfo indicatorInfo;

	/// <summary>
	/// Default -1 means no round size: with Rounded on, RenderToDiagramItem then leaves the item's
	/// round size untouched, and SetTextImageBox uses an inset of 1.
	/// </summary>
	protected int roundSize = -1;

	protected string view = "";

	protected string tooltip = "";

	protected TextAttributes textAttr;

	protected bool bRounded = false;

	protected DashStyle borderStyle;

	protected AlfaDiagramObject diagramObject;

	/// <summary>
	/// Returned by Indicators without a copy; RenderIndicatorsList sorts this same list in place.
	/// </summary>
	private readonly List<IndicatorInfo> indicatorsList = new List<IndicatorInfo>();

	public bool ShowIndicatorsStrip { get; set; }

	public AlfaReference RelItemRef { get; set; } = AlfaReference.Empty;

	public object Tag { get; set; }

	public Tuple<AlfaDataSet, AlfaDataSetRow> DSRowInfo { get; set; } = null;

	public string ShapeTemplate { get; set; } = "";

	public double HeightMultiplier { get; set; } = 1.0;

	public AlfaDiagramObject DiagramObject
	{
		get
		{
			return diagramObject;
		}
		set
		{
			diagramObject = value;
		}
	}

	public List<IndicatorInfo> Indicators => indicatorsList;

	public string View
	{
		get
		{
			return view;
		}
		set
		{
			view = value;
		}
	}

	public TextAttributes TextAttr
	{
		get
		{
			return textAttr;
		}
		set
		{
			textAttr = value;
		}
	}

	public string Category
	{
		get
		{
			return category;
		}
		set
		{
			category = value;
		}
	}

	public IndicatorInfo IndicatorInfo
	{
		get
		{
			return indicatorInfo;
		}
		set
		{
			indicatorInfo = value;
		}
	}

	public float ImageHeight
	{
		get
		{
			return imageHeight;
		}
		set
		{
			imageHeight = value;
		}
	}

	public string Picture
	{
		get
		{
			return picture;
		}
		set
		{
			picture = value;
		}
	}

	public Color BackColor
	{
		get
		{
			return backColor;
		}
		set
		{
			backColor = value;
		}
	}

	public Color ForeColor
	{
		get
		{
			return foreColor;
		}
		set
		{
			foreColor = value;
		}
	}

	public Color BorderColor
	{
		get
		{
			return borderColor;
		}
		set
		{
			borderColor = value;
		}
	}

	public float BorderWidth
	{
		get
		{
			return borderWidth;
		}
		set
		{
			borderWidth = value;
		}
	}

	public DashStyle BorderStyle
	{
		get
		{
			return borderStyle;
		}
		set
		{
			borderStyle = value;
		}
	}

	public RectangleF Rectangle
	{
		get
		{
			return rect;
		}
		set
		{
			rect = value;
		}
	}

	public AlfaReference Reference
	{
		get
		{
			return reference;
		}
		set
		{
			reference = value;
		}
	}

	public int Stereotype
	{
		get
		{
			return stereotype;
		}
		set
		{
			stereotype = value;
		}
	}

	public string Image
	{
		get
		{
			return image;
		}
		set
		{
			image = value;
		}
	}

	public string Tooltip
	{
		get
		{
			return tooltip;
		}
		set
		{
			tooltip = value;
		}
	}

	public bool Rounded
	{
		get
		{
			return bRounded;
		}
		set
		{
			bRounded = value;
		}
	}

	public int RoundSize
	{
		get
		{
			return roundSize;
		}
		set
		{
			roundSize = value;
		}
	}

	public AlfaImage PictureImage { get; set; } = null;

	/// <summary>
	/// Values with no case here, such as Triangle or Circle, stay Flat, while NoAnchor maps to
	/// SquareAnchor rather than Flat.
	/// </summary>
	public static LineCap ConvertLineCap(ReportLineCap aLineCap)
	{
		LineCap result = LineCap.Flat;
		switch (aLineCap)
		{
		case ReportLineCap.ArrowAnchor:
			result = LineCap.ArrowAnchor;
			break;
		case ReportLineCap.DiamondAnchor:
			result = LineCap.DiamondAnchor;
			break;
		case ReportLineCap.RoundAnchor:
			result = LineCap.RoundAnchor;
			break;
		case ReportLineCap.NoAnchor:
		case ReportLineCap.SquareAnchor:
			result = LineCap.SquareAnchor;
			break;
		}
		return result;
	}

	/// <summary>
	/// NoAnchor has no case, so it and any unlisted value give None.
	/// </summary>
	public static DiagramLineCap ConvertToDiagramLineCap(ReportLineCap aLineCap)
	{
		DiagramLineCap result = DiagramLineCap.None;
		switch (aLineCap)
		{
		case ReportLineCap.ArrowAnchor:
			result = DiagramLineCap.ArrowAnchor;
			break;
		case ReportLineCap.DiamondAnchor:
			result = DiagramLineCap.DiamondAnchor;
			break;
		case ReportLineCap.RoundAnchor:
			result = DiagramLineCap.RoundAnchor;
			break;
		case ReportLineCap.SquareAnchor:
			result = DiagramLineCap.SquareAnchor;
			break;
		case ReportLineCap.ArrowedTriangle:
			result = DiagramLineCap.ArrowedTriangle;
			break;
		case ReportLineCap.Circle:
			result = DiagramLineCap.Circle;
			break;
		case ReportLineCap.Rhomb:
			result = DiagramLineCap.Rhomb;
			break;
		case ReportLineCap.Square:
			result = DiagramLineCap.Square;
			break;
		case ReportLineCap.Triangle:
			result = DiagramLineCap.Triangle;
			break;
		}
		return result;
	}

	/// <summary>
	/// The anchor-style values (ArrowAnchor, DiamondAnchor, RoundAnchor, SquareAnchor) have no case
	/// and give None.
	/// </summary>
	public static AlfaLinkArrowStyle ToLinkArrow(ReportLineCap aLineCap)
	{
		AlfaLinkArrowStyle result = AlfaLinkArrowStyle.None;
		switch (aLineCap)
		{
		case ReportLineCap.NoAnchor:
			result = AlfaLinkArrowStyle.None;
			break;
		case ReportLineCap.Triangle:
			result = AlfaLinkArrowStyle.Triangle;
			break;
		case ReportLineCap.ArrowedTriangle:
			result = AlfaLinkArrowStyle.ArrowedTriangle;
			break;
		case ReportLineCap.Circle:
			result = AlfaLinkArrowStyle.Circle;
			break;
		case ReportLineCap.Square:
			result = AlfaLinkArrowStyle.Square;
			break;
		case ReportLineCap.Rhomb:
			result = AlfaLinkArrowStyle.Rhomb;
			break;
		}
		return result;
	}

	/// <summary>
	/// double.MinValue marks "no value" and yields empty text; a whole number prints plainly (3.0
	/// gives "3"), and a fraction uses N2 (3.456 gives "3.46", with the current culture's
	/// separators). The field name is always "I1".
	/// </summary>
	public static UserItemIndicatorDef GetIndicatorDef(double indicatorVal, string indicatorStr)
	{
		string aFieldName = "I1";
		string text = "";
		if (indicatorVal != double.MinValue)
		{
			text = Math.Floor(indicatorVal) != indicatorVal ? indicatorVal.ToString("N2") : indicatorVal.ToString();
		}
		return new UserItemIndicatorDef(aFieldName, indicatorStr, text);
	}

	/// <summary>
	/// Unlike RenderToDiagramItem, this also sets ObjRef and does not touch colours, text or icons.
	/// </summary>
	public void SetBasicNodeInfo(AlfaDiagramNodeBase aNode)
	{
		aNode.ObjRef = reference;
		aNode.Stereotype = stereotype;
		aNode.Category = category;
		aNode.NavigationUrl = view;
		string text = tooltip;
		// An empty tooltip falls back to the item's image text.
		if (text == "")
		{
			text = image;
		}
		aNode.ToolTip = text;
	}

	/// <summary>
	/// Forwards with bSetImageText true, so the "Image" node gets the image string.
	/// </summary>
	public void RenderToDiagramItem(AlfaDiagramUserItem anUserItem, bool bShowClassIcon, bool bShowIndicator, double heightMulti = 1.0, bool showIndicatorsStrip = false, IndicatorFillPolicy fillPolicy = IndicatorFillPolicy.LeftAlign)
	{
		RenderToDiagramItem(anUserItem, bShowClassIcon, bShowIndicator, heightMulti, showIndicatorsStrip, fillPolicy, bSetImageText: true);
	}

	/// <summary>
	/// Lets callers pass bSetImageText before the optional arguments; the result is the same as the
	/// seven-argument call.
	/// </summary>
	public void RenderToDiagramItem(AlfaDiagramUserItem anUserItem, bool bShowClassIcon, bool bShowIndicator, bool bSetImageText, double heightMulti = 1.0, bool showIndicatorsStrip = false, IndicatorFillPolicy fillPolicy = IndicatorFillPolicy.LeftAlign)
	{
		RenderToDiagramItem(anUserItem, bShowClassIcon, bShowIndicator, heightMulti, showIndicatorsStrip, fillPolicy, bSetImageText);
	}

	public void RenderToDiagramItem(AlfaDiagramUserItem anUserItem, bool bShowClassIcon, bool bShowIndicator, double heightMulti, bool showIndicatorsStrip, IndicatorFillPolicy fillPolicy, bool bSetImageText)
	{
		// Stored so that SetDiagramItemsValues can later find the rendered item for this object.
		diagramObject = anUserItem;
		anUserItem.Stereotype = stereotype;
		anUserItem.Category = category;
		anUserItem.NavigationUrl = view;
		((AlfaDiagramContainerShape)anUserItem.Shape).CustomContent = true;
		if (bSetImageText)
		{
			anUserItem.SetText("Image", image);
		}
		else
		{
			// When image text is not wanted, a subclass can supply its own text; the base hook
			// does nothing.
			SetCustomText(anUserItem);
		}
		string text = tooltip;
		if (text == "")
		{
			text = image;
		}
		anUserItem.ToolTip = text;
		// If the template has a "BorderItem" node, every pen setting below goes to it; otherwise
		// it goes to the user item itself.
		IAlfaDiagramNodeBase alfaDiagramNodeBase = anUserItem.GetNode("BorderItem");
		// An unrounded item gets 0, which squares its corners; a rounded item with roundSize -1
		// gives a negative value and is skipped.
		double num = (bRounded ? roundSize : 0);
		if (num >= 0.0)
		{
			((AlfaDiagramNodeBase)anUserItem).RoundSize = num;
			if (alfaDiagramNodeBase != null)
			{
				alfaDiagramNodeBase.RoundSize = num;
			}
		}
		// Runs before the colours are applied, and reads roundSize, the pictures and the indicator
		// flags to place the text node.
		SetTextImageBox(anUserItem, bShowClassIcon, bShowIndicator, showIndicatorsStrip, heightMulti);
		// Color.Empty means no back colour was set, so the template's colours are kept.
		if (backColor != Color.Empty)
		{
			anUserItem.EnforceBackColor(backColor);
			if (backColor != Color.Transparent)
			{
				HSLColor hSLColor = new HSLColor(backColor);
				// The border colour is the back colour with halved luminosity, capped at 75:
				// luminosity 200 gives 75, and 120 gives 60.
				hSLColor.Luminosity = Math.Min(hSLColor.Luminosity / 2.0, 75.0);
				if (alfaDiagramNodeBase != null)
				{
					alfaDiagramNodeBase.PenAttr.Color = (Color)hSLColor;
				}
				else
				{
					anUserItem.PenAttr.Color = (Color)hSLColor;
				}
			}
		}
		// Comes after the derived colour, so an explicit border colour overrides it.
		if (borderColor != Color.Empty)
		{
			if (alfaDiagramNodeBase != null)
			{
				alfaDiagramNodeBase.PenAttr.Color = borderColor;
			}
			else
			{
				anUserItem.PenAttr.Color = borderColor;
			}
		}
		// Width and dash style are always applied, even at their defaults of 1 and the default
		// DashStyle.
		if (alfaDiagramNodeBase != null)
		{
			alfaDiagramNodeBase.PenAttr.Width = borderWidth;
			alfaDiagramNodeBase.PenAttr.Style = borderStyle;
		}
		else
		{
			anUserItem.PenAttr.Width = borderWidth;
			anUserItem.PenAttr.Style = borderStyle;
		}
		if (foreColor != Color.Empty)
		{
			IAlfaDiagramNodeBase node = anUserItem.GetNode("Image");
			if (node != null)
			{
				node.TextAttr.Color = foreColor;
				// On templates with a "WhiteRect" node, a very light fore colour is replaced with
				// black.
				if (anUserItem.GetNode("WhiteRect") != null && IsVeryLightColor(node.TextAttr.Color))
				{
					node.TextAttr.Color = Color.Black;
				}
			}
		}
		if (bShowClassIcon)
		{
			// A loaded PictureImage takes priority over the picture name.
			if (PictureImage != null)
			{
				anUserItem.SetIcon("ClassIcon", PictureImage);
			}
			else if (picture.HasContent())
			{
				anUserItem.SetIcon("ClassIcon", picture, false);
			}
			IAlfaDiagramNodeBase node2 = anUserItem.GetNode("ClassIcon");
			if (node2 != null && node2.Image != null)
			{
				node2.Image.MaskColor = "WindowText".ToLowerInvariant();
			}
		}
		// With indicators off, neither the single icon nor the strip is created.
		if (!bShowIndicator)
		{
			return;
		}
		// Without the strip, only the one IndicatorInfo is shown as the "IndicatorIcon" node; with
		// it, every entry in Indicators is laid out.
		if (!showIndicatorsStrip)
		{
			if (indicatorInfo != null)
			{
				if (indicatorInfo.PictureImage != null)
				{
					anUserItem.SetIcon("IndicatorIcon", indicatorInfo.PictureImage);
				}
				else
				{
					anUserItem.SetIcon("IndicatorIcon", indicatorInfo.IndicatorName, false);
				}
				if (indicatorInfo.Area != null)
				{
					IAlfaDiagramNodeBase node3 = anUserItem.GetNode("IndicatorIcon");
					if (node3 != null)
					{
						node3.ObjRef = anUserItem.ObjRef;
						node3.ActiveRef = indicatorInfo.Area.Reference;
						node3.NavigationUrl = indicatorInfo.Area.NavigationUrl;
						node3.ToolTip = indicatorInfo.Area.Image;
					}
				}
				// Attaches the value/name definition only when there is a real value or a
				// non-empty name.
				if (indicatorInfo.IndicatorValue > double.MinValue || indicatorInfo.IndicatorName != "")
				{
					anUserItem.SetGenInfo("IndicatorIcon", GetIndicatorDef(indicatorInfo.IndicatorValue, indicatorInfo.IndicatorName));
				}
			}
		}
		else
		{
			RenderIndicatorsList(anUserItem, fillPolicy, this as IIndicatorsList);
		}
	}

	/// <summary>
	/// Called only when bSetImageText is false; the base version sets no text.
	/// </summary>
	protected virtual void SetCustomText(AlfaDiagramUserItem anUserItem)
	{
	}

	/// <summary>
	/// Indicators are drawn as square nodes, each as wide as the strip is high, in a strip 5 units
	/// tall along the bottom of the item, or along the bottom of "WhiteRect" if the template has
	/// one.
	/// </summary>
	public void RenderIndicatorsList(AlfaDiagramUserItem anUserItem, IndicatorFillPolicy fillPolicy, IIndicatorsList list)
	{
		List<IndicatorInfo> indicators = list.Indicators;
		if (indicators.Count <= 0)
		{
			return;
		}
		// Sorts the caller's list in place, so its order stays changed after rendering.
		indicators.Sort();
		AlfaDiagramNodeShape alfaDiagramNodeShape = anUserItem.GetNode("WhiteRect") as AlfaDiagramNodeShape;
		AlfaDRect aRect = new AlfaDRect(7.0, ((AlfaDiagramNodeBase)anUserItem).Box.Height - 5.0, ((AlfaDiagramNodeBase)anUserItem).Box.Width - 7.0, 5.0);
		if (alfaDiagramNodeShape != null)
		{
			aRect = alfaDiagramNodeShape.Box;
			aRect.Top = aRect.Bottom - 5.0;
		}
		// Number of 5-unit slots: (int) truncates Width before the integer division, so a width of
		// 63.9 gives 63 / 5 = 12 slots, positions 0 to 11.
		int num = (int)aRect.Width / 5;
		for (int i = 0; i < indicators.Count; i++)
		{
			IndicatorInfo indicatorInfo = indicators[i];
			// ByIndex places each indicator at its own IndicatorIndex, so gaps are possible;
			// otherwise indicators go left to right in sorted order. Positions past the last slot
			// are dropped.
			int num2 = ((fillPolicy == IndicatorFillPolicy.ByIndex) ? indicatorInfo.IndicatorIndex : i);
			if (num2 < num)
			{
				SetIndicator(anUserItem, indicatorInfo, num2, aRect);
			}
		}
	}

	/// <summary>
	/// Creates one child node for an indicator. Its box sits at left + position × height, so a
	/// strip 5 high at position 3 starts 15 units in.
	/// </summary>
	private void SetIndicator(AlfaDiagramUserItem anUserItem, IndicatorInfo anIndicatorInfo, int aPosition, AlfaDRect indRect)
	{
		AlfaDiagramContainerShape aDiagramContainerShape = ((AlfaDiagramObject)anUserItem).Shape as AlfaDiagramContainerShape;
		AlfaDRect box = new AlfaDRect(indRect.Left + (double)aPosition * indRect.Height, indRect.Top, indRect.Height, indRect.Height);
		AlfaDiagramNodeShape alfaDiagramNodeShape = (AlfaDiagramNodeShape)aDiagramContainerShape.CreateObject("Node", box);
		((AlfaDiagramObjectShape)alfaDiagramNodeShape).Enabled = ((AlfaDiagramObject)anUserItem).Enabled;
		// Anchored bottom-left so the indicator keeps its place at the bottom when the item is
		// resized.
		aDiagramContainerShape.SetShapeAnchor((AlfaDiagramObjectShape)alfaDiagramNodeShape, AnchorStyles.Bottom | AnchorStyles.Left);
		alfaDiagramNodeShape.ImageName = anIndicatorInfo.IndicatorName;
		((AlfaDiagramObjectShape)alfaDiagramNodeShape).BackColor = Color.Transparent;
		((AlfaDiagramObjectShape)alfaDiagramNodeShape).PenAttr.Color = Color.Transparent;
		// A loaded PictureImage is used first; otherwise the owner diagram looks up an icon by the
		// indicator name.
		if (anIndicatorInfo.PictureImage != null)
		{
			(alfaDiagramNodeShape.Image = new NodeImage(NodeImage.ImageType.StaticImage, string.Empty)).SetFromAlfaImage(anIndicatorInfo.PictureImage);
		}
		else
		{
			alfaDiagramNodeShape.Image = ((AlfaDiagramObject)anUserItem).Owner.GetIconImage(anIndicatorInfo.IndicatorName, false);
		}
		((AlfaDiagramObjectShape)alfaDiagramNodeShape).ObjRef = ((AlfaDiagramObject)anUserItem).ObjRef;
		if (anIndicatorInfo.Area != null)
		{
			((AlfaDiagramObjectShape)alfaDiagramNodeShape).ActiveRef = anIndicatorInfo.Area.Reference;
			((AlfaDiagramObjectShape)alfaDiagramNodeShape).NavigationUrl = anIndicatorInfo.Area.NavigationUrl;
			((AlfaDiagramObjectShape)alfaDiagramNodeShape).ToolTip = anIndicatorInfo.Area.Image;
		}
		// This check rejects whitespace-only names, while the single-icon path in
		// RenderToDiagramItem only rejects the empty string.
		if (anIndicatorInfo.IndicatorValue > double.MinValue || !string.IsNullOrWhiteSpace(anIndicatorInfo.IndicatorName))
		{
			((AlfaDiagramObjectShape)alfaDiagramNodeShape).GenInfo = GetIndicatorDef(anIndicatorInfo.IndicatorValue, anIndicatorInfo.IndicatorName);
		}
	}

	/// <summary>
	/// Light means an HSLColor luminosity above 204; this is used to swap light text to black on
	/// "WhiteRect" templates.
	/// </summary>
	public bool IsVeryLightColor(Color aColor)
	{
		HSLColor hSLColor = new HSLColor(aColor);
		return hSLColor.Luminosity > 204.0;
	}

	/// <summary>
	/// Fits the "Image" text node to the item and does nothing if that node is missing. Without
	/// "WhiteRect", it widens the text over space that no icon uses. With an indicator strip, it
	/// keeps 5 units free below the text.
	/// </summary>
	private void SetTextImageBox(AlfaDiagramUserItem anUserItem, bool bShowClassIcon, bool bShowIndicator, bool showIndicatorsStrip, double heightMulti)
	{
		if (!(anUserItem.GetNode("Image") is AlfaDiagramNodeShape alfaDiagramNodeShape))
		{
			return;
		}
		AlfaDiagramNodeShape alfaDiagramNodeShape2 = anUserItem.GetNode("WhiteRect") as AlfaDiagramNodeShape;
		bool flag = alfaDiagramNodeShape2 != null;
		TextAttributes textAttributes = textAttr;
		if (textAttributes != null)
		{
			((AlfaDiagramObjectShape)alfaDiagramNodeShape).TextAttr.Set(textAttributes);
			// Copied attributes with no colour default to black.
			if (((AlfaDiagramObjectShape)alfaDiagramNodeShape).TextAttr.Color == Color.Empty)
			{
				((AlfaDiagramObjectShape)alfaDiagramNodeShape).TextAttr.Color = Color.Black;
			}
			if (flag && IsVeryLightColor(((AlfaDiagramObjectShape)alfaDiagramNodeShape).TextAttr.Color))
			{
				((AlfaDiagramObjectShape)alfaDiagramNodeShape).TextAttr.Color = Color.Black;
			}
		}
		AlfaDRect box = ((AlfaDiagramNodeBase)anUserItem).Box;
		AlfaDRect alfaDRect = alfaDiagramNodeShape.Box;
		// The inset from the item edge is roundSize when positive, else 1, and 0 for an unrounded
		// item.
		int num = 1;
		if (roundSize > 0)
		{
			num = roundSize;
		}
		if (!bRounded)
		{
			num = 0;
		}
		// With no class icon shown, the text starts at the inset instead of leaving room for the
		// icon.
		if (!flag && ((picture == "" && PictureImage == null) || !bShowClassIcon))
		{
			alfaDRect.Left = num;
		}
		// The right edge reaches the inset when no single indicator icon sits there, which
		// includes strip mode.
		if (!flag && (indicatorInfo == null || !bShowIndicator || (bShowIndicator && showIndicatorsStrip)))
		{
			alfaDRect.Right = box.Width - (double)num;
		}
		if (showIndicatorsStrip)
		{
			// Gap below the text, measured to the item bottom or to the bottom of "WhiteRect":
			// with bottom 40 and text bottom 38, the gap is 2, so the height shrinks by 3.
			double num2 = box.Height - alfaDRect.Bottom;
			if (flag)
			{
				num2 = alfaDiagramNodeShape2.Box.Bottom - alfaDRect.Bottom;
			}
			if (num2 < 5.0)
			{
				alfaDRect.Height -= 5.0 - num2;
			}
		}
		// The box is assigned back and the anchor set again so the container records the new
		// bounds.
		alfaDiagramNodeShape.Box = alfaDRect;
		((AlfaDiagramContainerShape)anUserItem.Shape).SetShapeAnchor((AlfaDiagramObjectShape)alfaDiagramNodeShape, ((AlfaDiagramObjectShape)alfaDiagramNodeShape).Anchor);
	}

	/// <summary>
	/// Copies only reference, stereotype and category; the other settings keep their values.
	/// </summary>
	public void SetAttributesFromRow(AlfaDataSetRow aRow)
	{
		reference = aRow.Reference;
		stereotype = aRow.Stereotype;
		category = aRow.Category;
	}
}
