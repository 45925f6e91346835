/*
 * Parses a file listing one board's projects into GetBoardProjectsResponse, keeping maxResults and
 * one BoardProject per object in the "values" array. The board id does not come from the JSON. It
 * is given to the constructor and stamped on every BoardProject, so one instance serves one board.
 * Each Unmarshall call replaces _response, and the helpers append to it.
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
  public class GetBoardProjectsUnmarshaller : IResponseUnmarshaller<GetBoardProjectsResponse>
  {
    private GetBoardProjectsResponse _response;
    private string _boardId;

    public GetBoardProjectsUnmarshaller(string boardId)
    {
      _boardId = boardId;
    }

    public GetBoardProjectsResponse Unmarshall(string filePath)
    {
      _response = new GetBoardProjectsResponse();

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
          if (currentProperty.Equals("maxresults"))
          {
            // maxResults must be numeric for ReadAsInt32. Other top-level properties are walked
            // token by token by the loop without being stored.
            _response.MaxResults = reader.ReadAsInt32();
          }
          else if (currentProperty.Equals("values"))
          {
            UnmarshallBoardProjects(reader);
          }
        }
      }
    }

    private void UnmarshallBoardProjects(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
      {
        if (reader.IsObjectStart)
        {
          UnmarshallBoardProject(reader);
        }
      }

      return;
    }

    private void UnmarshallBoardProject(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      BoardProject boardProject = new BoardProject();
      boardProject.BoardId = _boardId;
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if (reader.IsProperty)
        {
          string currentProperty = reader.Value.ToString().ToLowerInvariant();
          // Only id is kept. Every other property, the two named cases included, goes to Skip so
          // its value is stepped over. As a result, ids inside nested values cannot reach this
          // switch and overwrite ProjectId.
          switch (currentProperty)
          {
            case "id":
              boardProject.ProjectId = reader.ReadAsString();
              break;
            case "avatarurls":
            case "projectcategory":
              reader.Skip();
              break;
            default:
              reader.Skip();
              break;
          }
        }
      }

      _response.BoardProjects.Add(boardProject);
    }
  }
}
