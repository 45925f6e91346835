/*
 * UI actions; None is zero, so a default value means no action.
 */
namespace ITPlanSolution
{
   public enum GUIAction
   {
      None = 0,
      Create = 1,
      Delete = 2
   }
}
