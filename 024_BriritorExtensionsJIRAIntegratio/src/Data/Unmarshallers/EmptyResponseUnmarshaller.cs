/*
 * Returns a new EmptyResponse on each call without opening or reading filePath, so the path need
 * not exist.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using Newtonsoft.Json;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
  public class EmptyResponseUnmarshaller : IResponseUnmarshaller<EmptyResponse>
  {
    public EmptyResponse Unmarshall(string filePath)
    {
      return new EmptyResponse();
    }
  }
}
