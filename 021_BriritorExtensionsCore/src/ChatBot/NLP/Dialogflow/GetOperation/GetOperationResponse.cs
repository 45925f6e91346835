/*
 * Describes a Dialogflow long-running operation and reads it from JSON. OperationUnmarshaller
 * creates a new Operation per call and takes its id from the name, along with its done flag and
 * its error. It skips the response payload. Because Done defaults to false and Error to an empty
 * OperationError, a reply without those keys still yields a false Done and a non-null Error.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using System.Runtime.CompilerServices;
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.GetOperation
{
    public class Operation
    {
        public string Id { get; set; }

        /// <summary>
        /// Starts as false. It is nullable, so a null value read from the done key is stored as
        /// null.
        /// </summary>
        public bool? Done { get; set; } = false;

        public OperationError Error { get; set; } = new OperationError();
    }

    public class OperationError
    {
        /// <summary>
        /// Held as text, because UnmarshallError reads it with ReadAsString.
        /// </summary>
        public string Code { get; set; }

        public string Message { get; set; }
    }

    /*
        Sample callback parameters:

        {
          "name":"projects/my-project-id/operations/348de09e",
          "done":true,
          "response":{
             "@type":"type.googleapis.com/google.cloud.dialogflow.v2.PredictResponse",
             "model":"projects/my-project-id/models/rolemap-entity-extraction"
          }
        }
    */

    public class OperationUnmarshaller
    {
        /// <summary>
        /// Replaced by each Unmarshall call, so an Operation returned earlier is not changed by
        /// later calls.
        /// </summary>
        private Operation _response;
        private readonly string _projectId;

        public OperationUnmarshaller(string projectId)
        {
            _projectId = projectId;
        }

        public Operation Unmarshall(string json)
        {
            _response = new Operation();

            using (TextReader textReader = new StringReader(json))
            using (AlfaJsonReader reader = new AlfaJsonReader(textReader))
            {
                Unmarshall(reader);
            }

            return _response;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;
        
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    switch (key)
                    {
                        case "name":
                            _response.Id = GetOperationId(reader.ReadAsString());
                            break;

                        case "done":
                            _response.Done = reader.ReadAsBoolean();
                            break;

                        case "error":
                            UnmarshallError(reader);
                            break;

                        case "response":
                            // The response payload is skipped whole, so none of its nested
                            // properties reach the cases above.
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        private string GetOperationId(string operationName)
        {
            // With project p1, "projects/p1/operations/op7" becomes "op7". A name under another
            // project is returned whole.
            string validationPart = $"projects/{_projectId}/operations/";
        
            return operationName.Replace(validationPart, "");
        }

        private void UnmarshallError(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;

            // Reads until the error object closes at the depth where "error" was met. The details
            // value is skipped whole, and other names are passed over.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    switch (key)
                    {
                        case "code":
                            _response.Error.Code = reader.ReadAsString();
                            break;

                        case "message":
                            _response.Error.Message = reader.ReadAsString();
                            break;

                        case "details":
                            reader.Skip();
                            break;
                    }
                }
            }
        }
    }
}
