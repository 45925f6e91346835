/*
 * Measures strings and breaks them into positioned lines, using a private Graphics over an
 * offscreen bitmap that the constructor creates and Dispose releases. SplitString cuts text at
 * newlines and then into width-fitted pieces through the five-argument MeasureString, which moves
 * a mid-word cut back to the last space or hyphen. LayoutString turns those pieces into
 * rectangles, applying ellipsis and horizontal and vertical alignment as the flag properties
 * direct. SplitToMinWidthTwoLines and SplitToLines instead choose break points that make the
 * widest line as narrow as possible, and then center the lines through
 * ConvertSizeToCenteredRectangle. GetLogSizeForDiagram works only after the scheme constructor,
 * because only that constructor creates diagramState. TextMeasuringInBox insets the rectangle by a
 * padding before calling LayoutString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace QuanoLix
{
	/// <summary>
	/// Measures strings and lays them out inside given bounds.
	/// </summary>
	public class TextMeasuring : IDisposable
	{
		#region Nested classes

		/// <summary>
		/// Represents a string with its size, previously calculated.
		/// </summary>
		public class StringSizeObject
		{
			/// <summary>
			/// String.
			/// </summary>
			public string String = "";
			/// <summary>
			/// String size.
			/// </summary>
			public SizeF Size = SizeF.Empty;
			/// <summary>
			/// Chars Fitted.
			/// </summary>
			public int CharsFitted;
			/// <summary>
			/// Array element is followed with hard break.
			/// </summary>
			public bool HardBreaked;

			/// <summary>
			/// Default constructor.
			/// </summary>
			public StringSizeObject()
			{}

			/// <summary>
			/// Constructor with params.
			/// </summary>
			/// <param name="aString">String.</param>
			/// <param name="aSize">Floating-point string size.</param>
			/// <param name="aCharsFitted">Chars Fitted.</param>
			public StringSizeObject(string aString, SizeF aSize, int aCharsFitted)
			{
				this.String = aString;
				this.Size = aSize;
				this.CharsFitted = aCharsFitted;
			}
		}

		/// <summary>
		/// Represents a string with its rectangle, previously calculated.
		/// </summary>
		public class StringRectangleObject
		{
			/// <summary>
			/// String.
			/// </summary>
			public string String = "";
			/// <summary>
			/// String Rectangle.
			/// </summary>
			public RectangleF Rectangle = RectangleF.Empty;

			/// <summary>
			/// Default constructor.
			/// </summary>
			public StringRectangleObject()
			{}

			/// <summary>
			/// Constructor with params.
			/// </summary>
			/// <param name="aString">String.</param>
			/// <param name="aRect">String rectangle.</param>
			public StringRectangleObject(string aString, RectangleF aRect)
			{
				this.String = aString;
				this.Rectangle = aRect;
			}
		}
		#endregion

		#region Fields

		/// <summary>
		/// Graphics drawn over measureBitmap. Both fields are null after a failed creation or after
		/// Dispose, and the methods that check for this then return a zero size.
		/// </summary>
		private Graphics measureGraphics;
		private Bitmap measureBitmap;
		/// <summary>
		/// Extra gap between consecutive lines. It is used in every height sum and every line step,
		/// and stays 0 unless it is set.
		/// </summary>
		private float lineSpacing;
		private bool bUseSvgCenterAlignment;
		private bool bEllipsisLayout;
		private bool bBaseLinePosition;
		private bool bCenterForSmallOnly;
		private bool bExtendLastLine;
		private bool bUseFontHeight;
		/// <summary>
		/// Created only by the constructor that takes a scheme. GetLogSizeForDiagram is the only
		/// method that reads it.
		/// </summary>
		private AlfaDiagramDrawState diagramState;
		#endregion

		#region Properties
		/// <summary>
		/// When true, each measured height is replaced by Font.Height, so every line reports the
		/// font's line height instead of the tight measured height.
		/// </summary>
		public bool UseFontHeight
		{
			get => bUseFontHeight;
			set => bUseFontHeight = value;
		}

		/// <summary>
		/// Read only by LayoutString when EllipsisLayout is on. It folds dropped lines into the
		/// last kept line before the ellipsis is added.
		/// </summary>
		public bool ExtendLastLine
		{
			get => bExtendLastLine;
			set => bExtendLastLine = value;
		}

		/// <summary>
		/// Makes LayoutString keep only the lines that fit the rectangle's height and end the last
		/// kept line with "..." when text was cut.
		/// </summary>
		public bool EllipsisLayout
		{
			get => bEllipsisLayout;
			set => bEllipsisLayout = value;
		}

		public float LineSpacing
		{
			get => lineSpacing;
			set => lineSpacing = value;
		}

		/// <summary>
		/// For centered text, LayoutString puts each rectangle's left edge at the rectangle's
		/// midpoint instead of centering the measured width.
		/// </summary>
		public bool UseSvgCenterAlignment
		{
			get => bUseSvgCenterAlignment;
			set => bUseSvgCenterAlignment = value;
		}

		/// <summary>
		/// Adds the font's em size to the vertical shift LayoutString applies to all lines.
		/// </summary>
		public bool BaseLinePosition
		{
			get => bBaseLinePosition;
			set => bBaseLinePosition = value;
		}

		/// <summary>
		/// When vertical centering is on, this keeps text that is taller than the rectangle from
		/// being shifted.
		/// </summary>
		public bool CenterForSmallOnly
		{
			get => bCenterForSmallOnly;
			set => bCenterForSmallOnly = value;
		}

		/// <summary>
		/// Characters after which a line may break. Each access returns a new array.
		/// </summary>
		public static char[] LastChars => new char[] { ' ', '-' };
		#endregion

		#region Constructor

		/// <summary>
		/// Constructor.
		/// Uses Graphics of an offscreen bitmap.
		/// </summary>
		public TextMeasuring()
		{
			CreateMeasureGraphics();
		}

		/// <summary>
		/// Constructor.
		/// Uses Graphics of an offscreen bitmap and a diagram draw state for the given scheme.
		/// </summary>
		public TextMeasuring( AlfaGuiScheme aGuiScheme )
		{
			CreateMeasureGraphics();
			// Needed before GetLogSizeForDiagram, which uses the draw state to create fonts and
			// formats and to convert units.
			CreateDiagramDrawState( aGuiScheme );
		}

		public void Dispose()
		{
			DisposeMeasureGraphics();
		}

		#endregion

		#region Protected methods
		private void CreateMeasureGraphics()
		{
			try
			{
				// The bitmap only serves as a drawing surface, so its size has no effect on
				// measured results.
				measureBitmap = new Bitmap( 100, 100 );
				if ( measureBitmap != null )
				{
					measureGraphics = Graphics.FromImage( measureBitmap );
					measureGraphics.SmoothingMode = SmoothingMode.HighQuality;
					// The rendering hint affects what Graphics.MeasureString returns, so every
					// measurement in this class uses ClearType grid fitting.
					measureGraphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				}
			}
			catch ( Exception ex )
			{
			  LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex, false);
			  // On failure, the error is logged and both fields are released, so later measuring
			  // calls return zero sizes instead of throwing.
			  DisposeMeasureGraphics();
			}
		}

		/// <summary>
		/// The Graphics is disposed before the bitmap it draws on. Nulling both fields makes a
		/// repeated Dispose call do nothing.
		/// </summary>
		private void DisposeMeasureGraphics()
		{
			if ( measureGraphics != null )
			{
				measureGraphics.Dispose();
			}

			if ( measureBitmap != null )
			{
				measureBitmap.Dispose();
			}

			measureBitmap = null;
			measureGraphics = null;
		}

		private void CreateDiagramDrawState( AlfaGuiScheme aGuiScheme )
		{
			// The draw state is built with its first two arguments null, a zero window origin and
			// ClearType rendering, and is then initialized.
			diagramState = new AlfaDiagramDrawState( null, null, aGuiScheme );
			diagramState.DefWinOrigin = new Point(0, 0);
			diagramState.DesignRenderType = AlfaDiagramDesignRenderType.ClearType;
			diagramState.SetInitialState();
		}
		#endregion

		public float GetTextHeight(string aStr, Font aFont, StringFormat aFormat, float aWidth )
		{
			List<StringSizeObject> sizeList = SplitString( aStr, aFont, aFormat, aWidth );
			// Computed as lines × font height plus one spacing per gap. With 3 lines, Height 15
			// and spacing 2, that gives 45 + 4 = 49. With no lines the result is −lineSpacing.
			float textHeight = (sizeList.Count * aFont.Height) + (lineSpacing * (sizeList.Count - 1));
			return textHeight;
		}

		public Size GetLogSizeForDiagram( string aStr, TextAttributes aTextAttr, float aLogWidth )
		{
			using ( Font font = diagramState.CreateFont( aTextAttr ) )
			{
				using (StringFormat format = diagramState.CreateStringFormat(aTextAttr))
				{
					int devWidth = diagramState.ToDevXSize( aLogWidth - 2 );
					float textHeight = GetTextHeight( aStr, font, format, devWidth );
					// The result gets one device unit of height before the conversion back and two
					// logical units after it. Ceiling rounds the logical size up to whole units.
					textHeight += 1;
					Size size = AlfaDSize.Ceiling( diagramState.ToLogSize( new AlfaDSize( devWidth, textHeight ) ) );
					size.Width = (int)aLogWidth;
					size.Height += 2;

					return size;
				}
			}
		}

      /// <summary>
      /// Layouts string inside given rectange.
      /// </summary>
      /// <param name="aStr">String.</param>
      /// <param name="aFont">Font.</param>
      /// <param name="aLayoutRectangle">Layout rectangle.</param>
      /// <param name="aFormat">Text Alignment.</param>
      /// <returns>List of StringRectangleObject.</returns>
      public List<StringRectangleObject> LayoutString( string aStr, Font aFont, StringFormat aFormat, RectangleF aLayoutRectangle )
		{
			var ret = new List<StringRectangleObject>();

			// A zero or negative width returns an empty list before any measuring.
			if ( aLayoutRectangle.Width <= 0 )
			{
				return ret;
			}

			List<StringSizeObject> SplittedStrings = SplitString( aStr, aFont, aFormat, aLayoutRectangle.Width );

			if ( SplittedStrings.Count == 0 )
			{
				return ret;
			}

         // Despite its name, this is the Y of the first line, and it is advanced one line at a
         // time below.
         float rectHeight = aLayoutRectangle.Top;
         if (bEllipsisLayout)
			{
				// The number of lines that fit is (Height + spacing) / (fontHeight + spacing),
				// rounded to one decimal and then truncated by the cast. With Height 50, font 15
				// and spacing 2: 52/17 = 3.06 → 3.1 → 3 lines. A result of 2.96 rounds to 3.0 and
				// gives 3.
				int nLineCount = (int)Math.Round((double)((aLayoutRectangle.Height + lineSpacing) / (aFont.Height + lineSpacing)), 1, MidpointRounding.AwayFromZero);

				if (nLineCount <= 0)
				{
					return ret;
				}

				// A positive count means the text has more pieces than fit, so the surplus pieces
				// are dropped and an ellipsis is needed.
				int count = SplittedStrings.Count - nLineCount;
				bool ellipsisInsert = count > 0;
				if (ellipsisInsert)
				{
					if (bExtendLastLine)
					{
						// Joins the dropped pieces onto the last kept piece with spaces, stopping
						// after a piece that ended a paragraph. It then remeasures, so CharsFitted
						// reflects the longer string that is cut below.
						StringSizeObject sizeLast = SplittedStrings[nLineCount - 1] as StringSizeObject;
						for (int i = nLineCount; i < SplittedStrings.Count; i++)
						{
							StringSizeObject curLast = SplittedStrings[i] as StringSizeObject;
							sizeLast.String = sizeLast.String + " " + curLast.String;
							if (curLast.HardBreaked)
							{
								break;
							}
						}

						MeasureObject(sizeLast, aFont, aFormat, aLayoutRectangle.Width);
					}
					SplittedStrings.RemoveRange(nLineCount, count);
				}
            // Even when every piece is kept, an ellipsis is needed if the last piece holds more
            // characters than fit, as with NoWrap pieces that are sliced at full length.
            if (!ellipsisInsert && SplittedStrings.Count > 0)
            {
               StringSizeObject lastObj = SplittedStrings[SplittedStrings.Count - 1] as StringSizeObject;
               if (lastObj.String.Length > lastObj.CharsFitted)
               {
                  ellipsisInsert = true;
               }
					}

					if (ellipsisInsert)
					{
						StringSizeObject lastObj = SplittedStrings[SplittedStrings.Count - 1] as StringSizeObject;
						string str = lastObj.String;
						// The string is first cut to what fits. InsertEllipsis then removes
						// characters one at a time until the text plus "..." fits.
						if (lastObj.String.Length > lastObj.CharsFitted)
						{
							str = lastObj.String.Substring(0, lastObj.CharsFitted);
						}
						lastObj.String = InsertEllipsis(str, aFont, aFormat, aLayoutRectangle.Width);
					}
				}
			
				float lineHeight = aFont.Height + lineSpacing;
				float newRectHeight = rectHeight;

				foreach ( StringSizeObject obj in SplittedStrings )
				{
					// Placement stops once a line's top plus the font's em size passes the bottom.
					// Without ellipsis this is the only height limit.
					if ( newRectHeight + aFont.Size > aLayoutRectangle.Bottom )
					{
						break;
					}

					float stringWidth = obj.Size.Width;
					float horzOffset = aLayoutRectangle.Left;
					// Center uses (W − w) / 2, so W=100 and w=60 give Left+20. Far uses W − (w +
					// 2), which gives Left+38 and leaves 2 units free on the right.
					switch ( aFormat.Alignment )
					{
						case StringAlignment.Center:
							if ( !bUseSvgCenterAlignment )
							{
								horzOffset += ( aLayoutRectangle.Width - stringWidth ) / 2;
							}
							else
							{
								horzOffset += ( aLayoutRectangle.Width / 2 );
							}
							break;
						case StringAlignment.Far:
							horzOffset += aLayoutRectangle.Width - ( stringWidth + 2 );
							break;
						default:
							break;
					}

					RectangleF rect = new RectangleF( new PointF( horzOffset, newRectHeight ), obj.Size );
					StringRectangleObject strRect = new StringRectangleObject( obj.String, rect );
					ret.Add( strRect );
					newRectHeight += lineHeight;
				}

				// This yields n·(font height + spacing) − spacing, the same total as
				// GetTextHeight. With no lines placed it is −lineSpacing.
				float newHeight = newRectHeight - rectHeight - lineSpacing;

				// lineHeight is reused here as the vertical shift for all lines. Near shifts by 0,
				// Center by half the spare height, and Far by all of it.
				switch ( aFormat.LineAlignment )
				{
					case StringAlignment.Near:
						lineHeight = 0.0f;
						break;
					case StringAlignment.Center:
						{
							float lineHeightNew = aLayoutRectangle.Height - newHeight;
							// A negative spare height only matters when BaseLinePosition adds the
							// font size, because only a positive shift is applied. With
							// CenterForSmallOnly set, such a spare height is dropped to zero
							// first.
							if ( !bCenterForSmallOnly || lineHeightNew > 0.0f )
								lineHeight = lineHeightNew / 2.0f;
							else
								lineHeight = 0.0f;
							break;
						}
					case StringAlignment.Far:
						lineHeight = aLayoutRectangle.Height - newHeight;
						break;
				}

           if (bBaseLinePosition)
           {
              lineHeight = lineHeight + aFont.Size;
           }

           // This in-place update works because Rectangle is a field of a class object, not a
           // property.
           if ( lineHeight > 0.0f )
				{
					foreach ( StringRectangleObject obj in ret )
					{
						obj.Rectangle.Y += lineHeight;
					}
				}

				return ret;
		}

		/// <summary>
		/// Shrinks the rectangle to the height of aLineCount lines, but only if it is taller than
		/// that. For example, Height 100 with 3 lines of font 15 and spacing 2 needs 49. Center
		/// then moves Y down by 25.5, and Far sets Y to Bottom − 49.
		/// </summary>
		public void UpdateLayoutRecangle( ref RectangleF aLayoutRectangle, int aLineCount, Font aFont, StringFormat aFormat )
		{
			float requreHeight = aLineCount * aFont.Height + lineSpacing * ( aLineCount - 1 );
			if ( aLayoutRectangle.Height > requreHeight )
			{
				switch ( aFormat.LineAlignment )
				{
					case StringAlignment.Near:
						aLayoutRectangle.Height = requreHeight;
						break;
					case StringAlignment.Center:
						aLayoutRectangle.Y = aLayoutRectangle.Top + ( aLayoutRectangle.Height - requreHeight ) / 2;
						aLayoutRectangle.Height = requreHeight;
						break;
					case StringAlignment.Far:
						aLayoutRectangle.Y = aLayoutRectangle.Bottom - requreHeight;
						aLayoutRectangle.Height = requreHeight;
						break;
					default:
						break;
				}
			}
		}

      /// <summary>
      ///  Splits string in substrings in order for original string to fit in parent layout rectangle
      /// </summary>
      private List<StringSizeObject> SplitString( string aStr, Font aFont, StringFormat aFormat, double aWidth )
		{
			List<StringSizeObject> ret = new List<StringSizeObject>();

			List<string> aSplitStr = SplitString( aStr );
			using ( StringFormat formatCopy = (StringFormat) aFormat.Clone() )
			{
				// The layout area is one line tall. With LineLimit set, charsFitted counts only
				// characters on that whole line.
				formatCopy.FormatFlags |= StringFormatFlags.LineLimit;

				for ( int j = 0; j < aSplitStr.Count; j++ )
				{
					string splitStr = aSplitStr[ j ];
					int pos = 0;
					while ( pos < splitStr.Length )
					{
						string strCheck = splitStr.Substring( pos );

						int charsFitted;
						SizeF strSize = MeasureString( strCheck, aFont, formatCopy, aWidth, out charsFitted );
						if ( charsFitted == 0 )
						{
							// If not even one character fits, the rest of this paragraph is
							// dropped.
							break;
						}
						//if NoWrap flag is set, charsFitted will be equal to whole string length but we will need to slice anyway
						int charsToSlice = charsFitted;
						if ( aFormat.FormatFlags.HasFlag( StringFormatFlags.NoWrap ) )
						{
							charsToSlice = strCheck.Length;
						}
						StringSizeObject obj = new StringSizeObject( strCheck.Substring( 0, charsToSlice ), strSize, charsFitted );
						ret.Add( obj );

						pos += charsToSlice;
						// Skipping the spaces at a break keeps them from starting the next piece.
						while ( pos < splitStr.Length && splitStr[ pos ] == ' ' )
						{
							pos++;
						}
					}
					// Flags the last piece of every paragraph except the final one. An empty
					// paragraph adds no piece, so the flag then lands on the last piece produced
					// so far.
					if ( j < ( aSplitStr.Count - 1 ) && ret.Count > 0 )
					{
						ret[ ret.Count - 1 ].HardBreaked = true;
					}
				}
			}

			return ret;
		}

		private List<string> SplitString( string aStr )
		{
			List<string> ret = new List<string>();

			// Breaks at '\n' and removes every '\r', so "a\r\nb" gives ["a", "b"], and a lone '\r'
			// does not break the text.
			string[] res = aStr.Split( new char[] { '\n' } );
			for ( int i = 0; i < res.Length; i++ )
			{
				ret.Add( res[ i ].Replace( "\r", "" ) );
			}

			return ret;
		}

		/// <summary>
		/// Inserts ellipsis to the end of string inside the layout rectangle.
		/// </summary>
		/// <param name="aCheckStr">String, to which chek and ellipsis should be inserted.</param>
		/// <param name="aFont">Font.</param>
		/// <param name="aFormat">String format.</param>
		/// <param name="aWidth">Layout width.</param>
		/// <returns>Resulted string with ellipsis.</returns>
		public string InsertEllipsis( string aCheckStr, Font aFont, StringFormat aFormat, double aWidth)
		{
			string str = aCheckStr;
			int charsFitted;
			while ( str.Length > 0 )
			{
				str = str.Substring( 0, str.Length - 1 );
				//remove trailing blanks
				str = str.TrimEnd();
				string checkStr = str + "...";
				MeasureString( checkStr, aFont, aFormat, aWidth, out charsFitted );
				if ( charsFitted == checkStr.Length )
				{
					return checkStr;
				}
			}
			return str;
		}

		/// <summary>
		/// Measures a string using a specified Font and returns its floating-point size.
		/// </summary>
		/// <param name="aString">String to measure.</param>
		/// <param name="font">Font used to measure string.</param>
		/// <returns>Floating-point string size.</returns>
		public SizeF MeasureString( string aString, Font font )
		{
			if ( measureGraphics != null )
			{
				var stringSize = measureGraphics.MeasureString( aString, font );
				if ( bUseFontHeight )
					stringSize.Height = font.Height;
				return stringSize;
			}
			else
			{
				return new SizeF( 0, 0 );
			}
		}

		/// <summary>
		/// Measures a string using a specified Font and returns its floating-point size.
		/// </summary>
		/// <param name="aString">String to measure.</param>
		/// <param name="font">Font used to measure string.</param>
		/// <param name="aWidth">Content width</param>
		/// <returns>Floating-point string size.</returns>
		public SizeF MeasureString( string aString, Font font, double aWidth )
		{
			int charsFitted;
			// GenericTypographic leaves out the extra padding GDI+ adds with its default format.
			StringFormat format = StringFormat.GenericTypographic;
			return MeasureString( aString, font, format, aWidth, out charsFitted );
		}

		/// <summary>
		/// Measures a string using a specified Font.
		/// </summary>
		/// <param name="aString">String to measure.</param>
		/// <param name="font">Font used to measure string.</param>
		/// <returns>Floating-point string size.</returns>
		public SizeF MeasureString( string aString, Font font, StringFormat aFormat, double aWidth )
		{
			int charsFitted;
			return MeasureString( aString, font, aFormat, aWidth, out charsFitted );
		}

		/// <summary>
		/// Measures a string using a specified Font.
		/// </summary>
		/// <param name="aString">String to measure.</param>
		/// <param name="font">Font used to measure string.</param>
		/// <param name="aWidth">Width of block</param>
		/// <param name="aFormat">Format of string</param>
		/// <param name="aCharsFitted">number Of Chars Fitted</param>
		/// <returns>Floating-point string size.</returns>
		public virtual SizeF MeasureString( string aString, Font font, StringFormat aFormat, double aWidth, out int aCharsFitted )
		{
			if ( measureGraphics != null )
			{
				SizeF layoutArea = new SizeF( (float)aWidth, font.Height + 1 );
				int linesFilled;
				var stringSize = measureGraphics.MeasureString( aString, font, layoutArea, aFormat, out aCharsFitted, out linesFilled );
				if ( !aFormat.FormatFlags.HasFlag( StringFormatFlags.NoWrap ) &&
					 aCharsFitted > 0 && aCharsFitted < aString.Length && aString[ aCharsFitted ] != ' ' && aString[ aCharsFitted - 1 ] != '-' )
				{
					var lastSpaceArray = LastChars;
					// The search runs backward from the cut index. If there is no space or hyphen,
					// the mid-word cut is kept.
					int lastSpaceIdx = aString.LastIndexOfAny( lastSpaceArray, aCharsFitted );

					if ( lastSpaceIdx != -1 )
					{
						//truncate end spaces
						while ( lastSpaceIdx > 0 && aString[ lastSpaceIdx ] == ' ' )
							lastSpaceIdx--;

						int realCharacters = lastSpaceIdx + 1;
						aString = aString.Substring( 0, realCharacters );
						stringSize = measureGraphics.MeasureString( aString, font, layoutArea, aFormat, out aCharsFitted, out linesFilled );
					}
				}

				if ( bUseFontHeight )
					stringSize.Height = font.Height;

				return stringSize;
			}
			else
			{
				aCharsFitted = 0;
				return new SizeF( 0, 0 );
			}
		}

		/// <summary>
		/// Unlike the null-checking methods, this calls the Graphics directly, so the Graphics must
		/// have been created successfully.
		/// </summary>
		public SizeF MeasureStringWithGraphics(string aString, Font aFont, SizeF aLayoutArea, StringFormat aFormat, out int aCharsFitted, out int aLinesFitted)
		{
			return measureGraphics.MeasureString(aString, aFont, aLayoutArea, aFormat, out aCharsFitted, out aLinesFitted);
		}

		/// <summary>
		/// Same precondition as above. The result never has its height replaced by UseFontHeight.
		/// </summary>
		public SizeF MeasureStringSize(string aString, Font aFont )
		{
			return measureGraphics.MeasureString( aString, aFont );
		}

		/// <summary>
		/// Remeasures the object's current string in a one-line area and updates its Size and
		/// CharsFitted in place. It does not move the cut back to a space or hyphen, and it does
		/// nothing without a Graphics.
		/// </summary>
		public void MeasureObject( StringSizeObject anObj, Font font, StringFormat aFormat, double aWidth )
		{
			if ( measureGraphics != null )
			{
				int charsFitted, linesFilled;
				SizeF layoutArea = new SizeF( (float)aWidth, font.Height + 1 );
				var stringSize = measureGraphics.MeasureString( anObj.String, font, layoutArea, aFormat, out charsFitted, out linesFilled );
				if ( bUseFontHeight )
					stringSize.Height = font.Height;

				anObj.CharsFitted = charsFitted;
				anObj.Size = stringSize;
			}
		}

		/// <summary>
		/// Returns the rectangle enclosing all string rectangles of the list.
		/// </summary>
		public static RectangleF GetBoundRectangle( ArrayList objects )
		{
			RectangleF bounds = new RectangleF();
			bool bInitialized = false;
			foreach ( object item in objects )
			{
				StringRectangleObject strRect = item as StringRectangleObject;
				if ( strRect == null )
				{
					continue;
				}

				if ( bInitialized )
				{
					bounds = RectangleF.Union( strRect.Rectangle, bounds );
				}
				else
				{
					bounds = strRect.Rectangle;
					bInitialized = true;
				}
			}
			return bounds;
		}

		/// <summary>
		/// Returns the rectangle enclosing all string rectangles of the list.
		/// </summary>
		public static RectangleF GetBoundRectangle( List<StringRectangleObject> objects )
		{
			RectangleF bounds = new RectangleF();
			bool bInitialized = false;
			foreach ( StringRectangleObject strRect in objects )
			{
				if ( bInitialized )
				{
					bounds = RectangleF.Union( strRect.Rectangle, bounds );
				}
				else
				{
					bounds = strRect.Rectangle;
					bInitialized = true;
				}
			}
			return bounds;
		}

		#region SplitToMinWidthTwoLines
		/// <summary>
		/// State shared across the recursive search. SelCouple holds words per line, where a 0 ends
		/// the layout. SelWidth is the widest line of that best layout, and WSWidth is the width of
		/// one space.
		/// </summary>
		private class CoupleCalcInfo
		{
			public List<StringSizeObject> Words;
			public int[] SelCouple = null;
			public float SelWidth = float.MinValue;
			public float WSWidth = 0.0f;
		}

		/// <summary>
		/// If strArr holds more than one entry, the first two become the lines. Otherwise, each
		/// break at a space or hyphen is tried, and the split whose wider half is narrowest wins.
		/// The text stays whole if no split is narrower. The result is centered.
		/// </summary>
		public List<StringRectangleObject> SplitToMinWidthTwoLines( string aStr, Font aFont )
		{
			ArrayList ret = new ArrayList();
			if ( string.IsNullOrEmpty( aStr ) )
			{
				return new List<StringRectangleObject>();
			}

			AlfaStrArray strArr = new AlfaStrArray();
			strArr.SetFromText( aStr );
			if ( strArr.Count > 1 )
			{
				for ( int i = strArr.Count - 1; i >= 2; i-- )
				{
					strArr.RemoveAt( i );
				}

				foreach ( string str in strArr )
				{
					SizeF textSize = MeasureString( str, aFont );
					StringSizeObject oSizeObj = new StringSizeObject( str, textSize, str.Length );
					ret.Add( oSizeObj );
				}
			}
			else
			{
				var lastSpaceArray = LastChars;
				string oStr = strArr[ 0 ];
				StringSizeObject sizeLeftObj = null;
				StringSizeObject sizeRightObj = null;
				float minWidth = 0;
				SizeF size;
				ArrayList strSizes = new ArrayList();
				size = MeasureString( oStr, aFont );
				sizeLeftObj = new StringSizeObject( oStr, size, oStr.Length );
				minWidth = size.Width;
				strSizes.Add( sizeLeftObj );

				int lastSpace = oStr.LastIndexOfAny( lastSpaceArray );
				if ( lastSpace != -1 )
				{
					// A break at index 0 is never tried. For "one two three", the first try is
					// "one two"/"three", and the next is "one"/"two three".
					for ( ; lastSpace > 0; lastSpace = oStr.LastIndexOfAny( lastSpaceArray, lastSpace ) )
					{
						string str1 = oStr.Substring( lastSpace + 1 );
						// The left part keeps the break character, minus any trailing spaces, so
						// "half-done" splits into "half-" and "done".
						string str2 = oStr.Substring( 0, lastSpace + 1 );
						str2 = str2.TrimEnd();
						SizeF offsetLeft = MeasureString( str2, aFont );
						SizeF offsetRight = MeasureString( str1, aFont );
						float maxWidth = Math.Max( offsetLeft.Width, offsetRight.Width );

						// Only a strictly narrower split replaces the current best, so on a tie
						// the split nearer the end is kept.
						if ( maxWidth < minWidth )
						{
							minWidth = maxWidth;
							strSizes.Clear();
							sizeLeftObj = new StringSizeObject( str2, offsetLeft, str2.Length );
							strSizes.Add( sizeLeftObj );
							sizeRightObj = new StringSizeObject( str1, offsetRight, str1.Length );
							strSizes.Add( sizeRightObj );
						}

						// The next search starts at the end of the trimmed left part. It then
						// steps back past further spaces and hyphens, so a run of break characters
						// is tried only once.
						lastSpace = str2.Length - 1;
						if ( lastSpace < 0 )
						{
							lastSpace = 0;
						}

						while ( lastSpace > 0 )
						{
							char c = oStr[ lastSpace ];
							bool bLastChar = false;
							foreach ( char trimChar in lastSpaceArray )
							{
								if ( trimChar == c )
								{
									bLastChar = true;
									break;
								}
							}

							if ( !bLastChar )
								break;

							lastSpace--;
						}
					}
				}

				ret = strSizes;
			}

			return ConvertSizeToCenteredRectangle( ret );
		}

		/// <summary>
		/// Stacks the rectangles from y=0 with lineSpacing between them and centers each one on the
		/// widest. With widths 80 and 60, the second gets X=10. An empty input gives an empty list.
		/// </summary>
		private List<StringRectangleObject> ConvertSizeToCenteredRectangle( ArrayList strings )
		{
			float maxWidth = float.MinValue;
			foreach ( StringSizeObject obj in strings )
			{
				maxWidth = Math.Max( maxWidth, obj.Size.Width );
			}

			List<StringRectangleObject> array = new List<StringRectangleObject>();
			if ( maxWidth != float.MinValue )
			{
				float top = 0.0f;
				foreach ( StringSizeObject size in strings )
				{
					RectangleF rect = new RectangleF( 0.0f, top, size.Size.Width, size.Size.Height );
					if ( size.Size.Width < maxWidth )
					{
						rect.X += ( maxWidth - size.Size.Width ) / 2;
					}
					top += rect.Height + lineSpacing;
					StringRectangleObject strDim = new StringRectangleObject( size.String, rect );
					array.Add( strDim );
				}
			}
			return array;
		}

		/// <summary>
		/// Walks backward from the end of the string. Each piece after a space or hyphen becomes a
		/// word, and the break character and the spaces before it are left out. Inserting at the
		/// front keeps the words in text order.
		/// </summary>
		private List<StringSizeObject> SplitToWords( string aStr, Font aFont )
		{
			if ( string.IsNullOrEmpty( aStr ) )
			{
				return new List<StringSizeObject>();
			}

			var lastSpaceArray = LastChars;
			string sStr = aStr;
			List<StringSizeObject> array = new List<StringSizeObject>();
			StringSizeObject strSize = null;
			SizeF offset;

			int lastSpace = sStr.LastIndexOfAny( lastSpaceArray );
			while ( lastSpace > 0 )
			{
				// A break character at the very end produces an empty word here.
				string str1 = sStr.Substring( lastSpace + 1 );
				for ( ; lastSpace > 0 && sStr[ lastSpace - 1 ] == ' '; lastSpace-- )
				{
					//truncate end spaces
				}

				string rest = sStr.Substring( 0, lastSpace );

				offset = MeasureString( str1, aFont );
				strSize = new StringSizeObject( str1, offset, str1.Length );
				array.Insert( 0, strSize );

				sStr = rest;
				lastSpace = sStr.LastIndexOfAny( lastSpaceArray, ( lastSpace - 1 ) );
			}

			if ( sStr.Length > 0 )
			{
				//last part
				offset = MeasureString( sStr, aFont );
				strSize = new StringSizeObject( sStr, offset, sStr.Length );
				array.Insert( 0, strSize );
			}

			return array;
		}

		/// <summary>
		/// Spreads the words over at most aLineCount lines so the widest line is as narrow as
		/// possible. Line width is the sum of word widths plus one space per gap. Empty or
		/// whitespace text, or a count of 0, returns an empty list.
		/// </summary>
		public List<StringRectangleObject> SplitToLines( string aStr, int aLineCount, Font aFont )
		{
			List<StringRectangleObject> ret = new List<StringRectangleObject>();
			if ( string.IsNullOrWhiteSpace( aStr ) || aLineCount == 0 )
			{
				return ret;
			}

			CoupleCalcInfo calcInfo = new CoupleCalcInfo();

			calcInfo.Words = SplitToWords( aStr, aFont );

			calcInfo.SelCouple = new int[ aLineCount ];
			// The search starts with all words on the first line and later lines empty. Its width
			// is the whole text set with single spaces.
			calcInfo.SelCouple[ 0 ] = calcInfo.Words.Count;
			calcInfo.WSWidth = MeasureString( " ", aFont ).Width;
			calcInfo.SelWidth = GetCoupleWidth( calcInfo.SelCouple, calcInfo.Words, calcInfo.WSWidth );

			// The search changes this copy, while SelCouple keeps only the best layout found so
			// far.
			int[] selCoupleTemp = (int[])calcInfo.SelCouple.Clone();

			CalculateMinWidthCouple( selCoupleTemp, 0, calcInfo );

			ArrayList lines = new ArrayList();

			int wordOff = 0;
			for ( int i = 0; i < calcInfo.SelCouple.Length; i++ )
			{
				int count = calcInfo.SelCouple[ i ];
				if ( count == 0 )
				{
					break;
				}

				SizeF offset = new SizeF();
				string str = "";
				// Each line is rebuilt from its words joined by single spaces. Its width is summed
				// from the word widths rather than remeasured, and its height is that of the
				// tallest word.
				for ( int j = wordOff; j < wordOff + count && j < calcInfo.Words.Count; j++ )
				{
					StringSizeObject wordSize = calcInfo.Words[ j ];
					if ( str != "" )
					{
						str += " ";
						offset.Width += calcInfo.WSWidth;
					}

					str += wordSize.String;
					offset.Width += wordSize.Size.Width;
					offset.Height = Math.Max( offset.Height, wordSize.Size.Height );
				}

				StringSizeObject strSize = new StringSizeObject( str, offset, str.Length );
				lines.Add( strSize );

				wordOff += count;
			}

			return ConvertSizeToCenteredRectangle( lines );
		}

		/// <summary>
		/// Moves words one at a time from line anIndex to the next line, clearing all later lines.
		/// Each layout is scored, and the search then recurses to split the next line further. With
		/// 3 words and 3 lines it visits [2,1,0], [1,2,0] and [1,1,1]. Every line keeps at least
		/// one word.
		/// </summary>
		private void CalculateMinWidthCouple( int[] aCouple, int anIndex, CoupleCalcInfo anInfo )
		{
			if ( anIndex >= aCouple.Length - 1 )
			{
				return;
			}

			int wordCount = aCouple[ anIndex ];
			int toNextLine = aCouple[ anIndex + 1 ];
			while ( wordCount > 1 )
			{
				wordCount--;
				toNextLine++;
				for ( int i = anIndex + 2; i < aCouple.Length; i++ )
				{
					aCouple[ i ] = 0;
				}

				aCouple[ anIndex ] = wordCount;
				aCouple[ anIndex + 1 ] = toNextLine;
				float maxWidth = GetCoupleWidth( aCouple, anInfo.Words, anInfo.WSWidth );
				if ( maxWidth < anInfo.SelWidth )
				{
					anInfo.SelWidth = maxWidth;
					anInfo.SelCouple = (int[])aCouple.Clone();
				}
				CalculateMinWidthCouple( aCouple, anIndex + 1, anInfo );
			}
		}

		/// <summary>
		/// Returns the widest line, where each line's width is the sum of its words plus one space
		/// width per gap. With words 30, 40 and 50, a space of 5 and layout [2,1], the lines are 75
		/// and 50, so the result is 75. If the first count is 0, the result is float.MinValue.
		/// </summary>
		private float GetCoupleWidth( int[] selWInLines, List<StringSizeObject> words, float aWSWidth )
		{
			float maxWidth = float.MinValue;
			int wordOff = 0;
			for ( int i = 0; i < selWInLines.Length; i++ )
			{
				int count = selWInLines[ i ];
				if ( count == 0 )
				{
					break;
				}

				SizeF offset = new SizeF();
				for ( int j = wordOff; j < wordOff + count && j < words.Count; j++ )
				{
					StringSizeObject wordSize = words[ j ];
					if ( j > wordOff )
					{
						offset.Width += aWSWidth;
					}
					offset.Width += wordSize.Size.Width;
				}
				maxWidth = Math.Max( maxWidth, offset.Width );
				wordOff += count;
			}
			return maxWidth;
		}
		#endregion
	}

	public class TextMeasuringInBox : TextMeasuring
	{
		/// <summary>
		/// Layouts string inside given rectange.
		/// </summary>
		/// <param name="aStr">String.</param>
		/// <param name="aFont">Font.</param>
		/// <param name="aLayoutRectangle">Layout rectangle.</param>
		/// <param name="aFormat">Text Alignment.</param>
		/// <param name="aPadding">Padding inside the layout rectangle.</param>
		/// <returns>List of StringRectangleObject.</returns>
		public List<StringRectangleObject> LayoutStringInsideBox( string aStr, Font aFont, StringFormat aFormat, RectangleF aLayoutRectangle, int aPadding )
		{
			// The padding is removed from every side, so a 100×40 box with padding 4 becomes
			// 92×32, offset by 4 and 4. If the result has no width, LayoutString returns an empty
			// list.
			RectangleF textRect = new RectangleF( aLayoutRectangle.X + aPadding, aLayoutRectangle.Y + aPadding, aLayoutRectangle.Width - aPadding * 2, aLayoutRectangle.Height - aPadding * 2 );
			return LayoutString( aStr, aFont, aFormat, textRect );
		}
	}
}
