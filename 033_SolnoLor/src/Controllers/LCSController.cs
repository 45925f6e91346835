/*
 * Exposes a POST activate action that activates a license for the posted environment ID and serial
 * number and returns the resulting product license.
 */
using SolnoLor.Code;
using SolnoLor.Code.JWT;
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using QuanoLix;
using AlfaCore;
using AlfaCore.Licensing;

namespace SolnoLor.Controllers
{
  public class LCSController : ApiControllerBase
  {
    #region "actions"

    [HttpPost]
    [ActionName("activate")]
    [ValidateRequestContentTypeActionFilter]
    [UnsupportedMediaTypeExceptionFilter]
    public IHttpActionResult ActivateLicense([FromBody] RestLcsRequest req)
    {
      if (req == null) return BadRequest(Tr.Translate("Invalid Request Data"));
      AlfaCore.Rest.RestEndPoints rp = ApiBearearHelper.ReadAccessType(Request);
      // Only API-type access may activate. This exception is thrown before the try block, so
      // ResponseErrorResult does not turn it into a response.
      if (rp != AlfaCore.Rest.RestEndPoints.API)
        throw new AlfaCore.Rest.v2.RestException(QuanoLix.AlfaError.REST_ERROR_ACCESS_DENIED);

      AlfaLicenseInfo lnfo = new AlfaLicenseInfo();
      lnfo.EnvID = req.EnvID;
      lnfo.SerialNumber = req.SN;
      CyriZa.Rest.RestModelSource ms = null;
      RestLcsResponse resp = new RestLcsResponse();
      try
      {
        ms = CreateModelSource(rp);
        AlfaLicenseManager lmngr = new AlfaLicenseManager(ms);
        lmngr.ActivateLicense(lnfo, AlfaCore.Licensing.ExecutionModes.Service);
        // The response takes ProductLicense from the same info object that was passed to the
        // activation.
        resp.Result = lnfo.ProductLicense;
        return ResponseOkResult(resp);
      }
      catch (Exception exc)
      {
        LogHelper.WriteError(LogSubjects.REST, @"REST call Exception: " + exc.Message);
        return ResponseErrorResult(exc);
      }
      finally
      {
        // The model source is cleared on both the success and the error path, after the result has
        // been built.
        if (ms != null) ms.Clear();
        ms = null;
      }
    }
    #endregion "actions"
  }
}
