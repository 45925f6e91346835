namespace Briritor.Extensions.Helpers
{
   /// <summary>
   /// Entities related to report generation
   /// </summary>
   public class ALFA_REPORT
   {
      /// <summary>
      /// Contains XML object of ClassPropertyUsage
      /// </summary>
      public const string CLASS_PROP_USAGE_INFO = "CLASS_PROP_USAGE_INFO";
   }
}
