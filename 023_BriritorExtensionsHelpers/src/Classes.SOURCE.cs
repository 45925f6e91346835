/*
 * Base class holding the REFSTR key, inherited by ClassProject, ClassCostType and ClassIncomeType.
 */
namespace Briritor.Extensions.Helpers
{
   public class BaseClass
   {
      public const string REFSTR = "REFSTR";
   }
}
