using QuanoLix;

namespace TordaFen
{
  /// <summary>
  /// Class Operation StartUp notification block.<br />
  /// <b>Creation time : </b> Jun 16 2011<br />
  /// <b>Last Modified : </b> Jun 2011<br />
  ///
  /// </summary>
  public class ClassOperationStartInfo
  {
    /// <summary>
    /// Passed when an operation starts. Class and Operation are fixed at construction, while the
    /// other members stay settable.
    /// </summary>
    public TorlafenClass Class { get; }
    public ClassOperation Operation { get; }

    public TorlafenReference Base { get; set; }
    public TorlafenRefArray Sources { get; set; }
    public TorlafenRefArray Selection { get; set; }
    public TorlafenInstance Instance { get; set; }

    /// <summary>
    /// Leaves Base, Sources, Selection and Instance null.
    /// </summary>
    public ClassOperationStartInfo(TorlafenClass anOperOwner, ClassOperation anOper)
    {
      Class = anOperOwner;
      Operation = anOper;
    }
    /// <summary>
    /// Selection is not set by either constructor, so it stays null until it is assigned.
    /// </summary>
    public ClassOperationStartInfo(TorlafenClass aClass, ClassOperation anOper, TorlafenReference aBase, TorlafenRefArray sources, TorlafenInstance operInst)
    {
      Class = aClass;
      Operation = anOper;
      this.Base = aBase;
      this.Sources = sources;
      this.Instance = operInst;
    }
  }
}
