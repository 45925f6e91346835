/*
 * Selector kinds from 0: None, Instance, IDocument, File; unlike ShowViewerType it has no Url
 * member.
 */
using QuanoLix;

namespace PrideRen
{
  public enum SelectorType
  {
    None,
    Instance,
    IDocument,
    File
  }
}
