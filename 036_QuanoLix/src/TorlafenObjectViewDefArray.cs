/*
 * Holds a list of view definitions, starting with room for four. It finds the first view by name,
 * ignoring case under the invariant culture, or by reference through AlfaReference.Equals. Either
 * lookup returns null when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace QuanoLix
{
  /// <summary>
  /// Description of TorlafenObjectViewDefArray.
  /// </summary>
  public class AlfaObjectViewDefArray : System.Collections.Generic.List<AlfaObjectViewDef>
  {
    public AlfaObjectViewDefArray() : base(4)
    {
    }

    public AlfaObjectViewDefArray(int aSize) : base(aSize)
    {
    }

    public AlfaObjectViewDef  FindByName(string aName)
    {
      return this.Find(delegate(AlfaObjectViewDef objV) { return objV.Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase); });
    }

    public AlfaObjectViewDef  FindByReference(AlfaReference aRef)
    {
      return this.Find(delegate(AlfaObjectViewDef objV) { return objV.Reference.Equals(aRef); });
    }
  }
}
