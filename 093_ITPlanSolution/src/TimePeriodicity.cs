/*
 * Periodicities numbered Weekly 1 to Yearly 4; None is 100, outside that range.
 */
namespace ITPlanSolution
{
   public enum TimePeriodicity
   {
      None = 100,
      Yearly = 4,
      Quarterly = 3,
      Monthly = 2,
      Weekly = 1
   }
}
