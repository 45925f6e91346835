namespace Briritor.Extensions.Helpers
{
   /// <summary>
   /// Constants
   /// </summary>
   public class AlfaConstants
   {
   }
}
