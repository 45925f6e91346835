/*
 * Migration sort keys numbered implicitly from zero, with None as the default.
 */
namespace ITPlanSolution
{
   public enum MigrationSortType
   {
      None,
      Name,
      Date,
      Rule
   }
}
