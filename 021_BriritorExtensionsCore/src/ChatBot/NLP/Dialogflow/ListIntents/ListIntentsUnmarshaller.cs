/*
 * Reads a Dialogflow list of intents into NlpIntent objects that carry only an id and a display
 * name. Unmarshall looks for the top-level intents array, and UnmarshallIntents passes each object
 * in it to UnmarshallIntent. That method reads until its object closes at its starting depth, then
 * adds one intent. Names are compared in lower case, and the messages, parameters and training
 * phrase subtrees are skipped whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.ListIntents
{
    public class ListIntentsUnmarshaller
    {
        /// <summary>
        /// Replaced with a new list at the start of each Unmarshall call, so each call returns only
        /// the intents from its own JSON.
        /// </summary>
        private List<NlpIntent> _intents;
        

        private readonly string _projectId;

        public ListIntentsUnmarshaller(string projectId)
        {
            _projectId = projectId;
        }

        /*
         {
  "intents": [
    {
      "name": "projects/my-project-id/agent/intents/57f633a9-f4db-4dbd-95a1-fb1c7f0ade4b",
      "displayName": "Default Welcome Intent",
      "trainingPhrases": [
        {
          "name": "a6a2a9ce-8fee-41f6-ab27-c04f418f02a8",
          "parts": [
            {
              "text": "hi"
            }
          ],
          "timesAddedCount": 1,
          "type": "EXAMPLE"
        },
        {
          "name": "695274dc-176c-448f-ab28-60e91d0d13c2",
          "parts": [
            {
              "text": "hello"
            }
          ],
          "timesAddedCount": 1,
          "type": "EXAMPLE"
        }
      ],
      "messages": [
        {
          "text": {
            "text": [
              "Hi! How are you doing?"
            ]
          }
        }
      ],
      "priority": 500000
    },
    {
      "name": "projects/my-project-id/agent/intents/d71db874-b89b-4b7d-943b-eafd4d48a3d2",
      "displayName": "Default Fallback Intent",
      "messages": [
        {
          "text": {
            "text": [
              "Sorry, I didn't quite get that."
            ]
          }
        }
      ],
      "mlDisabled": true,
      "priority": 500000,
      "isFallback": true
    }
  ]
}
         */

        public List<NlpIntent> Unmarshall(string json)
        {
            // For the sample above, on an instance whose project id is my-project-id, this returns
            // two intents, named Default Welcome Intent and Default Fallback Intent. Their ids are
            // the text after the agent/intents/ prefix.
            _intents = new List<NlpIntent>();
            using (TextReader textReader = new StringReader(json))
            using (AlfaJsonReader reader = new AlfaJsonReader(textReader))
            {
                Unmarshall(reader);
            }

            return _intents;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    if (key.Equals("intents"))
                    {
                        UnmarshallIntents(reader);
                    }
                }
            }
        }

        private void UnmarshallIntents(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;

            // Stops at the array end at the depth where the intents property was met. Only object
            // starts at that level begin a new intent.
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != targetDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallIntent(reader);
                }
            }
        }

        private void UnmarshallIntent(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;

            NlpIntent intent = new NlpIntent();

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    switch (key)
                    {
                        case "name":
                            intent.Id = GetIntentId(reader.ReadAsString());
                            break;

                        case "displayname":
                            intent.Name = reader.ReadAsString();
                            break;

                        case "messages":
                        case "parameters":
                        case "trainingphrases":
                            // Skipping these subtrees stops their inner name properties, such as
                            // each training phrase's own name, from overwriting the intent's id.
                            reader.Skip();
                            break;
                    }
                }
            }

            // The intent is added even when name or displayName is missing. Unlisted keys such as
            // priority or isFallback are passed over without being read.
            _intents.Add(intent);
        }

        private string GetIntentId(string intentName)
        {
            string validationPart = $"projects/{_projectId}/agent/intents/";

            // With project p1, "projects/p1/agent/intents/abc" gives "abc". A name under another
            // project id is returned unchanged.
            return intentName.Replace(validationPart, "");
        }
    }
}
