/*
 * Indicator fill policies stored as a byte: left aligned or by index.
 */
using AlfaCore;

namespace ITPlanSolution
{
   public enum IndicatorFillPolicy : byte
   {
      LeftAlign = 0,
      ByIndex = 1
   }
}
