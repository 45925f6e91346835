/*
 * Whether a milestone duration counts days or percents; numbered from one.
 */
namespace ITPlanSolution
{
   public enum MilestoneDurationType
   {
      Days = 1,
      Percents = 2
   }
}
