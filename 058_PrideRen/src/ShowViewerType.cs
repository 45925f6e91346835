/*
 * Viewer kinds; unlike SelectorType this adds Url, so File here has value 4, not 3.
 */
namespace PrideRen
{
public enum ShowViewerType
{
  None,
  Instance,
  IDocument,
  Url,
  File
}
}
