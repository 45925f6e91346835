/*
 * Contract for handling an authorization response passed in as a code and a state string.
 */
using AlfaCore;

namespace ITPlanSolution
{
   public interface IAzureDevOpsManager
   {
      void ProcessAuthorizationResponse(string code, string state);
   }
}
