/*
 * Contract for a service registry: sync or update services from references, list them by an
 * organization name filter, upload a WSDL from a URL, and generate one from references.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
   public interface ICentraSiteManager
   {
      bool IsActive { get; }

      AlfaRefArray SyncrhonizeServices(AlfaRefArray refs);

      int UpdateServices(AlfaRefArray refs);

      AlfaDataSet GetAllServices(string orgaNameFilter);

      AlfaReference UploadServiceWSDL(string aName, string wsdlURL);

      string GenerateWSDL(AlfaRefArray refs);
   }
}
