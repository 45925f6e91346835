using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
  /// <summary>
  /// A transition answers without data (or only with status text), so nothing is read from the
  /// file.
  /// </summary>
  public class TransitionIssueUnmarshaller : IResponseUnmarshaller<EmptyResponse>
  {
    public EmptyResponse Unmarshall(string filePath)
    {
      return new EmptyResponse();
    }
  }
}
