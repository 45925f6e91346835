/*
 * Holds metafile settings that derived converters share, and maps an integer rectangle to float
 * coordinates by scaling each axis by FrameScale.
 */
using System.Drawing;
using System.Drawing.Imaging;


namespace PrideRen
{
  public class ImageConverterBase
  {
    protected MetafileOptions mfOptions = new MetafileOptions();
    public ImageConverterBase()
    {
    }

    public class MetafileOptions
    {
      public bool Enabled
      {
        get;
        set;
      } = true;
      public SizeF FrameScale
      {
        get;
        set;
      } = new SizeF(1f, 1f);
    }

    public MetafileOptions MFOptions
    {
      get
      {
        return mfOptions;
      }
      set
      {
        mfOptions = value;
      }
    }

    /// <summary>
    /// X and Width scale by FrameScale.Width, and Y and Height by FrameScale.Height. For example, a
    /// scale of (2, 0.5) turns (10, 4, 30, 8) into (20, 2, 60, 4).
    /// </summary>
    public RectangleF GetMetafileScaledRectangle(Rectangle aRect)
    {
      return new RectangleF(aRect.X * mfOptions.FrameScale.Width,
        aRect.Y * mfOptions.FrameScale.Height, 
        aRect.Width * mfOptions.FrameScale.Width, 
        aRect.Height * mfOptions.FrameScale.Height);
    }
  }
}
