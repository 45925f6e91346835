/*
 * Tree expand directions; Bidirectional is 3, Regular 1 plus Inverse 2.
 */
namespace ITPlanSolution
{
   public enum TreeExpandDirection
   {
      None = 0,
      Regular = 1,
      Inverse = 2,
      Bidirectional = 3
   }
}
