/*
 * Carries the class and operation an operation starts for, plus the base reference, sources,
 * selection and instance it acts on. Class and Operation are fixed at construction, and the rest
 * stay settable.
 */
using QuanoLix;

namespace AlfaCore
{
  /// <summary>
  /// Class Operation StartUp notification block.<br />
  /// <b>Creation time : </b> Jun 16 2011<br />
  /// <b>Last Modified : </b> Jun 2011<br />
  ///
  /// </summary>
  public class ClassOperationStartInfo
  {
    public AlfaClass Class { get; }
    public ClassOperation Operation { get; }

    public AlfaReference Base { get; set; }
    public AlfaRefArray Sources { get; set; }
    public AlfaRefArray Selection { get; set; }
    public AlfaInstance Instance { get; set; }

    /// <summary>
    /// Leaves Base, Sources, Selection and Instance null for the caller to fill.
    /// </summary>
    public ClassOperationStartInfo(AlfaClass anOperOwner, ClassOperation anOper)
    {
      Class = anOperOwner;
      Operation = anOper;
    }
    /// <summary>
    /// Sets everything except Selection, which stays null.
    /// </summary>
    public ClassOperationStartInfo(AlfaClass aClass, ClassOperation anOper, AlfaReference aBase, AlfaRefArray sources, AlfaInstance operInst)
    {
      Class = aClass;
      Operation = anOper;
      this.Base = aBase;
      this.Sources = sources;
      this.Instance = operInst;
    }
  }
}
