using System.Drawing;

namespace AlfaDesign
{
  /// <summary>
  /// What AlfaDiagramConverter.CreateImage is asked for and gives back: a bitmap or an enhanced
  /// metafile of a diagram, of the device size DevSize (empty: the diagram's own size at
  /// ZoomFactor).
  /// </summary>
  public class AlfaDiagramImage
  {
    public Size DevSize { get; set; } = Size.Empty;
    public bool Metafile { get; set; }
    public double ZoomFactor { get; set; } = 1.0;
    /// <summary>The picture made (null until CreateImage succeeded).</summary>
    public Image Image { get; set; }
  }
}
