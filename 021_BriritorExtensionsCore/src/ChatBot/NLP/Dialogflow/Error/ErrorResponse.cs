/*
 * Holds a Dialogflow error reply and reads it from JSON. ErrorUnmarshaller starts a fresh
 * DialogflowError on each call and fills code, message and status wherever those names occur
 * before the outer object closes. Unmatched properties are not skipped, so reading continues
 * through their values. Code is nullable and stays null when the JSON has none.
 */
using QuanoLix;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.Error
{
    public class DialogflowError
    {
        public int? Code { get; set; }

        public string Message { get; set; }

        public string Status { get; set; }
    }

    public class ErrorUnmarshaller
    {
        private DialogflowError _response;

        public ErrorUnmarshaller()
        {
        }

        public DialogflowError Unmarshall(string json)
        {
            _response = new DialogflowError();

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

                    if (key.Equals("code"))
                    {
                        // The code is read as an integer here, unlike OperationError, which keeps
                        // its code as text.
                        _response.Code = reader.ReadAsInt32();
                    }
                    else if (key.Equals("message"))
                    {
                        _response.Message = reader.ReadAsString();
                    }
                    else if (key.Equals("status"))
                    {
                        _response.Status = reader.ReadAsString();
                    }
                }
            }
        }
    }
}
