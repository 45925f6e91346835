using System;
using System.Collections.Generic;

namespace QuanoLix
{
  /// <summary>
  /// Description of TorlafenObjectViewDefArray.
  /// </summary>
  public class TorlafenObjectViewDefArray : System.Collections.Generic.List<TorlafenObjectViewDef>
  {
    public TorlafenObjectViewDefArray() : base(4)
    {
    }

    public TorlafenObjectViewDefArray(int aSize) : base(aSize)
    {
    }

    /// <summary>
    /// The name match ignores case. When several views match, the first one in list order is
    /// returned, and null is returned when none matches. A view whose Name is null throws here.
    /// </summary>
    public TorlafenObjectViewDef  FindByName(string aName)
    {
      return this.Find(delegate(TorlafenObjectViewDef objV) { return objV.Name.Equals(aName, StringComparison.InvariantCultureIgnoreCase); });
    }

    /// <summary>
    /// Returns the first view whose Reference equals the given one, or null if there is none.
    /// </summary>
    public TorlafenObjectViewDef  FindByReference(TorlafenReference aRef)
    {
      return this.Find(delegate(TorlafenObjectViewDef objV) { return objV.Reference.Equals(aRef); });
    }
  }
}
