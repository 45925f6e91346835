/*
 * Provides a link shape that can take its appearance from a stored copy of another link shape.
 * While VisibleBackgroundShape is false and a stored shape exists, the pen attributes, arrows and
 * back colour come from that stored shape; otherwise the link's own settings are used.
 * UpdateOriginalBackShape fills the stored shape, and only the visibility flag is written to XML.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

using QuanoLix;

namespace QuanoLix
{
	public class AlfaDiagramUserLinkShape : AlfaDiagramLinkShape
	{
		/// <summary>
		/// Null until UpdateOriginalBackShape or the copy constructor creates it.
		/// </summary>
		protected AlfaDiagramLinkShape originalBackShape;
		/// <summary>
		/// When false and originalBackShape is set, the GetLink methods and CreateBrush read from
		/// the stored shape.
		/// </summary>
		protected bool bVisibleBackgroundShape;

		public AlfaDiagramUserLinkShape()
		{
		}

		public AlfaDiagramUserLinkShape(AlfaDiagramDrawState aState) :
			base(aState)
		{
		}

	/// <summary>
	/// Конструктор копирования
	/// </summary>
		public AlfaDiagramUserLinkShape(AlfaDiagramUserLinkShape aShape) : base(aShape)
	{
			bVisibleBackgroundShape = aShape.bVisibleBackgroundShape;
			// A new stored shape is built from the source's, so the two links do not share one
			// instance.
			if( aShape.originalBackShape != null )
				originalBackShape = new AlfaDiagramLinkShape( aShape.originalBackShape );
		}

		public AlfaDiagramLinkShape OriginalBackShape
		{
			get{ return originalBackShape; }
		}

		public bool VisibleBackgroundShape
		{
			get{ return bVisibleBackgroundShape; }
			set{ bVisibleBackgroundShape = value; }
		}

		//--------------------
		public override PenAttributes GetLinkPenAttr()
		{
			// Pen attributes also require the stored shape's PenAttr to be non-null, a check the
			// arrow getters do not make.
			if( !bVisibleBackgroundShape &&
				originalBackShape != null &&
				originalBackShape.PenAttr != null )
			{
				return originalBackShape.PenAttr;
			}

			return PenAttr;
		}

		public override AlfaLinkArrow GetLinkStartArrow()
		{
			if( !bVisibleBackgroundShape && originalBackShape != null )
				return originalBackShape.StartArrow;

			return startArrow;
		}

		public override AlfaLinkArrow GetLinkEndArrow()
		{
			if( !bVisibleBackgroundShape && originalBackShape != null )
				return originalBackShape.EndArrow;

			return endArrow;
		}

		/// <summary>
		/// Определить радиус инфлейт для стрелки связи.
		/// </summary>
		public override double GetLinkPenInflation()
		{
			// The inflation comes from whichever pen attributes GetLinkPenAttr selects, so it
			// matches the pen that is actually drawn.
			PenAttributes penAttributes = GetLinkPenAttr();

			return PenInflation( penAttributes );
		}

		
		/// <summary>
		/// Создать кисть для заполнения фигуры.
		/// </summary>
		public override Brush CreateBrush()
		{
			Color color = backColor;
			
			if( !bVisibleBackgroundShape && originalBackShape != null )
				color = originalBackShape.BackColor;

			return CreateBrush( color );
		}

		//----------------------
		// Создание пера
		//----------------------
		public override Pen  CreatePen()
		{
			Pen  pen = null;
			PenAttributes attrPen = GetLinkPenAttr();

			if( bEnabled )
				pen = CreatePen(attrPen);
			else
			{
				// For a disabled link, transparent pens are kept as they are and all others become
				// a disabled pen.
				if(attrPen.IsTransparent)
					pen = CreatePen(attrPen);
				else
					pen = CreateDisablePen(attrPen);
			}
		
			// Any opacity other than 1.0 is applied as alpha to the pen colour.
			if( GetOpacity() != 1.0 )     // Прозрачность
				pen.Color = GetAlphaColor(pen.Color);                     

			return pen;
		}

		protected override void ReadXmlAttributes(XmlReader reader)
		{
			base.ReadXmlAttributes( reader );
			string val = reader.GetAttribute( "VisibleBackgroundShape" );
			// A missing attribute leaves the field unchanged.
			if( val != null )
				bVisibleBackgroundShape = XmlConvert.ToBoolean( val );
		}

		protected override void WriteXmlAttributes(AlfaXmlWriter writer)
		{
			base.WriteXmlAttributes( writer );
			// The flag is written only when true, so an absent attribute leaves it false on
			// reading.
			if( bVisibleBackgroundShape )
               	writer.WriteAttributeString( "VisibleBackgroundShape", XmlConvert.ToString(bVisibleBackgroundShape) );
		}

		/// <summary>
		/// Установить атрибуты фигуры.
		/// </summary>
		public void SetShapeAttributes( AlfaDiagramLinkShape aShape )
		{
            BackColor = aShape.BackColor;
            PenAttr.Set( aShape.PenAttr );
            TextAttr.Set( aShape.TextAttr );
            BackBrushType = aShape.BackBrushType;
            // The check runs after BackBrushType is assigned, so the newly copied brush type
            // decides whether BackBrushDef is copied.
            if( !HasSimpleBackBrush )
                BackBrushDef.Set( aShape.BackBrushDef );

            StartArrow.Set( aShape.StartArrow );
            EndArrow.Set( aShape.EndArrow );
		}

		public void UpdateOriginalBackShape( AlfaDiagramLinkShape anOriginalShape )
		{
            // The stored shape is created on the first call, and later calls overwrite that same
            // instance.
            if( originalBackShape == null )
                originalBackShape = new AlfaDiagramLinkShape();

            originalBackShape.BackColor = anOriginalShape.BackColor;
            originalBackShape.PenAttr.Set( anOriginalShape.PenAttr );
            originalBackShape.TextAttr.Set( anOriginalShape.TextAttr );
            originalBackShape.BackBrushType = anOriginalShape.BackBrushType;
            if( !originalBackShape.HasSimpleBackBrush )
                originalBackShape.BackBrushDef.Set( anOriginalShape.BackBrushDef );

            originalBackShape.StartArrow.Set( anOriginalShape.StartArrow );
            originalBackShape.EndArrow.Set( anOriginalShape.EndArrow );
		}
	}
}
