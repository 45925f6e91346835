using QuanoLix;

namespace AlfaCore
{
  /// <summary>
  /// Class Operation EndUp notification block.<br />
  /// <b>Creation time : </b> Jun 16 2011<br />
  /// <b>Last Modified : </b> Jun 2011<br />
  ///
  /// </summary>
  public class ClassOperationEndInfo
  {
    /// <summary>
    /// Passed when an operation ends. Class and Operation are fixed at construction, while Instance
    /// and Message stay settable.
    /// </summary>
    public AlfaClass Class { get; }
    public ClassOperation Operation { get; }
    public AlfaInstance Instance { get; set; }
    public string Message { get; set; }

    public ClassOperationEndInfo(AlfaClass aClass, ClassOperation anOper, AlfaInstance anInstance)
    {
      Class = aClass;
      Operation = anOper;
      Instance = anInstance;
    }
  }
}
