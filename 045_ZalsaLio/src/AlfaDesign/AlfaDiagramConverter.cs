using System;
using System.Drawing;
using System.Drawing.Imaging;
using QuanoLix;
using AlfaCore;

namespace AlfaDesign
{
  /// <summary>
  /// Draws a diagram into a picture (for copy as graphics and saving as a picture): the whole
  /// diagram page, every object, through the diagram's draw state in preview mode. The draw
  /// state's coordinate systems are changed for the drawing; the caller saves and restores them.
  /// </summary>
  public class AlfaDiagramConverter
  {
    /// <summary>
    /// For the diagrams of aManager's model source; the drawing itself needs neither (the
    /// objects reach their manager through their diagram).
    /// </summary>
    public AlfaDiagramConverter(AlfaDiagramManager aManager, AlfaModelSource aMS)
    {
    }

    /// <summary>
    /// Draws aDiagram into anImage.Image (a bitmap or, with Metafile, an enhanced metafile);
    /// false when the diagram has no draw state or the picture cannot be made (the reason goes
    /// into the diagram's error state).
    /// </summary>
    public bool CreateImage(AlfaDiagramImage anImage, AlfaDiagram aDiagram)
    {
      AlfaDiagramDrawState state = aDiagram == null ? null : aDiagram.State;
      if (anImage == null || state == null)
        return false;

      Size logSize = aDiagram.GetLogInitSize();
      double zoom = anImage.ZoomFactor > 0 ? anImage.ZoomFactor : 1.0;
      state.CurrCS.WinExtent = new AlfaDSize(100, 100);
      state.CurrCS.Extent = new AlfaDSize(state.InitExtent.Width * zoom, state.InitExtent.Height * zoom);
      state.CurrCS.WinOrigin = new AlfaDPoint(0, 0);
      state.CurrCS.Origin = new AlfaDPoint(0, 0);
      state.UpdateBaseCoordinateSystem();
      Rectangle devRect = state.ToDevRect(new AlfaDRect(0, 0, logSize.Width, logSize.Height));
      if (!anImage.DevSize.IsEmpty && devRect.Width > 0 && devRect.Height > 0)
      {
        // Fit the page into the size asked for, keeping its proportions.
        zoom *= Math.Min((double)anImage.DevSize.Width / devRect.Width, (double)anImage.DevSize.Height / devRect.Height);
        state.CurrCS.Extent = new AlfaDSize(state.InitExtent.Width * zoom, state.InitExtent.Height * zoom);
        state.UpdateBaseCoordinateSystem();
        devRect = state.ToDevRect(new AlfaDRect(0, 0, logSize.Width, logSize.Height));
      }
      Rectangle rect = new Rectangle(0, 0, Math.Max(1, devRect.Width + 1), Math.Max(1, devRect.Height + 1));

      Image image = null;
      Graphics refGraphics = null;
      IntPtr refHdc = IntPtr.Zero;
      try
      {
        if (anImage.Metafile)
        {
          refGraphics = Graphics.FromHwnd(IntPtr.Zero);
          refHdc = refGraphics.GetHdc();
          image = new Metafile(refHdc, rect, MetafileFrameUnit.Pixel, EmfType.EmfPlusDual);
        }
        else
          image = new Bitmap(rect.Width, rect.Height);

        state.PreviewMode = true;
        using (Graphics g = Graphics.FromImage(image))
        {
          g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
          AlfaGraphics ag = new AlfaGraphics(g);
          using (Brush b = new SolidBrush(Color.White))
            ag.FillRectangle(b, rect);
          state.SetGraphics(ag);
          try
          {
            for (int i = 0; i < aDiagram.Objects.Count; i++)
              aDiagram.Objects[i].Draw();
          }
          finally
          {
            state.RestoreGraphics();
          }
        }
      }
      catch (Exception e)
      {
        if (image != null)
          image.Dispose();
        if (aDiagram.ErrorState != null)
          aDiagram.ErrorState.Set(e);
        return false;
      }
      finally
      {
        if (refGraphics != null)
        {
          if (refHdc != IntPtr.Zero)
            refGraphics.ReleaseHdc(refHdc);
          refGraphics.Dispose();
        }
      }
      anImage.Image = image;
      return true;
    }
  }
}
