/*
 * Flag bits for monetary value kinds in a byte; All sets all five bits, 31.
 */
using System;

namespace ITPlanSolution
{
   [Flags]
   public enum MonetaryCode : byte
   {
      None = 0,
      Current = 1 << 0,
      Budget = 1 << 1,
      Request = 1 << 2,
      Obligation = 1 << 3,
      Forecast = 1 << 4,
      All = Current | Budget | Request | Obligation | Forecast
   }
}
