namespace PrideRen.SubViews.PresObjButtonOpSubviews;

/// <summary>
/// Keys into the subview global variables; each selects which presentation object the customize
/// subview is built for.
/// </summary>
public static class PresentationObjectButtonOperationSubviewsDefinitions
{
  /// <summary>
  ///  Use this as a Key in the <see cref="TorlafenGlobalVars.SubViewGlobalVars"/> to create the subview corresponding to <see cref="TorlafenPresentationObject"/> defined in the <see cref="TorlafenGlobalVars.SubViewGlobalVars"/> with that key.
  /// </summary>
  public static string GlobalVarsObjectKey ="customize_subview_pres_obj";
  /// <summary>
  ///  Use this as a Key in the <see cref="TorlafenGlobalVars.SubViewGlobalVars"/> to create the subview corresponding to business graphics <see cref="TorlafenPresentationObject"/> defined in the <see cref="TorlafenGlobalVars.SubViewGlobalVars"/> with that key.
  /// </summary>
  public static string GlobalVarsBusinessGraphicsObjectKey ="customize_subview_business_graphics_po";
  
}
