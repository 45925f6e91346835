/*
 * Declares a service contract that works on AlfaControl instances. One call takes a set of
 * controls and a base reference for prefetching. Others set, or build an AutoSuggestList for, a
 * single control, and Clear empties the service.
 */
using System.Collections.Generic;
using QuanoLix;

namespace PrideRen.AlfaViewRelatedClasses
{
  public interface IAssociatedObjectPropertiesService
  {
    void Clear();
    void PrefetchAssociatedPropertiesValues(IEnumerable<AlfaControl> controlsToRescan, AlfaReference baseReference);
    void SetControlValueForIndicator(AlfaControl control);
    void SetControlValueForRole(AlfaControl control);
    AutoSuggestList CreateSuggestorForRole(AlfaControl control);
    void SaveUpdatedRoleValue(AlfaControl control, string[] vals, AlfaReference baseObjectReference);
    /// <summary>
    /// Same as the string-array overload above, but takes the role values as AlfaReference items;
    /// both also take the base object reference.
    /// </summary>
    void SaveUpdatedRoleValue(AlfaControl control, IEnumerable<AlfaReference> vals, AlfaReference baseObjectReference);
    void SaveUpdatedIndicatorValue(AlfaControl control, string val, AlfaReference baseObjectReference);
  }
}
