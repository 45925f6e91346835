/*
 * Renders small GDI+ bitmaps: one-pixel-wide vertical gradient strips built from two colours,
 * three colours or a list of stops, and tiny glyphs (arrows, a fixed refresh pattern, a cross, a
 * ring with a handle, double triangles). Each Create method returns a new Bitmap that the caller
 * must dispose. Each matching AndSave method builds that bitmap, saves it, logs any save exception
 * through LogHelper.WriteDebug without rethrowing it, and disposes it. Strips are saved in the
 * static OutputImageFormat, and glyphs through QuanoLixImageUtils.SaveTransparentGIF. Glyphs are
 * drawn over magenta, which MakeTransparent then clears, so a magenta aColor would vanish too.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using QuanoLix;
namespace BellaTra {
  public class AlfaImageGenerator {

	/// <summary>
	/// Static and shared by every instance, so changing it affects all later strip saves and the
	/// extension reported by OutputImageFormatExt.
	/// </summary>
	public static ImageFormat OutputImageFormat = ImageFormat.Bmp;
	public static string OutputImageFormatExt {
	  get {
		// ImageFormat.ToString gives names such as "Bmp" for the built-in formats. Any format not
		// listed here, Png for example, still yields ".bmp".
		switch (OutputImageFormat.ToString()) {
		  case "Bmp":
			return ".bmp";
		  case "Gif":
			return ".gif";
		  case "Jpeg":
			return ".jpg";
		}
		return ".bmp";
	  }
	}

	public AlfaImageGenerator() {
	}

	/// <summary>
	/// Save failures are logged and not rethrown, so a bad path leaves no file; the
	/// bitmap is disposed either way.
	/// </summary>
	public void CreateStripAndSave( int height, Point[] points, Color[] colors, string aFileName ) {
	  // Only the save is inside the try, so exceptions raised while building the strip reach the
	  // caller. A colors array shorter than points is one such case.
	  Bitmap strip = CreateStrip( height, points, colors );
	  try {
		strip.Save( aFileName, OutputImageFormat );
	  } catch( System.Exception ex) {
		LogHelper.WriteDebug( LogSubjects.Presentation, ex.Message, ex );
	  } finally {
		strip.Dispose();
	  }
	}
	/// <summary>
	/// Each adjacent pair points[i], points[i+1] is one gradient segment from colors[i] to
	/// colors[i+1], so colors needs at least as many entries as points. With fewer than two points
	/// the loop never runs and nothing is painted.
	/// </summary>
	public Bitmap CreateStrip( int height, Point[] points, Color[] colors ) {
	  Bitmap image = new Bitmap( 1, height );
	  Graphics g = Graphics.FromImage( image );
	  for( int i=0; i<(points.Length-1); i++ ) {
		Point tmp1 = points[i];
		Point tmp2 = points[i+1];
		// Segments after the first start one row higher, so each overlaps the previous segment's
		// last row and repaints it with its own gradient.
		if( i > 0 ) {
		  tmp1.Y -= 1;
		}
		LinearGradientBrush b = new LinearGradientBrush( tmp1, tmp2, colors[i], colors[i+1] );
		// The height is tmp2.Y, the end coordinate, not tmp2.Y-tmp1.Y, so each fill runs past its
		// segment end and the next segment paints over that overrun. Example with Y values 0, 10,
		// 20: the first fill covers rows 0..9, and the second is Rectangle(0, 9, 1, 20).
		Rectangle rect = new Rectangle( 0, tmp1.Y, 1, tmp2.Y );
		g.FillRectangle( b, rect );
		b.Dispose();
	  }
	  g.Dispose();
	  return image;
	}


	/// <summary>
	/// Builds two segments that meet at height-height/3, about two thirds down. For height 30, h is
	/// 10: color1 fades to color2 over rows 0..19, and color2 fades to color3 over rows 19..29.
	/// </summary>
	public Bitmap CreateStrip( int height, Color aColor1, Color aColor2, Color aColor3 ) {
	  Bitmap image = new Bitmap( 1, height );
	  Graphics g = Graphics.FromImage( image );
	  int h = height/3;
	  Point firstP = new Point( 0, 0 );
	  Point middleP = new Point( 0, height-h );
	  Point lastP = new Point( 0, height );
	  LinearGradientBrush b = new LinearGradientBrush( firstP, middleP, aColor1, aColor2 );
	  Rectangle rect = new Rectangle( 0, 0, 1, middleP.Y );
	  g.FillRectangle( b, rect );
	  b.Dispose();
	  // Uses the same one-row overlap at the join as the point-list overload. The second height is
	  // computed from the shifted start, so the fill ends exactly at the bitmap bottom.
	  middleP.Y -= 1;
	  b = new LinearGradientBrush( middleP, lastP, aColor2, aColor3 );
	  rect = new Rectangle( 0, middleP.Y, 1, lastP.Y-middleP.Y );
	  g.FillRectangle( b, rect );
	  b.Dispose();
	  g.Dispose();
	  return image;
	}

	public void CreateStripAndSave( int height, Color aColor1, Color aColor2, Color aColor3, string aFileName ) {
	  Bitmap strip = CreateStrip( height, aColor1, aColor2, aColor3 );
	  try {
		strip.Save( aFileName, OutputImageFormat );
	  } catch( System.Exception ex) {
		LogHelper.WriteDebug( LogSubjects.Presentation, ex.Message, ex );
	  } finally {
		strip.Dispose();
	  }
	}

	/// <summary>
	/// Uses one brush and one rectangle for all height rows, aColor1 at the top to aColor2 at the
	/// bottom.
	/// </summary>
	public Bitmap CreateStrip( int height, Color aColor1, Color aColor2 ) {
	  Bitmap image = new Bitmap( 1, height );
	  Graphics g = Graphics.FromImage( image );
	  Point firstP = new Point( 0, 0 );
	  Point lastP = new Point( 0, height );
	  LinearGradientBrush b = new LinearGradientBrush( firstP, lastP, aColor1, aColor2 );
	  Rectangle rect = new Rectangle( 0, 0, 1, lastP.Y );
	  g.FillRectangle( b, rect );
	  b.Dispose();
	  g.Dispose();
	  return image;
	}

	public void CreateStripAndSave( int height, Color aColor1, Color aColor2, string aFileName ) {
	  Bitmap strip = CreateStrip( height, aColor1, aColor2 );
	  try {
		strip.Save( aFileName, OutputImageFormat );
	  } catch( System.Exception ex) {
		LogHelper.WriteDebug( LogSubjects.Presentation, ex.Message, ex );
	  } finally {
		strip.Dispose();
	  }
	}


	public void CreateArrowAndSave( int width, int height, Color aColor, string anOrientation, string aFileName ) {
	  // Only saving is guarded. An unknown orientation does not throw; it just produces an image
	  // with no arrow drawn.
	  Bitmap arrow = CreateArrow( width, height, aColor, anOrientation );
	  try {
		QuanoLixImageUtils.SaveTransparentGIF(arrow,aFileName);
	  } catch( System.Exception ex) {
		LogHelper.WriteDebug( LogSubjects.Presentation, ex.Message, ex );
	  } finally {
		arrow.Dispose();
	  }
	}
	/// <summary>
	/// Draws each arrow as successive lines that shrink by one pixel at each end, so the tip lies
	/// opposite the full-size base. "Down" walks rows top to bottom, "Right" walks columns left to
	/// right and "Left" walks columns right to left. Any other string draws nothing.
	/// </summary>
	public Bitmap CreateArrow( int width, int height, Color aColor, string anOrientation ) {
	  Bitmap arrow = new Bitmap( width, height );
	  Graphics g = Graphics.FromImage( arrow );
	  Pen p = new Pen( aColor );
	  switch( anOrientation ) {
                case "Down":
                  {
                    // Example with width 7 and height 4: the rows are 7, 5, 3 and 1 pixels wide,
                    // the last a single pixel. With a larger height the ends cross and the
                    // following rows widen again, because DrawLine accepts reversed endpoints.
                    int xLeft = 0, xRight = width-1, y = 0;
                    while( y < height ) {
                      // Each row is first painted magenta across the full width, and
                      // MakeTransparent clears that colour at the end. This makes the pixels
                      // beside the arrow transparent.
                      p.Color = Color.Magenta;
                      g.DrawLine( p, 0, y, width-1, y );
                      p.Color = aColor;
                      // When both ends meet, the line has zero length, which DrawLine may not
                      // render, so the apex pixel is set directly.
                      if( xLeft == xRight ) {
                        arrow.SetPixel( xLeft, y, aColor );
                      } else {
                        g.DrawLine( p, xLeft, y, xRight, y );
                      }
                      xLeft ++;
                      xRight --;
                      y ++;
                    }
                    break;
                  }
                case "Right":
                  {
                    // Applies the same narrowing to columns. With width 3 and height 5 the columns
                    // are 5, 3 and 1 pixels tall, pointing right.
                    int yUp = 0, yDown = height-1, x = 0;
                    while( x < width ) {
                      p.Color = Color.Magenta;
                      g.DrawLine( p, x, 0, x, height-1 );
                      p.Color = aColor;
                      if( yUp == yDown ) {
                        arrow.SetPixel( x, yUp, aColor );
                      } else {
                        g.DrawLine( p, x, yUp, x, yDown );
                      }
                      yUp ++;
                      yDown --;
                      x ++;
                    }
                    break;
                  }
                case "Left":
                  {
                    // Mirrors "Right": it starts at the rightmost column, so the base is on the
                    // right and the tip ends at column 0.
                    int yUp = 0, yDown = height-1, x = width-1;
                    while( x >= 0 ) {
                      p.Color = Color.Magenta;
                      g.DrawLine( p, x, 0, x, height-1 );
                      p.Color = aColor;
                      if( yUp == yDown ) {
                        arrow.SetPixel( x, yUp, aColor );
                      } else {
                        g.DrawLine( p, x, yUp, x, yDown );
                      }
                      yUp ++;
                      yDown --;
                      x --;
                    }
                    break;
                  }
		default:
		  break;
	  }
	  p.Dispose();
	  g.Dispose();
	  // Clears magenta only after all drawing has finished and the pen and graphics are disposed.
	  arrow.MakeTransparent( Color.Magenta );
	  return arrow;
	}
	public void CreateRefreshImageAndSave( Color aColor, string aFileName ) {
	  Bitmap refreshImage = CreateRefreshImage( aColor );
	  try {
		QuanoLixImageUtils.SaveTransparentGIF(refreshImage,aFileName);
	  } catch( System.Exception ex) {
		LogHelper.WriteDebug( LogSubjects.Presentation, ex.Message, ex );
	  } finally {
		refreshImage.Dispose();
	  }
	}
	/// <summary>
	/// Takes no size: the canvas is a fixed 14 by 13, and a hand-placed pattern of points and short
	/// lines is drawn in aColor. Every coordinate lies inside that canvas.
	/// </summary>
	public Bitmap CreateRefreshImage( Color aColor ) {
	  int width = 14;
	  int height = 13;
	  Bitmap refreshImage = new Bitmap( width, height );
	  Graphics g = Graphics.FromImage( refreshImage );
	  Pen p = new Pen( aColor );
	  SolidBrush brush = new SolidBrush( Color.Magenta );
	  // The full magenta fill means every pixel not set below ends up transparent after
	  // MakeTransparent.
	  g.FillRectangle( brush, new Rectangle( 0, 0, width, height ) );
	  brush.Dispose();
	  refreshImage.SetPixel(5,0,aColor);
	  refreshImage.SetPixel(4,0,aColor);
	  refreshImage.SetPixel(4,1,aColor);
	  refreshImage.SetPixel(3,2,aColor);
	  refreshImage.SetPixel(3,3,aColor);
	   
	  g.DrawLine(p,2,4,3,4);
	  g.DrawLine(p,0,5,6,5);
	  g.DrawLine(p,1,6,5,6);
	  g.DrawLine(p,2,7,4,7);
	  refreshImage.SetPixel(3,8,aColor);
	   
	  refreshImage.SetPixel(10,4,aColor);
	  g.DrawLine(p,9,5,11,5);
	  g.DrawLine(p,8,6,12,6);
	  g.DrawLine(p,7,7,13,7);
	  g.DrawLine(p,10,8,11,8);
	  refreshImage.SetPixel(10,9,aColor);
	   
	  refreshImage.SetPixel(10,10,aColor);
	  refreshImage.SetPixel(9,11,aColor);
	  refreshImage.SetPixel(9,12,aColor);
	  refreshImage.SetPixel(8,12,aColor);
	   
	  p.Dispose();
	  g.Dispose();
	  refreshImage.MakeTransparent( Color.Magenta );
	  return refreshImage;
	}
	/// <summary>
	/// Draws two adjacent lines from top-left to bottom-right and two from top-right to
	/// bottom-left, giving an X with strokes two pixels wide. For width 10 and height 10 the first
	/// pair runs (0,0)-(8,9) and (1,0)-(9,9).
	/// </summary>
	public Bitmap CreateCross( int width, int height, Color aColor ) {
	  Bitmap image = new Bitmap( width, height );
	  Graphics g = Graphics.FromImage( image );
	  Rectangle refreshRect = new Rectangle( 0, 0, width, height );
	  SolidBrush brush = new SolidBrush( Color.Magenta );
	  g.FillRectangle( brush, refreshRect );
	  Pen p = new Pen( aColor );
	  int x1 = 0;
	  int y1 = 0;
	  int x2 = width-2;
	  int y2 = height-1;
	  g.DrawLine( p, x1, y1, x2, y2 );
	  x1 = 1;
	  y1 = 0;
	  x2 = width-1;
	  y2 = height-1;
	  g.DrawLine( p, x1, y1, x2, y2 );
	  x1 = width-1;
	  y1 = 0;
	  x2 = 1;
	  y2 = height-1;
	  g.DrawLine( p, x1, y1, x2, y2 );
	  x1 = width-2;
	  y1 = 0;
	  x2 = 0;
	  y2 = height-1;
	  g.DrawLine( p, x1, y1, x2, y2 );
	  brush.Dispose();
	  p.Dispose();
	  g.Dispose();
	  image.MakeTransparent( Color.Magenta );
	  return image;
	}
	public void CreateCrossAndSave( int width, int height, Color aColor, string aFileName ) {
	  Bitmap crossImage = CreateCross( width, height, aColor );
	  try {
		QuanoLixImageUtils.SaveTransparentGIF(crossImage,aFileName);
	  } catch( System.Exception ex) {
		LogHelper.WriteDebug( LogSubjects.Presentation, ex.Message, ex );
	  } finally {
		crossImage.Dispose();
	  }
	}
	/// <summary>
	/// X coordinates are absolute, while y counts up from the bottom row. A SetPixel call throws
	/// when width is below 11 or height below 10, whereas DrawLine parts outside the bitmap are
	/// clipped. The ring spans x 3..11 and rows height-11..height-3, and CreateFindAndSave does not
	/// catch these exceptions.
	/// </summary>
	public Bitmap CreateFind( int width, int height, Color aColor ) {
	  Bitmap image = new Bitmap( width, height );
	  Graphics g = Graphics.FromImage( image );
	  Rectangle refreshRect = new Rectangle( 0, 0, width, height );
	  SolidBrush brush = new SolidBrush( Color.Magenta );
	  g.FillRectangle( brush, refreshRect );
	  Pen p = new Pen( aColor );
	  // These four stepped three-pixel lines form a diagonal band rising from the bottom-left
	  // corner towards the ring.
	  g.DrawLine( p, 0, height-1, 2, height-1 );
	  g.DrawLine( p, 1, height-2, 3, height-2 );
	  g.DrawLine( p, 2, height-3, 4, height-3 );
	  g.DrawLine( p, 3, height-4, 5, height-4 );
	  image.SetPixel( 4, height-5, aColor );
	  g.DrawLine( p, 3, height-6, 3, height-8 );
	  image.SetPixel( 4, height-9, aColor );
	  image.SetPixel( 5, height-10, aColor );
	  g.DrawLine( p, 6, height-11, 8, height-11 );
	  image.SetPixel( 9, height-10, aColor );
	  image.SetPixel( 10, height-9, aColor );
	  g.DrawLine( p, 11, height-8, 11, height-6 );
	  image.SetPixel( 10, height-5, aColor );
	  image.SetPixel( 9, height-4, aColor );
	  g.DrawLine( p, 6, height-3, 8, height-3 );
	  brush.Dispose();
	  p.Dispose();
	  g.Dispose();
	  image.MakeTransparent( Color.Magenta );
	  return image;
	}
	public void CreateFindAndSave( int width, int height, Color aColor, string aFileName ) {
	  Bitmap image = CreateFind( width, height, aColor );
	  try {
		QuanoLixImageUtils.SaveTransparentGIF(image,aFileName);
	  } catch( System.Exception ex) {
		LogHelper.WriteDebug( LogSubjects.Presentation, ex.Message, ex );
	  } finally {
		image.Dispose();
	  }
	}
	/// <summary>
	/// Draws one shape twice, the second copy five columns further right. Its columns narrow by one
	/// pixel at each end and finish with a pixel at height-4. With height 7 each copy is 7, 5, 3
	/// and 1 pixels tall, a right-pointing triangle. A width below 9 makes SetPixel throw.
	/// </summary>
	public Bitmap CreateFindNext( int width, int height, Color aColor ) {
	  Bitmap image = new Bitmap( width, height );
	  Graphics g = Graphics.FromImage( image );
	  Rectangle refreshRect = new Rectangle( 0, 0, width, height );
	  SolidBrush brush = new SolidBrush( Color.Magenta );
	  g.FillRectangle( brush, refreshRect );
	  Pen p = new Pen( aColor );
	  g.DrawLine( p, 0, 0, 0, height-1 );
	  g.DrawLine( p, 1, 1, 1, height-2 );
	  g.DrawLine( p, 2, 2, 2, height-3 );
	  image.SetPixel( 3, height-4, aColor );
	  g.DrawLine( p, 5, 0, 5, height-1 );
	  g.DrawLine( p, 6, 1, 6, height-2 );
	  g.DrawLine( p, 7, 2, 7, height-3 );
	  image.SetPixel( 8, height-4, aColor );
	  brush.Dispose();
	  p.Dispose();
	  g.Dispose();
	  image.MakeTransparent( Color.Magenta );
	  return image;
	}
	public void CreateFindNextAndSave( int width, int height, Color aColor, string aFileName ) {
	  Bitmap image = CreateFindNext( width, height, aColor );
	  try {
		QuanoLixImageUtils.SaveTransparentGIF(image,aFileName);
	  } catch( System.Exception ex) {
		LogHelper.WriteDebug( LogSubjects.Presentation, ex.Message, ex );
	  } finally {
		image.Dispose();
	  }
	}
  }
}
