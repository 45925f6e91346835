/*
 * Lists the HTTP verbs a REST operation can use, numbered implicitly from GET as zero.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution.API
{
   public enum RESTHTTPMethod
   {
      GET,
      POST,
      PUT,
      DELETE,
      PATCH,
      HEAD,
      OPTIONS
   }
}
