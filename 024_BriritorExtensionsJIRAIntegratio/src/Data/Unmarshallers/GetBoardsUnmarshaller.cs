/*
 * Parses a file listing boards into GetBoardsResponse, keeping maxResults and one Board per object
 * in the "values" array, with id, name and type. Unmarshall replaces _response on each call and
 * opens the file. UnmarshallBoards walks the array and passes each object start to
 * UnmarshallBoard, which reads to the matching closing brace and appends the Board.
 */
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using System.IO;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
  public class GetBoardsUnmarshaller : IResponseUnmarshaller<GetBoardsResponse>
  {
    private GetBoardsResponse _response;

    public GetBoardsResponse Unmarshall(string filePath)
    {
      _response = new GetBoardsResponse();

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
            UnmarshallBoards(reader);
          }
        }
      }
    }

    private void UnmarshallBoards(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      // Items in values that are not objects are read past without creating a Board, and an empty
      // array adds nothing to Boards.
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
      {
        if (reader.IsObjectStart)
        {
          UnmarshallBoard(reader);
        }
      }

      return;
    }

    private void UnmarshallBoard(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      Board board = new Board();
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if (reader.IsProperty)
        {
          string currentProperty = reader.Value.ToString().ToLowerInvariant();
          // Names are lower-cased, so "Type" and "type" both match. Any other property, nested
          // objects included, is skipped whole, which keeps an inner id or name from overwriting
          // the board's own.
          switch (currentProperty)
          {
            case "id":
              board.Id = reader.ReadAsString();
              break;
            case "name":
              board.Name = reader.ReadAsString();
              break;
            case "type":
              board.Type = reader.ReadAsString();
              break;
            default:
              reader.Skip();
              break;
          }
        }
      }

      _response.Boards.Add(board);
    }
  }
}
