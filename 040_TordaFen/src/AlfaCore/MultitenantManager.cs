/*
 * Declares an empty manager class whose only member is a parameterless constructor.
 */
using QuanoLix;


namespace AlfaCore
{
  public class MultitenantManager
  {
    public MultitenantManager()
    {
    }
  }
}
