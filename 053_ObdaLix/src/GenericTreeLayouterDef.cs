/*
 * A tree layouter definition that adds only its own XML tag to the shared multi-stage settings.
 */
using yWorks.Layout;

namespace ObdaLix
{
  public class GenericTreeLayouterDef : CanonicMultiStageLayouterDef
  {
    public GenericTreeLayouterDef() { }

    #region GenericTreeLayouterDef XMLTAG constants
    public const string XMLTAG = "GenericTreeLayouterDef";
    #endregion GenericTreeLayouterDef XMLTAG constants
  }
}
