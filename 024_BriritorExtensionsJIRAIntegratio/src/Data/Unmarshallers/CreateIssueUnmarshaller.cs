/*
 * Reads a JSON file describing a created issue and copies its "id" and "key" into the Issue of a
 * new CreateIssueResponse. The public Unmarshall sets _response, opens the file and the
 * AlfaJsonReader, and hands the reader to the private loop that fills it.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
  public class CreateIssueUnmarshaller : IResponseUnmarshaller<CreateIssueResponse>
  {
    private CreateIssueResponse _response;

    public CreateIssueResponse Unmarshall(string filePath)
    {
      _response = new CreateIssueResponse();
      using (StreamReader reader = new StreamReader(filePath))
      {
        using (AlfaJsonReader jsonReader = new AlfaJsonReader(reader))
        {
          Unmarshall(jsonReader);
        }
      }

      return _response;
    }

    private void Unmarshall(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      // Matching ignores depth. An "id" or "key" inside a nested object is also read and
      // overwrites the earlier value, because the loop visits every token until the closing brace
      // at the entry depth.
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if (reader.IsProperty)
        {
          string currentProperty = reader.Value.ToString().ToLowerInvariant();
          if (currentProperty.Equals("id"))
          {
            _response.Issue.Id = reader.ReadAsString();
          }

          if (currentProperty.Equals("key"))
          {
            _response.Issue.Key = reader.ReadAsString();
          }
        }
      }

    }
  }
}
