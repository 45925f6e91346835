/*
 * Line end caps for reports: four anchor kinds, shapes such as triangle and circle, and NoAnchor
 * as zero.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
   public enum ReportLineCap
   {
      NoAnchor = 0,
      ArrowAnchor = 1,
      DiamondAnchor = 2,
      RoundAnchor = 3,
      SquareAnchor = 4,
      Triangle = 5,
      ArrowedTriangle = 6,
      Circle = 7,
      Square = 8,
      Rhomb = 9
   }
}
