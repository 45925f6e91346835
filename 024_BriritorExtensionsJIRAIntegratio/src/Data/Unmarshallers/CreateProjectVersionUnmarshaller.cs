/*
 * Reads the JSON file returned for a new project version and keeps only its "id", stored as
 * VersionId on a new CreateProjectVersionResponse. Every other token is read past until the
 * closing brace at the starting depth.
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
  public class CreateProjectVersionUnmarshaller : IResponseUnmarshaller<CreateProjectVersionResponse>
  {
    private CreateProjectVersionResponse _response;
    public CreateProjectVersionResponse Unmarshall(string filePath)
    {
      _response = new CreateProjectVersionResponse();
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
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if (reader.IsProperty)
        {
          string currentProperty = reader.Value.ToString().ToLowerInvariant();
          // A file without an id property leaves VersionId at its default. A nested id would
          // overwrite an earlier one, because matching ignores depth.
          if (currentProperty.Equals("id"))
          {
            _response.VersionId = reader.ReadAsString();
          }
        }
      }

    }
  }
}
