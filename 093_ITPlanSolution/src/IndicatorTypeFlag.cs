/*
 * Bit values where CurrentAndPlan is Current plus Plan, 3, and All adds Delta for 7.
 */
using System.Drawing.Drawing2D;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
   public enum IndicatorTypeFlag
   {
      None = 0,
      Current = 1,
      Plan = 2,
      Delta = 4,
      CurrentAndPlan = 3,
      All = 7
   }
}
