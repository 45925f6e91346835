/*
 * Holds a tree of AlfaStructureItem nodes under root and draws it as a chart of boxes joined by
 * lines inside this node shape's box. SetItemPositions lays the tree out in logical units, filling
 * each item's box edges and logSize. UpdateBoxSize can then grow the box to fit.
 * CalculateScreenPos maps that layout into the box through the shared info object, and DrawTree
 * paints items, shadows and connectors from the item rects that step produces. Hit testing walks
 * the same tree and reads the same rects, so positions must be set before drawing or testing.
 * Layout settings round-trip through XML attributes and a binary buffer in a fixed field order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.Collections;

namespace QuanoLix
{
public class AlfaDiagramStructureShape: AlfaDiagramNodeShape, IAlfaDiagramStructure
	{
	/// <summary>
	/// When bProportionDef is set, the width, height, horz, vert and shadow ratios are multiples of
	/// StructureItemHeight: the defaults give a 10 by 10 item, a gap of 3 and a shadow of 1.
	/// Otherwise SetPositionInfo uses them directly as logical sizes.
	/// </summary>
	protected double widthRatio = 1.0;
	protected double heightRatio = 1.0;
	protected double vertRatio = 0.3;
	protected double horzRatio = 0.3;
	protected double shadowRatio = 0.1;
	protected int levels = 3;
	protected double horzMargins = 2.0;
	protected double vertMargins = 2.0;
	protected Color itemShadowColor = Color.Black;
	protected Color itemBoxColor = Color.Black;
	protected Color itemBoxBackColor = Color.White;
	protected Color itemLinkColor = Color.Black;
	protected bool itemShadow = false;
	protected string relationName = "";
	protected AlfaOrientation orientation = AlfaOrientation.Vertical;
	protected bool showMode = false;
	protected string shapeName = "";
	/// <summary>
	/// When false and the inner box is larger than the layout, CalculateScreenPos centres the
	/// layout at 1:1 scale instead of stretching it to fill the box.
	/// </summary>
	protected bool bAutoMaximize = true;
	protected bool bProportionDef = true;
	/// <summary>
	/// Read only by UpdateBoxSize, which grows the box so that logSize plus the margins fits.
	/// </summary>
	protected bool bAutoSize = false;
	protected AlfaStructureItem root = null;
	/// <summary>
	/// Layout state shared by SetPositionInfo, SetItemPositions and CalculateScreenPos, and passed
	/// to the root item so it can place its subtree.
	/// </summary>
	protected AlfaStructurePositionInfo info = new AlfaStructurePositionInfo();
	/// <summary>
	/// Space kept free inside the box on each side; every constructor sets it from
	/// StructureMargins.
	/// </summary>
	protected AlfaDSize logMargins = AlfaDSize.Empty;
	/// <summary>
	/// Base unit that the ratios are multiplied by when bProportionDef is set.
	/// </summary>
	static double StructureItemHeight = 10.0;
	static AlfaDSize StructureMargins = new AlfaDSize(2, 2);
	/// <summary>
	/// Logical extent of the whole tree, computed by SetItemPositions and read by UpdateBoxSize and
	/// CalculateScreenPos.
	/// </summary>
	protected AlfaDSize logSize = AlfaDSize.Empty;
	/// <summary>
	/// When true, DrawTree wraps each item that has an Area in a semantic element on the graphics
	/// output.
	/// </summary>
	public  bool   bRenderMode = false;

  public bool RenderMode
	{
	get{ return bRenderMode; }
	set{ bRenderMode = value; }
	}

  public AlfaStructureItem Root
	{
	get{ return root; }
	set{ root = value; }
	}

  public double WidthRatio
	{
	get{ return widthRatio; }
  set{ widthRatio = value; }
	}

  public double HeightRatio
	{
	get{ return heightRatio; }
  set{ heightRatio = value; }
	}

  public double VertRatio
	{
	get{ return vertRatio; }
  set{ vertRatio = value; }
	}

  public double HorzRatio
	{
	get{ return horzRatio; }
  set{ horzRatio = value; }
	}

  public double ShadowRatio
	{
	get{ return shadowRatio; }
	set{ shadowRatio = value; }
	}

  public int Levels
	{
	get{ return levels; }
  set{ levels = value; }
	}

  public double HorzMargins
	{
	get{ return horzMargins; }
  set{ horzMargins = value; }
	}

  public double VertMargins
	{
	get{ return vertMargins; }
  set{ vertMargins = value; }
	}

  public Color ItemShadowColor
	{
	get{ return itemShadowColor; }
  set{ itemShadowColor = value; }
	}

  public Color ItemBoxColor
	{
	get{ return itemBoxColor; }
  set{ itemBoxColor = value; }
	}

  public Color ItemBoxBackColor
	{
	get{ return itemBoxBackColor; }
  set{ itemBoxBackColor = value; }
	}

  public Color ItemLinkColor
	{
	get{ return itemLinkColor; }
  set{ itemLinkColor = value; }
	}

	public bool ItemShadow
	{
	get{ return itemShadow; }
	set{ itemShadow = value; }
	}

  public string RelationName
	{
	get{ return relationName; }
  set{ relationName = value; }
	}

	public AlfaOrientation Orientation
	{
	get{ return orientation; }
  set{ orientation = value; }
	}

	public bool ShowMode
	{
	get{ return showMode; }
	set{ showMode = value; }
	}

  public string ShapeName
	{
	get{ return shapeName; }
  set{ shapeName = value; }
	}

  public bool AutoMaximize
	{
	get{ return bAutoMaximize; }
  set{ bAutoMaximize = value; }
	}

  public bool ProportionDef
	{
	get{ return bProportionDef; }
  set{ bProportionDef = value; }
	}

	public bool AutoSize
	{
	get{ return bAutoSize; }
  set{ bAutoSize = value; }
	}

	public AlfaDiagramStructureShape()
	{
	logMargins = StructureMargins;
	}

	public AlfaDiagramStructureShape( AlfaDiagramDrawState aState ): base( aState )
	{
	logMargins = StructureMargins;
	}

	/// <summary>
	/// Copies only the layout and style settings. Root, info, logSize and bRenderMode keep their
	/// initial values, so the copy has no tree until one is created or assigned.
	/// </summary>
	public AlfaDiagramStructureShape( AlfaDiagramStructureShape aShape )
	: base( (AlfaDiagramNodeShape)aShape )
	{
	logMargins = StructureMargins;
	widthRatio = aShape.widthRatio;
	heightRatio = aShape.heightRatio;
	vertRatio = aShape.vertRatio;
	horzRatio = aShape.horzRatio;
	shadowRatio = aShape.shadowRatio;
	levels = aShape.levels;
	horzMargins = aShape.horzMargins;
	vertMargins = aShape.vertMargins;
	itemShadowColor = aShape.itemShadowColor;
	itemBoxColor = aShape.itemBoxColor;
	itemBoxBackColor = aShape.itemBoxBackColor;
	itemLinkColor = aShape.itemLinkColor;
	itemShadow = aShape.itemShadow;
	relationName = aShape.relationName;
	orientation = aShape.orientation;
	showMode = aShape.showMode;
	shapeName = aShape.shapeName;
	bAutoMaximize = aShape.bAutoMaximize;
	bProportionDef = aShape.bProportionDef;
	bAutoSize = aShape.bAutoSize;
  }

  /// <summary>
  /// Replaces any existing tree with a single new item. Call SetItemPositions after adding children
  /// so that logSize and the item boxes match the new tree.
  /// </summary>
  public IAlfaStructureItem CreateRoot( AlfaReference aRef )
	{
	AlfaStructureItem item = new AlfaStructureItem();
	item.Reference = aRef;
  root = item;
	return item;
	}

  public IAlfaStructureItem CreateRoot( string aText )
	{
	AlfaStructureItem item = new AlfaStructureItem();
	item.Text = aText;
	root = item;
	return item;
	}

	public override Object Clone()
	{
	AlfaDiagramStructureShape newShape = new AlfaDiagramStructureShape(this);
	newShape.CloneObjects();
	return newShape;
	}

	/// <summary>
	/// Does nothing when no draw state is attached. Otherwise it recomputes screen positions first
	/// so the collected areas match the current box.
	/// </summary>
	public override void GetActiveAreas( ref Rectangle devClipRect, AlfaItemActiveAreaArray areas )
	{
	if( state == null ) return;
	CalculateScreenPos();
	if( root != null ) GetActiveAreas( root, ref devClipRect, areas );
	}

	/// <summary>
	/// Adds one area per referenced item that is visible inside devClipRect, depth first in child
	/// order.
	/// </summary>
	private void GetActiveAreas( AlfaStructureItem item, ref Rectangle devClipRect, AlfaItemActiveAreaArray areas )
	{
	if( !item.Reference.IsEmpty )
		{
		// The item rect is clipped to devClipRect; an item lying wholly outside the clip area
		// gives a zero-size rect and is skipped.
		Rectangle r = state.ToDevRect( item.Rect );
		r.Intersect( devClipRect );
		if( r.Width > 0 && r.Height > 0 )
			{
			// An embedded shape gets the clipped rect and reports its own areas instead of the
			// item's single area.
			if( item.Shape != null ) item.Shape.GetActiveAreas( ref r, areas );
			else
				{
				AlfaItemActiveArea area = new AlfaItemActiveArea( r, item.Reference );
				areas.Add( area );
				}
			}
		}
	// Children are visited even when their parent has no reference or was clipped out.
	for( int i = 0; i < item.Children.Count; i++ )
		{
		AlfaStructureItem child = item.Children[i];
		GetActiveAreas( child, ref devClipRect, areas );
		}
	}

	/// <summary>
	/// Tests against item rects from the last CalculateScreenPos run, which happens in Draw,
	/// RenderHtml5Svg or GetActiveAreas; this method does not recompute them.
	/// </summary>
	public override AlfaReference GetActiveReference( AlfaDPoint point )
	{
	AlfaReference result = AlfaReference.Empty;
	if( box.Contains( point ) )
		{
		if( root != null ) result = GetActiveReference( root, ref point );
		// A null result means no item rect contained the point, and it is reported as Empty.
		if( result == null ) result = AlfaReference.Empty;
		}
	return result;
	}

	/// <summary>
	/// Returns null when nothing in this subtree contains the point, and Empty when the point is on
	/// an item with no reference. A containing item wins without its children being searched.
	/// Children are tried only when the point lies outside this item's rect, and the first child in
	/// order that answers non-null wins.
	/// </summary>
	private AlfaReference GetActiveReference( AlfaStructureItem item, ref AlfaDPoint point )
	{
	AlfaReference result = null;
	if( item.Rect.Contains( point ) )
		{
		result = AlfaReference.Empty;
		if( !item.Reference.IsEmpty )
			{
			result = item.Reference;
			// An embedded shape's own answer replaces the item's reference, including an empty
			// answer.
			if( item.Shape != null ) result = item.Shape.GetActiveReference( point );
			}
		return result;
		}

	for( int i = 0; i < item.Children.Count; i++ )
		{
		AlfaStructureItem child = item.Children[i];
		result = GetActiveReference( child, ref point );
		if( result != null ) break;
		}
	return result;
	}

	/// <summary>
	/// Restores the same defaults as the field initializers; the tree under root and logSize are
	/// left alone.
	/// </summary>
	protected override void Reset()
	{
	base.Reset();
	heightRatio = 1.0;
	widthRatio = 1.0;
	vertRatio = 0.30;
	horzRatio = 0.30;
	shadowRatio = 0.10;
	levels = 3;
	horzMargins = 2.0;
	vertMargins = 2.0;
	itemShadowColor = Color.Black;
	itemBoxColor = Color.Black;
	itemBoxBackColor = Color.White;
	itemLinkColor = Color.Black;
	itemShadow = false;
	relationName = "";
	orientation = AlfaOrientation.Vertical;
	showMode = false;
	shapeName = "";
	bAutoMaximize = true;
	bProportionDef = true;
	bAutoSize = false;
	}

	protected override void ReadXmlAttributes( XmlReader reader )
	{
	base.ReadXmlAttributes( reader );
	// Each attribute is optional and keeps the current value when absent. XmlConvert parses in
	// invariant culture and throws on malformed numbers or booleans, which ends the read.
	string xs = reader.GetAttribute( "WidthRatio" );
	if( xs != null ) widthRatio = XmlConvert.ToDouble( xs );

	xs = reader.GetAttribute( "HeightRatio" );
	if( xs != null ) heightRatio = XmlConvert.ToDouble( xs );

	xs = reader.GetAttribute( "VertRatio" );
	if( xs != null ) vertRatio = XmlConvert.ToDouble( xs );

	xs = reader.GetAttribute( "HorzRatio" );
	if( xs != null ) horzRatio = XmlConvert.ToDouble( xs );

	xs = reader.GetAttribute( "ShadowRatio" );
	if( xs != null ) shadowRatio = XmlConvert.ToDouble( xs );

	xs = reader.GetAttribute( "Levels" );
	if( xs != null ) levels = XmlConvert.ToInt32( xs );

	xs = reader.GetAttribute( "HorzMargins" );
	if( xs != null ) horzMargins = XmlConvert.ToDouble( xs );

	xs = reader.GetAttribute( "VertMargins" );
	if( xs != null ) vertMargins = XmlConvert.ToDouble( xs );

	xs = reader.GetAttribute( "ItemShadowColor" );
	// A colour that ColorTranslator cannot parse is logged and the previous colour is kept, so one
	// bad value does not stop the read.
	if( xs != null )
		{
		try
			{
			itemShadowColor = ColorTranslator.FromHtml( xs );
			}
    catch (Exception exc)
      {
      LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
      }
		}

	xs = reader.GetAttribute( "ItemBoxColor" );
	if( xs != null )
		{
		try
			{
			itemBoxColor = ColorTranslator.FromHtml( xs );
			}
    catch (Exception exc)
      {
      LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
      }
		}

	xs = reader.GetAttribute( "ItemBoxBackColor" );
	if( xs != null )
		{
		try
			{
			itemBoxBackColor = ColorTranslator.FromHtml( xs );
			}
    catch (Exception exc)
      {
      LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
      }
		}

	xs = reader.GetAttribute( "ItemLinkColor" );
	if( xs != null )
		{
		try
			{
			itemLinkColor = ColorTranslator.FromHtml( xs );
			}
    catch (Exception exc)
      {
      LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
      }
		}

	xs = reader.GetAttribute( "ItemShadow" );
	if( xs != null ) itemShadow = XmlConvert.ToBoolean( xs );

	xs = reader.GetAttribute( "RelationName" );
	if( xs != null ) relationName = xs;

	xs = reader.GetAttribute( "Orientation" );
	if( xs != null )
		{
		// The enum's TypeConverter turns the written member name back into an AlfaOrientation.
		TypeConverter tc = TypeDescriptor.GetConverter( orientation );
		orientation = (AlfaOrientation)tc.ConvertFrom( xs );
		}

	xs = reader.GetAttribute( "ShowMode" );
	if( xs != null ) showMode = XmlConvert.ToBoolean( xs );

	xs = reader.GetAttribute( "ShapeName" );
	if( xs != null ) shapeName = xs;

	xs = reader.GetAttribute( "AutoMaximize" );
	if( xs != null ) bAutoMaximize = XmlConvert.ToBoolean( xs );

	xs = reader.GetAttribute( "ProportionDef" );
	if( xs != null ) bProportionDef = XmlConvert.ToBoolean( xs );

	xs = reader.GetAttribute( "AutoSize" );
	if( xs != null ) bAutoSize = XmlConvert.ToBoolean( xs );
	}

	/// <summary>
	/// Writes every setting unconditionally in invariant format, which ReadXmlAttributes reads back
	/// by the same names.
	/// </summary>
	protected override void WriteXmlAttributes( AlfaXmlWriter writer )
	{
	base.WriteXmlAttributes( writer );
	writer.WriteAttributeString( "WidthRatio", XmlConvert.ToString( widthRatio ) );
	writer.WriteAttributeString( "HeightRatio", XmlConvert.ToString( heightRatio ) );
	writer.WriteAttributeString( "VertRatio", XmlConvert.ToString( vertRatio ) );
	writer.WriteAttributeString( "HorzRatio", XmlConvert.ToString( horzRatio ) );
	writer.WriteAttributeString( "ShadowRatio", XmlConvert.ToString( shadowRatio ) );
	writer.WriteAttributeString( "Levels", XmlConvert.ToString( levels ) );
	writer.WriteAttributeString( "HorzMargins", XmlConvert.ToString( horzMargins ) );
	writer.WriteAttributeString( "VertMargins", XmlConvert.ToString( vertMargins ) );

	writer.WriteAttributeString( "ItemShadowColor", ColorTranslator.ToHtml( itemShadowColor ) );
	writer.WriteAttributeString( "ItemBoxColor", ColorTranslator.ToHtml( itemBoxColor ) );
	writer.WriteAttributeString( "ItemBoxBackColor", ColorTranslator.ToHtml( itemBoxBackColor ) );
	writer.WriteAttributeString( "ItemLinkColor", ColorTranslator.ToHtml( itemLinkColor ) );

	writer.WriteAttributeString( "ItemShadow", XmlConvert.ToString( itemShadow ) );
	writer.WriteAttributeString( "RelationName", relationName );

	writer.WriteAttributeString( "Orientation", (string) TypeDescriptor.GetConverter( orientation ).ConvertTo( orientation, typeof( string ) ) );
	writer.WriteAttributeString( "ShowMode", XmlConvert.ToString( showMode ) );
	writer.WriteAttributeString( "ShapeName", shapeName );
	writer.WriteAttributeString( "AutoMaximize", XmlConvert.ToString( bAutoMaximize ) );
	writer.WriteAttributeString( "ProportionDef", XmlConvert.ToString( bProportionDef ) );
	writer.WriteAttributeString( "AutoSize", XmlConvert.ToString( bAutoSize ) );
	}

	protected override void ReadXmlElement( XmlReader reader )
	{
	base.ReadXmlElement( reader );
	}

	protected override void WriteXmlElements( AlfaXmlWriter writer )
	{
	base.WriteXmlElements( writer );
	}

	/// <summary>
	/// Adds nothing to the base copy, so Clone does not duplicate the item tree.
	/// </summary>
	protected override void CloneObjects()
	{
	base.CloneObjects();
	}

	/// <summary>
	/// Appends the fields after the base data. GetFromBuffer reads them back by position, so the
	/// two lists must stay in the same order and types.
	/// </summary>
	public override void PutIntoBuffer( AlfaBuffer buffer )
	{
	base.PutIntoBuffer( buffer );
	// Marker written ahead of this class's fields; GetFromBuffer reads it only to stay aligned.
	int typeCode = 500;
	buffer.Put( typeCode );
	buffer.Put( widthRatio );
	buffer.Put( heightRatio );
	buffer.Put( vertRatio );
	buffer.Put( horzRatio );
	buffer.Put( shadowRatio );
	buffer.Put( levels );
	buffer.Put( horzMargins );
	buffer.Put( vertMargins );

	// Colours travel as HTML colour strings, the same text form used in XML.
	string str = ColorTranslator.ToHtml( itemShadowColor );
	buffer.Put( str );
	str = ColorTranslator.ToHtml( itemBoxColor );
	buffer.Put( str );
	str = ColorTranslator.ToHtml( itemBoxBackColor );
	buffer.Put( str );
	str = ColorTranslator.ToHtml( itemLinkColor );
	buffer.Put( str );

	buffer.Put( itemShadow );
	buffer.Put( relationName );

	// Orientation is stored as its integer value and cast back on read.
	buffer.Put( (int)orientation );
	buffer.Put( showMode );
	buffer.Put( shapeName );
	buffer.Put( bAutoMaximize );
	buffer.Put( bProportionDef );
	buffer.Put( bAutoSize );
	}

  public override void GetFromBuffer( AlfaBuffer buffer )
	{
	base.GetFromBuffer( buffer );
	// Consumed without being used, so the reads that follow land on the right fields.
	int typeCode = buffer.GetInt();
	widthRatio = buffer.GetDouble();
	heightRatio = buffer.GetDouble();
	vertRatio = buffer.GetDouble();
	horzRatio = buffer.GetDouble();
	shadowRatio = buffer.GetDouble();
	levels = buffer.GetInt();
	horzMargins = buffer.GetDouble();
	vertMargins = buffer.GetDouble();

	// The string has already been consumed when parsing fails, so the log-and-continue path keeps
	// the buffer aligned and leaves the old colour in place.
	string str = buffer.GetString();
	try
		{
		itemShadowColor = ColorTranslator.FromHtml( str );
		}
  catch (Exception exc)
    {
    LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
    }	

	str = buffer.GetString();
	try
		{
		itemBoxColor = ColorTranslator.FromHtml( str );
		}
  catch (Exception exc)
    {
    LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
    }	

	str = buffer.GetString();
	try
		{
		itemBoxBackColor = ColorTranslator.FromHtml( str );
		}
  catch (Exception exc)
    {
    LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
    }	

	str = buffer.GetString();
	try
		{
		itemLinkColor = ColorTranslator.FromHtml( str );
		}
  catch (Exception exc)
    {
    LogHelper.WriteDebug(LogSubjects.System, exc.Message, exc);
    }	

	itemShadow = buffer.GetBoolean();
	relationName = buffer.GetString();

	orientation = (AlfaOrientation)buffer.GetInt();
	showMode = buffer.GetBoolean();
	shapeName = buffer.GetString();
	bAutoMaximize = buffer.GetBoolean();
	bProportionDef = buffer.GetBoolean();
	bAutoSize = buffer.GetBoolean();
	}

	/// <summary>
	/// Skips tree drawing when there is no root. Screen positions are recomputed each time, so a
	/// moved or resized box is honoured.
	/// </summary>
	public override void Draw()
	{
	base.Draw();
	if( root != null )
		{
		CalculateScreenPos();
		DrawTree();
		}
	}

	/// <summary>
	/// Takes the same path as Draw. Semantic elements appear only if bRenderMode is set, because
	/// DrawTree checks that flag and not which method called it.
	/// </summary>
	public override void RenderHtml5Svg()
	{
	base.RenderHtml5Svg();
	if( root != null )
		{
		CalculateScreenPos();
		DrawTree();
		}
	}

	/// <summary>
	/// Only grows the box, never shrinks it, and only when bAutoSize is on. Example: logSize 39 x
	/// 23 with margins 2 x 2 needs 43 x 27, so a 30 x 40 box becomes 43 x 40.
	/// </summary>
	public  void UpdateBoxSize()
	{
	if( bAutoSize )
		{
		AlfaDSize sz = new AlfaDSize( logSize.Width + logMargins.Width * 2.0, logSize.Height + logMargins.Height * 2.0 );
		if( box.Width < sz.Width || box.Height < sz.Height )
			{
			box.Width  = Math.Max( box.Width, sz.Width );
			box.Height = Math.Max( box.Height, sz.Height );
			}
		}
	}

	/// <summary>
	/// Sets info.LogOrigin and info.LogRatio so that logical layout coordinates map into the box.
	/// Example: box 100 x 50, margins 2, logSize 39 x 23 gives an inner area of 96 x 46. Centred at
	/// 1:1, the origin is offset by (30.5, 13.5). Stretched, the ratio is (96/39, 2), so the scale
	/// can differ between axes.
	/// </summary>
	private void CalculateScreenPos()
	{
	if( root != null )
		{
		AlfaDSize actSize = new AlfaDSize( box.Width - logMargins.Width * 2.0, box.Height - logMargins.Height * 2.0 );
		// Centring needs room on both axes; otherwise the layout is scaled, down as well as up, to
		// fill the inner area.
		if( !bAutoMaximize && actSize.Width > logSize.Width && actSize.Height > logSize.Height )
			{
			AlfaDSize diff = new AlfaDSize( logMargins.Width + ( actSize.Width - logSize.Width ) / 2.0, logMargins.Height + ( actSize.Height - logSize.Height ) / 2.0 );
			info.LogOrigin = box.TopLeft + diff;
			info.LogRatio = new AlfaDSize( 1, 1 );
			}
		else
			{
			info.LogOrigin = box.TopLeft + logMargins;
			AlfaDSize size = AlfaDSize.Empty;
			size.Width  = ( box.Width - logMargins.Width * 2.0 ) / logSize.Width;
			size.Height = ( box.Height - logMargins.Height * 2.0 ) / logSize.Height;
			info.LogRatio = size;
			}
		// The shadow offset scales with the smaller axis ratio but never exceeds the draw state's
		// ShadowSize.
		info.LogShadowSize = Math.Min( state.ShadowSize, Math.Min( info.LogRatio.Width, info.LogRatio.Height ) * info.ShadowSize );
		root.SetScreenPos( info );
		}
	}

	/// <summary>
	/// Walks the tree in pre-order without recursion. Each item is painted on its first visit, so a
	/// parent is drawn before its children.
	/// </summary>
	private void DrawTree()
	{
	if( root == null ) return;
	// The path stack holds the chain from root to the current item. Each item's Opened counter
	// holds the index of the next child to push.
	ArrayList path = new ArrayList(1);
	path.Add( root );
	// Restores a root left mid-walk.
	root.Opened = 0;

	// The connector pen is built from itemLinkColor; the shadow fill uses itemShadowColor.
	Pen boxPen = new Pen( itemBoxColor );
	Brush boxBrush = new SolidBrush( itemBoxBackColor );
	Pen shadowPen = new Pen( itemLinkColor );
	Brush shadowBrush = new SolidBrush( itemShadowColor );

	while( path.Count > 0 )
		{
		int l = path.Count - 1;
		AlfaStructureItem item = (AlfaStructureItem)path[l];
		int childrenCount = item.Children.Count;
		// Revisit after a child subtree has finished: push the next child, or pop once all
		// children are done.
		if( item.Opened > 0 )
			{
			if( item.Opened >= item.Children.Count )
				{
				// Resetting Opened to zero here, and leaving leaves at zero, lets the next walk,
				// or SetItemPositions, start clean.
				item.Opened = 0;
				path.RemoveAt( l );
				}
			else
				{
				path.Add( item.Children[ item.Opened ] );
				item.Opened++;
				}
			}
		else
			{
			// First visit: queue the first child (or pop a leaf), then draw the item and its
			// connectors below.
			if( childrenCount > 0 )
				{
				path.Add( item.Children[0] );
				item.Opened = 1;
				}
			else
				{
				path.RemoveAt( l );
				}

			if( item.Shape != null )
				{
				AlfaDRect newRect = item.Rect;
				// The shadow is the item rect moved right and down by LogShadowSize and is painted
				// before the item, so the item covers all of it except an L-shaped edge.
				if( ItemShadow )
					{
					newRect.Left += info.LogShadowSize;
					newRect.Top += info.LogShadowSize;
					Rectangle rect = state.ToDevRect( newRect );
					state.Graphics.FillRectangle( shadowBrush, rect );
					newRect.X -= info.LogShadowSize;
					newRect.Y -= info.LogShadowSize;
					}

				// Lends the item rect and draw state to the embedded shape for this one paint,
				// then puts back its own box.
				AlfaDRect oldRect = item.Shape.Box;
				item.Shape.Box = newRect;
				item.Shape.State = state;
				// In render mode the shape's SVG output sits inside a semantic element carrying
				// the area's reference; the area image is left as it is, unlike the plain-box
				// branch.
				if( bRenderMode && item.Area != null )
					{
					item.Area.Rect = state.ToDevRect( item.Rect );
					state.Graphics.StartSemElement( item.Area.Reference, item.Area.Rect, item.Area.Image );
					item.Shape.RenderHtml5Svg();
					item.Shape.Box = oldRect;
					state.Graphics.EndSemElement();
					}
				else
					{
					item.Shape.Draw();
					item.Shape.Box = oldRect;
					}
				}
			else
				{
				// Plain item: a filled box with the item text. In render mode the area records the
				// device rect and uses the text as its image.
				AlfaDRect newRect = item.Rect;
				Rectangle rect = Rectangle.Empty;
				if( ItemShadow )
					{
					newRect.Left += info.LogShadowSize;
					newRect.Top += info.LogShadowSize;
					rect = state.ToDevRect( newRect );
					state.Graphics.FillRectangle( shadowBrush, rect );
					newRect.X -= info.LogShadowSize;
					newRect.Y -= info.LogShadowSize;
					}

				rect = state.ToDevRect( newRect );
				if( bRenderMode && item.Area != null )
					{
					item.Area.Rect  = rect;
					item.Area.Image = item.Text;
					state.Graphics.StartSemElement( item.Area.Reference, item.Area.Rect, item.Area.Image );
					}

				state.Graphics.DrawRectangle( boxPen, boxBrush, rect );
				DrawText( TextAttr, newRect, item.Text );

				if( bRenderMode && item.Area != null )
					{
					state.Graphics.EndSemElement();
					}
				}

			// Draws a stub from the top or left midpoint of the item halfway back toward its
			// parent, meeting the parent's bar.
			if( item.Parent != null )
				{
				if( orientation == AlfaOrientation.Vertical )
					{
					AlfaDPoint p1 = new AlfaDPoint(  item.Rect.CenterX, item.Rect.Top );
					AlfaDPoint p2 = new AlfaDPoint( p1.X, ( item.Parent.Rect.Bottom + item.Rect.Top ) / 2.0 );
					DrawLine( shadowPen, p2, p1 );
					}
				else
					{
					AlfaDPoint p1 = new AlfaDPoint( item.Rect.Left, item.Rect.CenterY );
					AlfaDPoint p2 = new AlfaDPoint( ( item.Parent.Rect.Right + item.Rect.Left ) / 2.0, p1.Y );
					DrawLine( shadowPen, p2, p1 );
					}
				}

			// Draws the parent's stub halfway toward its children, then a bar across the centres
			// of the first and last child; the children's own stubs join that bar.
			if( childrenCount > 0 )
				{
				AlfaStructureItem itemFirst = item.Children[0];
				AlfaStructureItem itemLast  = item.Children[ childrenCount - 1 ];
				if( orientation == AlfaOrientation.Vertical )
					{
					AlfaDPoint p1 = new AlfaDPoint( item.Rect.CenterX, item.Rect.Bottom );
					AlfaDPoint p2 = new AlfaDPoint( p1.X, ( item.Rect.Bottom + itemFirst.Rect.Top ) / 2.0 );

					DrawLine( shadowPen, p1, p2 );
					p1.Y = p2.Y;
					p1.X = itemFirst.Rect.CenterX;
					p2.X = itemLast.Rect.CenterX;
					DrawLine( shadowPen, p1, p2 );
					}
				else
					{
					AlfaDPoint p1 = new AlfaDPoint( item.Rect.Right, item.Rect.CenterY );
					AlfaDPoint p2 = new AlfaDPoint( ( item.Rect.Right + itemFirst.Rect.Left ) / 2.0, p1.Y );

					DrawLine( shadowPen, p1, p2 );
					p1.X = p2.X;
					p1.Y = itemFirst.Rect.CenterY;
					p2.Y = itemLast.Rect.CenterY;
					DrawLine( shadowPen, p1, p2 );
					}
				}
			}
		}
	// The GDI objects are created per call and released here once the walk has finished.
	boxPen.Dispose();
	boxBrush.Dispose();
	shadowPen.Dispose();
	shadowBrush.Dispose();
	}

	/// <summary>
	/// Converts the ratios into info's item size, gap and shadow size, and clears the per-depth
	/// FreePos list before a new layout.
	/// </summary>
	private void SetPositionInfo()
	{
	if( bProportionDef )
		{
		info.ItemSize = new AlfaDSize( StructureItemHeight * widthRatio, StructureItemHeight * heightRatio );
		info.Distance = new AlfaDSize( StructureItemHeight * horzRatio, StructureItemHeight * vertRatio );
		info.ShadowSize = StructureItemHeight * shadowRatio;
		}
	else
		{
		info.ItemSize = new AlfaDSize( widthRatio, heightRatio );
		info.Distance = new AlfaDSize( horzRatio, vertRatio );
		info.ShadowSize = shadowRatio;
		}
	info.Orientation = orientation;
	info.FreePos.Clear();
	}

  /// <summary>
  /// Tidy-tree layout, vertical case: FreePos[d] holds the right edge of the last item placed at
  /// depth d. Children are centred under their parent but never placed nearer than the gap to what
  /// is already at their depth. After its children, a parent recentres over them and only ever
  /// moves right. Example: defaults with a root and three leaves put the leaves at x 0, 13, 26 and
  /// the root at 14.5, giving logSize 39 x 23.
  /// </summary>
  public void SetItemPositions()
	{
	if( root == null ) return;
	SetPositionInfo();

	if( info.Orientation == AlfaOrientation.Vertical )
		{
		// A sentinel of minus one gap makes the first item at a depth land at 0 once the gap is
		// added back.
		info.FreePos.Add( -info.Distance.Width );
		root.BoxLeft = 0;
		}
	else
		{
		info.FreePos.Add( -info.Distance.Height );
		root.BoxTop = 0;
		}

	// Level stays 0, so currentLevel is simply the depth on the path stack.
	int level = 0;
	ArrayList path = new ArrayList(1);
	path.Add( root );
	root.Opened = 0;

	if( info.Orientation == AlfaOrientation.Vertical )
		for( ; ; )
			{
			int l = path.Count - 1;
			AlfaStructureItem item = (AlfaStructureItem)path[l];
			int childrenCount = item.Children.Count;

			int currentLevel = level + l;
			if( item.Opened > 0 )
				{
				// All children are placed: centre the parent over the span from the first child's
				// left edge to the last child's right edge, unless that would move it left.
				if( item.Opened >= item.Children.Count )
					{
					item.Opened = 0;
					path.RemoveAt( l );
					item.BoxLeft = Math.Max( item.BoxLeft, ( item.Children[0].BoxLeft + item.Children[childrenCount-1].BoxRight - info.ItemSize.Width ) / 2.0 );
					item.BoxRight = item.BoxLeft + info.ItemSize.Width;
					info.FreePos[currentLevel] = item.BoxRight;
					}
				else
					{
					// The next sibling starts one gap after the rightmost item at the child depth,
					// which may belong to an earlier subtree.
					path.Add( item.Children[ item.Opened ] );
					item.Children[ item.Opened ].BoxLeft = info.FreePos[ currentLevel + 1 ] + info.Distance.Width;
					item.Opened++;
					}
				}
			else
				{
				if( childrenCount > 0 )
					{
					// The first time this depth is reached, a sentinel entry is added so FreePos
					// has one entry per depth.
					if( info.FreePos.Count == currentLevel + 1 )
						info.FreePos.Add( -info.Distance.Width );

					path.Add( item.Children[0] );
					// The offset centres all children as a block under the parent's left edge.
					// Example: 3 children, width 10 and gap 3 start 13 left of it, unless the
					// depth's free position is further right.
					item.Children[0].BoxLeft = Math.Max( info.FreePos[currentLevel + 1] + info.Distance.Width, item.BoxLeft - ( info.ItemSize.Width + info.Distance.Width ) * ( childrenCount - 1 ) / 2.0 );
					item.Opened = 1;
					}
				else
					{
					path.RemoveAt( l );
					}

				// Top and bottom depend only on depth; the right edge and the depth's free
				// position are final for leaves but are updated again when a parent closes.
				item.BoxRight  = item.BoxLeft + info.ItemSize.Width;
				item.BoxTop    = ( info.ItemSize.Height + info.Distance.Height ) * currentLevel;
				item.BoxBottom = item.BoxTop + info.ItemSize.Height;
				info.FreePos[currentLevel] = item.BoxRight;
				}
			if( path.Count <= 0 ) break;
			}
	else
		for( ; ; )
			{
			// Mirror of the vertical pass with the axes swapped: FreePos tracks the lowest bottom
			// edge at each depth, and depth fixes BoxLeft.
			int l = path.Count - 1;
			AlfaStructureItem item = (AlfaStructureItem)path[l];
			int childrenCount = item.Children.Count;

			int currentLevel = level + l;
			if( item.Opened > 0 )
				{
				if( item.Opened >= item.Children.Count )
					{
					item.Opened = 0;
					path.RemoveAt( l );
					item.BoxTop = Math.Max( item.BoxTop, ( item.Children[0].BoxTop + item.Children[childrenCount-1].BoxBottom - info.ItemSize.Height ) / 2.0 );
					item.BoxBottom = item.BoxTop + info.ItemSize.Height;
					info.FreePos[currentLevel] = item.BoxBottom;
					}
				else
					{
					path.Add( item.Children[ item.Opened ] );
					item.Children[ item.Opened ].BoxTop = info.FreePos[ currentLevel + 1 ] + info.Distance.Height;
					item.Opened++;
					}
				}
			else
				{
				if( childrenCount > 0 )
					{
					if( info.FreePos.Count == currentLevel + 1 )
						info.FreePos.Add( -info.Distance.Height );

					path.Add( item.Children[0] );
					item.Children[0].BoxTop = Math.Max( info.FreePos[currentLevel + 1] + info.Distance.Height, item.BoxTop - ( info.ItemSize.Height + info.Distance.Height ) * ( childrenCount - 1 ) / 2.0 );
					item.Opened = 1;
					}
				else
					{
					path.RemoveAt( l );
					}

				item.BoxBottom = item.BoxTop + info.ItemSize.Height;
				item.BoxLeft   = ( info.ItemSize.Width + info.Distance.Width ) * currentLevel;
				item.BoxRight  = item.BoxLeft + info.ItemSize.Width;
				info.FreePos[currentLevel] = item.BoxBottom;
				}

			if( path.Count <= 0 ) break;
			}
	// The largest free position is the far edge of the widest depth, which becomes the layout's
	// extent along the sibling axis.
	double max = 0;
	for( int i = 0; i < info.FreePos.Count; i++ ) if( info.FreePos[i] > max ) max = info.FreePos[i];

	if( info.Orientation == AlfaOrientation.Vertical )
		{
		// When no depth's free position is above zero, one item's width is used as the extent.
		if( max == 0 ) logSize.Width = info.ItemSize.Width;
		else logSize.Width = max;
		// Depth axis extent: n rows of item plus gap, minus the trailing gap; two rows of 10 with
		// gap 3 give 23.
		logSize.Height = ( info.ItemSize.Height + info.Distance.Height ) * info.FreePos.Count - info.Distance.Height;
		}
	else
		{
		if( max == 0 ) logSize.Height = info.ItemSize.Height;
		else logSize.Height = max;
		logSize.Width = ( info.ItemSize.Width + info.Distance.Width ) * info.FreePos.Count - info.Distance.Width;
		}
	}
}
}
