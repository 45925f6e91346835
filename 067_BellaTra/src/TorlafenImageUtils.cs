/*
 * Static helpers that prepare images for Windows Forms UI. They make copies transparent using a
 * corner pixel as the key, produce greyed disabled variants and icons, overlay operation badges
 * read from embedded bitmap resources, and compose an image with a text label or two images side
 * by side. Badges are loaded on first need into static fields shared by both GetOperationImage
 * overloads, and callers draw them directly rather than copies. Most methods return a new Bitmap
 * owned by the caller and leave inputs unchanged; MakeImageListTransparent is the exception,
 * replacing list entries.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using QuanoLix;

namespace BellaTra {
  public class AlfaImageUtils {

    /// <summary>
    /// Cached badge for Add and, on the ButtonOperation path, Delete. It stays null until a load
    /// succeeds.
    /// </summary>
    private static Bitmap AddOperationImage;
    /// <summary>
    /// Cached badge for Create, filled lazily.
    /// </summary>
    private static Bitmap CreateOperationImage;
    /// <summary>
    /// Cached badge for CreateAsCopy, loaded separately from the same resource name as the Create
    /// badge.
    /// </summary>
    private static Bitmap CreateAsCopyOperationImage;

    /// <summary>
    /// Copies the image and treats the colour of its bottom-left pixel as background, so every
    /// pixel of that colour becomes transparent. If that pixel already has zero alpha, the copy is
    /// returned unchanged. Null input gives null.
    /// </summary>
    static public Bitmap CreateTransparentBitmap( Image anImage ) {
      if( anImage == null ) {
        return null;
      }
      Bitmap newBmp = new Bitmap( anImage );
      Color tc = newBmp.GetPixel( 0, anImage.Height-1 );
      if( tc.A != 0 ) {
        newBmp.MakeTransparent( tc );
      }
      return newBmp;
    }
    /// <summary>
    /// Builds the disabled look in two passes. First, anImage is drawn into b at 70% opacity; the
    /// colour matrix is identity except for the 0.7 alpha scale. Then
    /// ControlPaint.DrawImageDisabled renders b greyed against SystemColors.Control into temp.
    /// anImage must not be null, since its size is read first.
    /// </summary>
    static public Bitmap CreateDisabledImage( Image anImage ) {
      Bitmap b = new Bitmap(anImage.Width,anImage.Height);
      Color tc = b.GetPixel( 0, 0 );
      if( tc.A != 0 ) {
        b.MakeTransparent( tc );
      }
      // temp is copied before anything is drawn into b, so the second pass paints onto an empty
      // canvas of the same size.
      Bitmap temp = new Bitmap( b );
      Graphics g = Graphics.FromImage( b );
      ColorMatrix colMatrix = new ColorMatrix( new float[][]{ 
          new float[]{1,0,0,0,0},
          new float[]{0,1,0,0,0},
          new float[]{0,0,1,0,0},
          new float[]{0,0,0,.7f,0},
          new float[]{0,0,0,0,1} } );				
      ImageAttributes imgAtt = new ImageAttributes();
      imgAtt.SetColorMatrix( colMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap );                   
      g.DrawImage( anImage, new Rectangle(0,0,b.Width,b.Height), 0, 0, b.Width, b.Height, System.Drawing.GraphicsUnit.Pixel, imgAtt );              
      g.Dispose();
      g = Graphics.FromImage( temp );
      ControlPaint.DrawImageDisabled( g, b, 0, 0, SystemColors.Control );
      g.Dispose();
      return temp;
    }

    /// <summary>
    /// Assigns by index, so the list keeps its count and order while each entry is replaced by a
    /// copy keyed on its own bottom-left pixel.
    /// </summary>
    static public void MakeImageListTransparent( ImageList aList ) {
      for( int i=0; i<aList.Images.Count; i++ ) {
        aList.Images[i] = CreateTransparentBitmap(aList.Images[i]);
      }
    }
    /// <summary>
    /// Applies no transparency key, unlike TransparentIconFromImage; the handle comes from a
    /// temporary Bitmap copy.
    /// </summary>
    static public Icon IconFromImage( Image anImage ) {
      if( anImage == null ) {
        return null;
      }
      return Icon.FromHandle( new Bitmap( anImage ).GetHicon() );
    }
    static public Icon TransparentIconFromImage( Image anImage ) {
      if( anImage == null ) {
        return null;
      }
      return Icon.FromHandle( AlfaImageUtils.CreateTransparentBitmap( anImage ).GetHicon() );
    }

    /// <summary>
    /// Draws the badge, if any, at the bottom-right corner of a copy, flush with both edges. A 16
    /// by 16 image with an 8 by 8 badge puts it at (8, 8). With no matching flag the copy is
    /// returned without a badge. The cached badge is only drawn here, never disposed.
    /// </summary>
    static public Bitmap GetCompositeImage( Image anImage, InstOperations op ) {
      if( anImage == null ) {
        return null;
      }
      Bitmap newBmp = new Bitmap( anImage );
      Bitmap opImg = AlfaImageUtils.GetOperationImage( op );
      if( opImg != null ) {
        Graphics g = Graphics.FromImage( newBmp );
        g.DrawImage( opImg, newBmp.Width-opImg.Width, newBmp.Height-opImg.Height );
        g.Dispose();
      }
      return newBmp;
    }

    /// <summary>
    /// Same compositing as the InstOperations overload, keyed on ButtonOperation flags.
    /// </summary>
    static public Bitmap GetCompositeImage( Image anImage, ButtonOperation op ) {
      if( anImage == null ) {
        return null;
      }
      Bitmap newBmp = new Bitmap( anImage );
      Bitmap opImg = AlfaImageUtils.GetOperationImage( op );
      if( opImg != null ) {
        Graphics g = Graphics.FromImage( newBmp );
        g.DrawImage( opImg, newBmp.Width-opImg.Width, newBmp.Height-opImg.Height );
        g.Dispose();
      }
      return newBmp;
    }

    /// <summary>
    /// Tests flags in the order Create, CreateAsCopy, Add, so a value with several flags set gets
    /// only the first match. A missing resource leaves the field null, and it is looked up again on
    /// the next call.
    /// </summary>
    static private Bitmap GetOperationImage( InstOperations op ) {
      if( (op & InstOperations.Create) != 0 ) {			
        if( CreateOperationImage != null ) {
          return CreateOperationImage;
        }
        CreateOperationImage = AlfaImageUtils.GetResourceImage( "AlfaCreateOperation" );
        return CreateOperationImage;
      } else if( (op & InstOperations.CreateAsCopy) != 0 ) {
        if( CreateAsCopyOperationImage != null ) {
          return CreateAsCopyOperationImage;
        }
        CreateAsCopyOperationImage = AlfaImageUtils.GetResourceImage( "AlfaCreateOperation" );
        return CreateAsCopyOperationImage;
      } else if( (op & InstOperations.Add) != 0 ) {
        if( AddOperationImage != null ) {
          return AddOperationImage;
        }
        AddOperationImage = AlfaImageUtils.GetResourceImage( "AlfaAddOperation" );
        return AddOperationImage;
      }
      return null;
    }

    static private Bitmap GetOperationImage( ButtonOperation op ) {
      if( (op & ButtonOperation.Create) != 0 ) {
        if( CreateOperationImage != null ) {
          return CreateOperationImage;
        }
        CreateOperationImage = AlfaImageUtils.GetResourceImage( "AlfaCreateOperation" );
        return CreateOperationImage;
      } else if( (op & ButtonOperation.CreateAsCopy) != 0 ) {
        if( CreateAsCopyOperationImage != null ) {
          return CreateAsCopyOperationImage;
        }
        CreateAsCopyOperationImage = AlfaImageUtils.GetResourceImage( "AlfaCreateOperation" );
        return CreateAsCopyOperationImage;
      } else if( ((op & ButtonOperation.Add) != 0)
          || ((op & ButtonOperation.Delete) != 0)
          ) {
        if( AddOperationImage != null ) {
          return AddOperationImage;
        }
        AddOperationImage = AlfaImageUtils.GetResourceImage( "AlfaAddOperation" );
        return AddOperationImage;
      }
      return null;
    }

    /// <summary>
    /// Builds the resource name as the assembly's simple name + ".Resources." + name + ".bmp". For
    /// an assembly named BellaTra and "AlfaAddOperation" that is
    /// BellaTra.Resources.AlfaAddOperation.bmp. Returns null when no such embedded resource exists.
    /// </summary>
    static private Bitmap GetResourceImage( string anImageName ) {
      Assembly a = typeof(AlfaImageUtils).Assembly;
      string CalculatedResourceName = a.GetName().Name+".Resources."+anImageName+".bmp";
      Stream ImageStream = a.GetManifestResourceStream( CalculatedResourceName );
      Bitmap img = null;
      if( ImageStream != null ) {
        img = new Bitmap( ImageStream );
        // Uses the same bottom-left transparency key as CreateTransparentBitmap.
        Color tc = img.GetPixel( 0, img.Height-1 );
        if( tc.A != 0 ) {
          img.MakeTransparent( tc );
        }
      }
      return img;
    }

    /// <summary>
    /// Places the image on the left, vertically centred, and the text two pixels past it. The text
    /// is centred vertically when its measured height is below aHeight and placed at the top
    /// otherwise. For aHeight 16 and a measured height of 13, y is 1 by integer division.
    /// DrawString wraps within a box four pixels narrower than the space beside the image.
    /// </summary>
    static public Bitmap CreateImageTextBitmap( Image anImage, string aText, Color textColor, Font aFont, int aWidth, int aHeight ) {
      Bitmap newBmp = new Bitmap( aWidth, aHeight );
      Color tc = newBmp.GetPixel( 0, 0 );
      if( tc.A != 0 ) {
        newBmp.MakeTransparent( tc );
      }

      Graphics g = Graphics.FromImage( newBmp );
      g.DrawImage( anImage, new Point( 0, (newBmp.Height-anImage.Height)/2 ) );

      int meas_h = (int)g.MeasureString( aText, aFont ).Height;
      int y = 0;
      if( meas_h < aHeight ) {
        y = (aHeight-meas_h) / 2;
      }

      SolidBrush b = new SolidBrush( textColor );
      StringFormat strFormat = new StringFormat();
      PointF pt = new PointF( anImage.Width+2, y );
      RectangleF layoutRect = new RectangleF( pt.X, pt.Y, newBmp.Width-anImage.Width-4, newBmp.Height );
      g.DrawString( aText, aFont, b, layoutRect, strFormat );

      b.Dispose();
      g.Dispose();
      strFormat.Dispose();
      return newBmp;
    }

    /// <summary>
    /// Sizes the result to the image height and a width of image width + truncated text width + 5.
    /// A 16-pixel image with text measuring 40.7 gives 61. Measuring needs Graphics.FromImage on
    /// anImage, which that call rejects for indexed pixel formats.
    /// </summary>
    static public Bitmap CreateImageTextBitmap( Image anImage, string aText, Color textColor, Font aFont ) {
      int h = anImage.Height;
      Graphics g = Graphics.FromImage( anImage );
      int txt_w = (int)g.MeasureString( aText, aFont ).Width;
      g.Dispose();
      int w = anImage.Width + txt_w + 5;
      return CreateImageTextBitmap( anImage, aText, textColor, aFont, w, h );
    }

    /// <summary>
    /// Uses Tahoma 7.8 in black. The font is disposed after drawing because the returned bitmap
    /// does not keep it.
    /// </summary>
    static public Bitmap CreateImageTextBitmap( Image anImage, string aText ) {
      string fontName = "Tahoma";
      float fontSize = 7.8f;
      Font txtFont = new Font( fontName, fontSize );
      Bitmap newBmp = CreateImageTextBitmap( anImage, aText, Color.Black, txtFont );
      txtFont.Dispose();
      return newBmp;
    }

    /// <summary>
    /// Mirrors the image-first layout: text starts at x=2, then a transparent copy of anImage sits
    /// right-aligned with a four-pixel margin, vertically centred. The image is drawn after the
    /// text, so it covers any overlap. The text box is only meas_h tall, and the temporary copy is
    /// disposed at the end.
    /// </summary>
    static public Bitmap CreateImageTextBitmap( string aText, Color textColor, Font aFont, Image anImage, int aWidth, int aHeight ) {
      Bitmap img = CreateTransparentBitmap( anImage );
      Bitmap newBmp = new Bitmap( aWidth, aHeight );
      Color tc = newBmp.GetPixel( 0, 0 );
      if( tc.A != 0 ) {
        newBmp.MakeTransparent( tc );
      }

      Graphics g = Graphics.FromImage( newBmp );

      int meas_h = (int)g.MeasureString( aText, aFont ).Height;
      int y = 0;
      if( meas_h < aHeight ) {
        y = (aHeight-meas_h) / 2;
      }

      SolidBrush b = new SolidBrush( textColor );
      StringFormat strFormat = new StringFormat();
      PointF pt = new PointF( 2, y );
      RectangleF layoutRect = new RectangleF( pt.X, pt.Y, newBmp.Width, meas_h );
      g.DrawString( aText, aFont, b, layoutRect, strFormat );
      b.Dispose();


      g.DrawImage( img, new Point( (newBmp.Width-img.Width-4), (newBmp.Height-img.Height)/2 ) );

      g.Dispose();
      strFormat.Dispose();
      img.Dispose();

      return newBmp;
    }

    /// <summary>
    /// Sizes the result with the same rule as the image-first overload: image height, and image
    /// width + text width + 5.
    /// </summary>
    static public Bitmap CreateImageTextBitmap( string aText, Color textColor, Font aFont, Image anImage ) {
      int h = anImage.Height;
      Graphics g = Graphics.FromImage( anImage );
      int txt_w = (int)g.MeasureString( aText, aFont ).Width;
      g.Dispose();
      int w = anImage.Width + txt_w + 5;
      return CreateImageTextBitmap( aText, textColor, aFont, anImage, w, h );
    }

    /// <summary>
    /// Uses the same default Tahoma 7.8 black font as the image-first convenience overload.
    /// </summary>
    static public Bitmap CreateImageTextBitmap( string aText, Image anImage ) {
      string fontName = "Tahoma";
      float fontSize = 7.8f;
      Font txtFont = new Font( fontName, fontSize );
      Bitmap newBmp = CreateImageTextBitmap( aText, Color.Black, txtFont, anImage );
      txtFont.Dispose();
      return newBmp;
    }

    /// <summary>
    /// Puts the images side by side, both top-aligned, on a canvas as wide as their sum and as tall
    /// as the taller one. Images of 16x16 and 8x24 give 24x24, with the second at x 16, and the
    /// area under the shorter one stays unpainted.
    /// </summary>
    static public Bitmap ConcatenateImages( Image anImage1, Image anImage2 ) {
      int H = anImage1.Height;
      if( anImage2.Height > H ) {
        H = anImage2.Height;
      }
      Bitmap newBmp = new Bitmap( (anImage1.Width+anImage2.Width), H );

      Color tc = newBmp.GetPixel( 0, 0 );
      if( tc.A != 0 ) {
        newBmp.MakeTransparent( tc );
      }

      Graphics g = Graphics.FromImage( newBmp );
      g.DrawImage( anImage1, new Point( 0, 0 ) );
      g.DrawImage( anImage2, new Point( anImage1.Width, 0 ) );
      g.Dispose();

      return newBmp;
    }

  }
}
