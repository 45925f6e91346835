/*
 * Holds parameter location names as string constants, each value equal to its member name.
 */
namespace ITPlanSolution.API
{
   public static class OpenAPIParamIn
   {
      public const string formData = "formData";
      public const string path = "path";
      public const string query = "query";
      public const string header = "header";
      public const string body = "body";
      public const string cookie = "cookie";
      /// <summary>
      /// input and output name a direction rather than a location, and match the member names of
      /// SOAPMethodParamType.
      /// </summary>
      public const string input = "input";
      public const string output = "output";
   }
}
