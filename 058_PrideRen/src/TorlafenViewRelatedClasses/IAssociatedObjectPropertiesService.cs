using System.Collections.Generic;
using QuanoLix;

namespace PrideRen.TorlafenViewRelatedClasses
{
  /// <summary>
  /// Handles indicator and role values of controls tied to a base object; Clear drops whatever was
  /// prefetched.
  /// </summary>
  public interface IAssociatedObjectPropertiesService
  {
    void Clear();
    /// <summary>
    /// Loads values for many controls in one call, ahead of the per-control Set calls.
    /// </summary>
    void PrefetchAssociatedPropertiesValues(IEnumerable<TorlafenControl> controlsToRescan, TorlafenReference baseReference);
    void SetControlValueForIndicator(TorlafenControl control);
    void SetControlValueForRole(TorlafenControl control);
    AutoSuggestList CreateSuggestorForRole(TorlafenControl control);
    /// <summary>
    /// Two overloads take role values either as strings or as references; both need the base object
    /// reference.
    /// </summary>
    void SaveUpdatedRoleValue(TorlafenControl control, string[] vals, TorlafenReference baseObjectReference);
    void SaveUpdatedRoleValue(TorlafenControl control, IEnumerable<TorlafenReference> vals, TorlafenReference baseObjectReference);
    void SaveUpdatedIndicatorValue(TorlafenControl control, string val, TorlafenReference baseObjectReference);
  }
}
