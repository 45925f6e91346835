/*
 * Item layout directions; None is 3, so a zero default matches nothing.
 */
using QuanoLix;
using ObdaLix;

namespace ITPlanSolution
{
   public enum ItemLayoutType
   {
      Horizontal = 1, 
      Vertical = 2,
      None = 3
   }
}
