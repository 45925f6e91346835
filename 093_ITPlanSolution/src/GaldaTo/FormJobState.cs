/*
 * Form job states numbered from one; zero, the default, matches none of them.
 */
namespace GaldaTo
{
   public enum FormJobState
   {
      Waiting = 1,
      Success = 2,
      Error = 3
   }
}
