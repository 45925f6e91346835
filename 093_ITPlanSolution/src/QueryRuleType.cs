/*
 * Query rule kinds: simple, colour or indicator, numbered from one.
 */
namespace ITPlanSolution
{
   public enum QueryRuleType
   {
      Simple = 1,
      Color = 2,
      Indicator = 3
   }
}
