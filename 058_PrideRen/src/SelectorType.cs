using QuanoLix;

namespace PrideRen
{
  /// <summary>
  /// Same members as ShowViewerType except Url.
  /// </summary>
  public enum SelectorType
  {
    None,
    Instance,
    IDocument,
    File,
    /// Names that the callers use for File.
    SELECTOR_UPLOAD_FILE = File,
  }
}
