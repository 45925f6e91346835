/*
 * Parses a bulk-create result file into a CreateIssuesBulkResponse. The "issues" array becomes
 * Issue entries holding id and key, and the "errors" array becomes BulkIssueError entries with
 * status, failed element number and messages. Each helper records the reader's depth on entry and
 * reads until the closing token at that same depth. Control therefore goes down one nesting level
 * per call and comes back with the reader on that closing token. Every helper appends into the
 * _response field, which the public Unmarshall replaces on each call.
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
  public class CreateIssuesBulkUnmarshaller : IResponseUnmarshaller<CreateIssuesBulkResponse>
  {
    private CreateIssuesBulkResponse _response;
    public CreateIssuesBulkResponse Unmarshall(string filePath)
    {
      _response = new CreateIssuesBulkResponse();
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
          if (currentProperty.Equals("issues"))
          {
            UnmarshallCreatedIssues(reader);
          }

          if (currentProperty.Equals("errors"))
          {
            UnmarshallIssueErrors(reader);
          }
        }
      }
    }

    private void UnmarshallCreatedIssues(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      // Only object starts are acted on here. Each element object is consumed entirely by
      // UnmarshallCreatedIssue before the next Read, so its inner tokens never reach this loop.
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
      {
        if (reader.IsObjectStart)
        {
          UnmarshallCreatedIssue(reader);
        }
      }
    }

    private void UnmarshallCreatedIssue(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      Issue createdIssue = new Issue();
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if (reader.IsProperty)
        {
          string currentProperty = reader.Value.ToString().ToLowerInvariant();
          if (currentProperty.Equals("id"))
          {
            createdIssue.Id = reader.ReadAsString();
          }

          if (currentProperty.Equals("key"))
          {
            createdIssue.Key = reader.ReadAsString();
          }
        }
      }

      // The issue is appended once its closing brace is reached. An element with neither id nor
      // key still adds an Issue with both left unset.
      _response.Issues.Add(createdIssue);
    }

    private void UnmarshallIssueErrors(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
      {
        if (reader.IsObjectStart)
        {
          UnmarshallIssueError(reader);
        }
      }
    }

    private void UnmarshallIssueError(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      BulkIssueError bulkIssueError = new BulkIssueError();
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if (reader.IsProperty)
        {
          string currentProperty = reader.Value.ToString().ToLowerInvariant();
          if (currentProperty.Equals("status"))
          {
            // status and failedElementNumber are read with ReadAsInt32, so each expects a numeric
            // token.
            bulkIssueError.Status = reader.ReadAsInt32();
          }
          else if (currentProperty.Equals("errormessages"))
          {
            // Strings from errorMessages and values from the element's errors object both go into
            // the same ElementErrors list, in document order.
            UnmarshallErrorMessages(reader, bulkIssueError);
          }
          else if (currentProperty.Equals("errors"))
          {
            // An element's "errors" is one object of field-keyed messages, not an array.
            UnmarshallError(reader, bulkIssueError);
          }
          else if (currentProperty.Equals("failedelementnumber"))
          {
            bulkIssueError.FailedElementNumber = reader.ReadAsInt32();
          }
        }
      }

      _response.Errors.Add(bulkIssueError);
    }

    private void UnmarshallErrorMessages(AlfaJsonReader reader, BulkIssueError bulkIssueError)
    {
      int originalDepth = reader.Depth;
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
      {
        // Only string tokens are collected. Other token types in the array are read past without
        // being stored.
        if (reader.TokenType == JsonToken.String)
        {
          bulkIssueError.ElementErrors.Add(reader.Value.ToString());
        }
      }
    }

    private void UnmarshallErrors(AlfaJsonReader reader, BulkIssueError bulkIssueError)
    {
      int originalDepth = reader.Depth;
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
      {
        if (reader.IsObjectStart)
        {
          UnmarshallError(reader, bulkIssueError);
        }
      }
    }

    private void UnmarshallError(AlfaJsonReader reader, BulkIssueError bulkIssueError)
    {
      int originalDepth = reader.Depth;
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if (reader.IsProperty)
        {
          // Only each property's value is stored; the property name is dropped. ReadAsString moves
          // onto the value, so the next Read reaches the following property.
          bulkIssueError.ElementErrors.Add(reader.ReadAsString());
        }
      }
    }

  }
}
