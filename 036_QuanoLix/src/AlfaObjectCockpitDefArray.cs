using System.Collections.Generic;

namespace QuanoLix
{
  /// <summary>
  /// The cockpits of an <see cref="AlfaObjectViewDef">object view</see>.
  /// </summary>
  public class AlfaObjectCockpitDefArray : List<AlfaObjectCockpitDef>
  {
    /// <summary>Returns the cockpit with the given name, or null.</summary>
    public AlfaObjectCockpitDef FindByName (string aName)
    {
      return Find (c => c.Name == aName);
    }
  }
}
