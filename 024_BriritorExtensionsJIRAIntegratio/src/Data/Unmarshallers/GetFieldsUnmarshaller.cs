/*
 * Parses a file whose root is a JSON array of field definitions into GetFieldsResponse, one
 * JiraIssueField per element. UnmarshallField reads id and name and passes the nested "schema"
 * object to UnmarshallSchema. That method fills Type, ArrayItem and CustomType on the same field
 * before the field is appended.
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
  public class GetFieldsUnmarshaller : IResponseUnmarshaller<GetFieldsResponse>
  {
    private GetFieldsResponse _response;

    public GetFieldsResponse Unmarshall(string filePath)
    {
      _response = new GetFieldsResponse();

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
      // Unlike the other unmarshallers, the root loop ends on an array end at the starting depth,
      // because the body is read as a bare array rather than an object.
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
      {
        if (reader.IsObjectStart)
        {
          UnmarshallField(reader);
        }
      }

      return;
    }

    private void UnmarshallField(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      JiraIssueField field = new JiraIssueField();
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if (reader.IsProperty)
        {
          string currentProperty = reader.Value.ToString().ToLowerInvariant();
          switch (currentProperty)
          {
            case "id":
              field.Id = reader.ReadAsString();
              break;
            case "name":
              field.Name = reader.ReadAsString();
              break;
            case "clausenames":
              reader.Skip();
              break;
            // schema is parsed here rather than skipped. UnmarshallSchema consumes it up to its
            // closing brace, leaving the reader where this loop can go on to the next property.
            case "schema":
              UnmarshallSchema(reader, field);
              break;
            default:
              reader.Skip();
              break;
          }
        }
      }

      _response.Fields.Add(field);
    }

    private void UnmarshallSchema(AlfaJsonReader reader, JiraIssueField field)
    {
      int originalDepth = reader.Depth;
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if (reader.IsProperty)
        {
          string currentProperty = reader.Value.ToString().ToLowerInvariant();
          switch (currentProperty)
          {
            case "type":
              field.Type = reader.ReadAsString();
              break;
            case "items":
              // items is read as a string, so ArrayItem holds that value. A schema without items
              // leaves ArrayItem unset.
              field.ArrayItem = reader.ReadAsString();
              break;
            case "custom":
              field.CustomType = reader.ReadAsString();
              break;
            default:
              reader.Skip();
              break;
          }
        }
      }

    }
  }
}
