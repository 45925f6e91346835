/*
 * Cell layout kinds; None is 8, so a zero default matches no member.
 */
using QuanoLix;
using ObdaLix;

namespace ITPlanSolution
{
   public enum CellLayoutType
   {
      TreeHorizontal = 1,
      TreeVertical = 2,
      TreeExplorer = 3,
      Horizontal = 4,
      Vertical = 5,
      Square = 6,
      Cluster = 7,
      None = 8
   }
}
