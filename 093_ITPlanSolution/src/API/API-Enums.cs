/*
 * Small enums for how an API resource name is matched, which SOAP binding or HTTP verb an
 * operation uses, and whether a method parameter is input or output.
 */
namespace ITPlanSolution.API
{
   public enum ResourceMatchType
   {
      FullString = 0,
      SubString = 1
   }

   public enum SOAPOperationType
   {
      SOAP = 0,
      SOAP12 = 1,
      HTTPGET = 2,
      HTTPPOST = 3
   }

   public enum SOAPMethodParamType
   {
      input = 0,
      output = 1
   }
}
