/*
 * Turns a JSON error body held in a string into an ErrorResponse whose Errors list collects the
 * messages found. The top-level loop sends "errorMessages" to a reader of string items. It sends
 * "errors" to a loop that waits for an array end at its own depth and passes each object it meets
 * to UnmarshallError, which adds each property's value. All helpers append to the _response field
 * created by the public Unmarshall.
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
  public class ErrorResponseUnmarshaller : IResponseUnmarshaller<ErrorResponse>
  {
    private ErrorResponse _response;
    public ErrorResponse Unmarshall(string json)
    {
      _response = new ErrorResponse();
      // The parameter is parsed as JSON text through a StringReader, unlike the sibling
      // unmarshallers, which open a file path.
      using (StringReader reader = new StringReader(json))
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
          if (currentProperty.Equals("errormessages"))
          {
            UnmarshallErrorMessages(reader);
          }
          else if(currentProperty.Equals("errors"))
          {
            UnmarshallErrors(reader);
          }
        }
      }
    }

    private void UnmarshallErrorMessages(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
      {
        if (reader.TokenType == JsonToken.String)
        {
          _response.Errors.Add(reader.Value.ToString());
        }
      }
    }

    private void UnmarshallErrors(AlfaJsonReader reader)
    {
      int originalDepth = reader.Depth;
      while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
      {
        if (reader.IsObjectStart)
        {
          UnmarshallError(reader);
        }
      }
    }

    private void UnmarshallError(AlfaJsonReader reader)
    {      
      int originalDepth = reader.Depth;
      while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
      {
        if(reader.IsProperty)
        {
          // Property names are discarded and only values are added. They follow any messages
          // already added from errorMessages.
          _response.Errors.Add(reader.ReadAsString());
        }
      }
    }

    
  }
}
