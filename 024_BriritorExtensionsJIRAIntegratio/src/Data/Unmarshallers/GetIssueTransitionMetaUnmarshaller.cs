/*
 * Streams an issue transitions JSON file into
 * GetIssueTransitionMetaResponse.TransitionMeta.Transitions. The top-level transitions array is
 * walked, and each object becomes a Transition holding its id, its name, the name of its nested to
 * object as the target, and a field-metadata list built by the shared JiraIssueMetaUnmarshaller
 * with FieldMetaType.Transition. _response is replaced at the start of each file-level call. Each
 * transition is appended after its closing token.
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
    public class GetIssueTransitionMetaUnmarshaller : IResponseUnmarshaller<GetIssueTransitionMetaResponse>, IUnmarshaller<string, GetIssueTransitionMetaResponse>
    {
        private GetIssueTransitionMetaResponse _response;

        private JiraIssueMetaUnmarshaller _issueMetaUnmarshaller = new JiraIssueMetaUnmarshaller();

        public GetIssueTransitionMetaUnmarshaller()
        {
        }

        public GetIssueTransitionMetaResponse Unmarshall(string filePath)
        {
            _response = new GetIssueTransitionMetaResponse();

            using (StreamReader streamReader = new StreamReader(filePath))
            using (AlfaJsonReader alfaJsonReader = new AlfaJsonReader(streamReader))
                Unmarshall(alfaJsonReader);

            return _response;
        }

        void Unmarshall(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    string responseProperty = reader.Value.ToString().ToLowerInvariant();
                    if (responseProperty.Equals("transitions"))
                    {
                        UnmarshallTransitions(reader);
                    }
                }
            }
        }

        void UnmarshallTransitions(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;
            // Steps from the transitions property name onto its value, and only an array value is
            // read further.
            reader.Read();

            if (reader.IsArrayStart)
            {
                while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != initialDepth))
                {
                    if (reader.IsObjectStart)
                    {
                        UnmarshallTransition(reader);
                    }
                }
            }
        }

        void UnmarshallTransition(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;
            var transition = new Transition();

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "id":
                            transition.Id = reader.ReadAsString();
                            continue;

                        case "name":
                            transition.Name = reader.ReadAsString();
                            continue;

                        case "to":
                            // UnmarshallToState writes straight into the transition passed in, and
                            // this loop then continues with the next property of the same
                            // transition.
                            UnmarshallToState(reader, transition);
                            continue;

                        case "fields":

                            // The helper receives the reader on the fields property and advances
                            // it itself, and the loop resumes from where it leaves the reader.
                            var fieldsMeta = _issueMetaUnmarshaller.UnmarshallFieldsMeta(reader, FieldMetaType.Transition);
                            transition.FieldsMeta = fieldsMeta;

                            continue;

                        default:
                            reader.Skip();
                            continue;
                    }
                }
            }
            // A transition with none of these properties is still added, with its members unset.
            _response.TransitionMeta.Transitions.Add(transition);
        }

        void UnmarshallToState(AlfaJsonReader reader, Transition transition)
        {
            int initialDepth = reader.Depth;
            // Only the to object's name is kept, and it becomes transition.To; every other
            // property of that object is skipped.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "name":
                            // statusCategory is skipped as a whole, so its inner name cannot
                            // overwrite the value taken here.
                            transition.To = reader.ReadAsString();
                            continue;

                        case "statuscategory":
                            reader.Skip();
                            continue;

                        default:
                            reader.Skip();
                            continue;
                    }
                }
            }
        }
    }
}
