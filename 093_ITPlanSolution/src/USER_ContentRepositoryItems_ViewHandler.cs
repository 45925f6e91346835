/*
 * View handler class with only a constructor and no handler methods of its own.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
   [AlfaClass("ViewHandler")]
   public class USER_ContentRepositoryItems_ViewHandler : AlfaExecutable
   {
      public USER_ContentRepositoryItems_ViewHandler() : base()
      {
      }
   }
}
