/*
 * Navigation targets run 0 to 5 in order; ExecuteOnTransferedState is set to 7, so no member has
 * value 6.
 */
namespace PrideRen
{
public enum NavigationTargetOptions
{
  Partial,  
  SameWindow,
  NewTab,
  NewWindow,
  SameWindowReplace,
  PartialReplace,
  ExecuteOnTransferedState = 7,
}
}
