/*
 * Parses a file listing a board's sprints into GetBoardSprintsResponse. Each object in the
 * "values" array yields both a Sprint and a BoardSprint that links that sprint to the board id
 * given to the constructor. The two are appended together at the end of each element, so their
 * positions in Sprints and BoardSprints line up. maxResults is kept as an integer, and other
 * top-level properties are walked past.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
  public class GetBoardSprintsUnmarshaller : IResponseUnmarshaller<GetBoardSprintsResponse>
  {
    private GetBoardSprintsResponse _response;
    private string _boardId;

    public GetBoardSprintsUnmarshaller(string boardId)
    {
      _boardId = boardId;
    }

    public GetBoardSprintsResponse Unmarshall(string filePath)
    {
      _response = new GetBoardSprintsResponse();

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
            _response.MaxResults = reader.ReadAsInt32();
          }
          else if (currentProperty.Equals("values"))
          {
            UnmarshallSprintsAndBoardSprints(reader);
          }
        }
      }
    }

    private void UnmarshallSprintsAndBoardSprints(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
      {
        if (reader.IsObjectStart)
        {
          UnmarshallSprintAndBoardSprint(reader);
        }
      }

      return;
    }

    private void UnmarshallSprintAndBoardSprint(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      Sprint sprint = new Sprint();
      BoardSprint boardSprint = new BoardSprint();
      boardSprint.BoardId = _boardId;
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if (reader.IsProperty)
        {
          string currentProperty = reader.Value.ToString().ToLowerInvariant();
          switch (currentProperty)
          {
            // The id is copied into the BoardSprint at once. A sprint object with no id leaves
            // SprintId unset, yet both entries are still added.
            case "id":
              sprint.Id = reader.ReadAsString();
              boardSprint.SprintId = sprint.Id;
              break;
            case "state":
              sprint.State = reader.ReadAsString();
              break;
            case "name":
              sprint.Name = reader.ReadAsString();
              break;
            // Dates are stored as the raw strings from ReadAsString; no parsing or time-zone
            // conversion happens here.
            case "startdate":
              sprint.StartDate = reader.ReadAsString();
              break;
            case "enddate":
              sprint.EndDate = reader.ReadAsString();
              break;
            case "completedate":
              sprint.CompleteDate = reader.ReadAsString();
              break;
            case "originboardid":
              sprint.OriginBoardId = reader.ReadAsString();
              break;
            // Any property not listed is stepped over with Skip, so nothing inside its value is
            // checked against the names above.
            default:
              reader.Skip();
              break;
          }
        }
      }

      // Both adds run only after the closing brace is reached. An exception while reading an
      // element leaves both lists without an entry for it.
      _response.Sprints.Add(sprint);
      _response.BoardSprints.Add(boardSprint);
    }
  }
}
