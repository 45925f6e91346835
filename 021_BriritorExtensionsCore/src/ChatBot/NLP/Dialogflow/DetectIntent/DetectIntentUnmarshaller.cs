/*
 * Turns a Dialogflow detectIntent JSON reply into a DetectIntentResponse. Unmarshall tags the
 * response with the provider and the raw JSON, then descends by key. The top level looks only for
 * queryResult, which yields the query text, reply text, confidence, intent and parameters. Each
 * reading method loops until the object that was open when it began closes at that depth. All
 * methods write into the one response object held by the instance. Repeated calls on one instance
 * therefore overwrite fields in that same object, and fields missing from a later reply keep their
 * earlier values.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Briritor.Extensions.Core.ChatBot.Common;
using Briritor.Extensions.Core.ChatBot.Common.Models;
using QuanoLix;

namespace Briritor.Extensions.Core.ChatBot.NLP.Dialogflow.DetectIntent
{
    public class DetectIntentUnmarshaller
    {
        private DetectIntentResponse _response;

        public DetectIntentUnmarshaller()
        {
            // The default constructor starts from an empty response owned by this instance.
            _response = new DetectIntentResponse();
        }

        /// <summary>
        /// Lets a caller supply a response to fill, so fields it already holds stay unless the JSON
        /// sets them. A SelectedReportNumber that is already set here blocks both report number
        /// keys.
        /// </summary>
        public DetectIntentUnmarshaller(DetectIntentResponse response)
        {
            _response = response;
        }

        public DetectIntentResponse Unmarshall(string json)
        {
            _response.NlpProvider = NlpProvider.Dialogflow;
            // The raw JSON is stored before parsing, so a response passed in by the caller already
            // holds it even if a later read throws.
            _response.RawResponse = json;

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

                    if (key.Equals("queryresult"))
                    {
                        UnmarshallResult(reader);
                    }
                }
            }
        }

        private void UnmarshallResult(AlfaJsonReader reader)
        {
            // Starts at the depth where the queryResult property was met, so the loop ends when
            // that object closes and control returns to the top-level scan.
            int targetDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    // Names are matched in lower case, so the JSON's camelCase queryText reaches
                    // the "querytext" case. Names with no case here are passed over without
                    // skipping their values.
                    switch (key)
                    {
                        case "querytext":
                            _response.QueryText = reader.ReadAsString();
                            break;

                        case "intent":
                            UnmarshallIntent(reader);
                            break;

                        case "parameters":
                            UnmarshallParameters(reader);
                            break;

                        case "outputcontexts":
                            // The whole outputContexts subtree is skipped, so any parameters or
                            // other names nested in it cannot reach the cases of this switch.
                            reader.Skip();
                            break;

                        case "fulfillmenttext":
                            _response.ResponseText = reader.ReadAsString();
                            break;

                        case "intentdetectionconfidence":
                            // The confidence is read as text and converted with the invariant
                            // culture, so a decimal point is read the same under any culture.
                            _response.Score = Convert.ToDouble(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }
        }

        private void UnmarshallIntent(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    if (key.Equals("displayname"))
                    {
                        // Enum.Parse is called with ignoreCase set, so a display name that differs
                        // only in case from an Intent member parses to that member. It throws when
                        // the name matches no member.
                        _response.Intent = GetIntentEnumFromString(reader.ReadAsString());
                    }
                }
            }
        }

        private void UnmarshallParameters(AlfaJsonReader reader)
        {
            int targetDepth = reader.Depth;

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != targetDepth))
            {
                if (reader.IsProperty)
                {
                    string key = reader.Value.ToString().ToLowerInvariant();

                    switch (key)
                    {
                        case "classorstereotypecaption":
                            _response.Parameters.ClassOrStereotypeCaption =
                                SanitizeParamValue(reader.ReadAsString());
                            break;
                        case "objectcaption":
                            _response.Parameters.ObjectCaption =
                                SanitizeParamValue(reader.ReadAsString());
                            break;
                        case "reportcaption":
                            _response.Parameters.ReportCaption =
                                SanitizeParamValue(reader.ReadAsString());
                            break;
                        case "subjectcaption":
                            _response.Parameters.SubjectCaption =
                                SanitizeParamValue(reader.ReadAsString());
                            break;
                        case "businessfunctioncaption":
                            _response.Parameters.BusinessFunctionCaption =
                                SanitizeParamValue(reader.ReadAsString());
                            break;
                        case "reportnumber":
                            // reportNumber and reportNumberOrdinal fill the same field, and only
                            // while it is null, so the first of them in the JSON wins. With
                            // reportNumber 2 before reportNumberOrdinal 3, the result is 2.
                            if (_response.Parameters.SelectedReportNumber == null)
                            {
                                _response.Parameters.SelectedReportNumber = reader.ReadAsInt32();
                            }
                            break;
                        case "reportnumberordinal":
                            if (_response.Parameters.SelectedReportNumber == null)
                            {
                                _response.Parameters.SelectedReportNumber = reader.ReadAsInt32();
                            }
                            break;
                        case "keywords":
                            string keyword = SanitizeParamValue(reader.ReadAsString());

                            // A keyword value that is empty or only spaces leaves Keywords as it
                            // was. Otherwise the cleaned string is passed to ExtractKeywords.
                            if (string.IsNullOrEmpty(keyword.Trim()))
                            {
                                break;
                            }

                            _response.Parameters.Keywords = Common.Utilities.ExtractKeywords(keyword);
                            break;
                        case "navigationaspect":
                            _response.Parameters.NavigationAspect =
                                SanitizeParamValue(reader.ReadAsString());
                            break;

                        case "editaspect":
                            _response.Parameters.EditAspect =
                                SanitizeParamValue(reader.ReadAsString());
                            break;

                        case "diagramcaption":
                            _response.Parameters.DiagramCaption =
                                SanitizeParamValue(reader.ReadAsString());
                            break;

                        case "diagramdefcaption":
                            _response.Parameters.DiagramDefCaption =
                                SanitizeParamValue(reader.ReadAsString());
                            break;

                        case "workflowcaption":
                            _response.Parameters.WorkflowTemplateCaption =
                                SanitizeParamValue(reader.ReadAsString());
                            break;
                    }
                }
            }
        }

        private Intent GetIntentEnumFromString(string aStr)
        {
            return (Intent)Enum.Parse(typeof(Intent), aStr, true);
        }

        /// <summary>
        /// Removes every double quote, so a value read as "\"Sales report\"" becomes Sales report.
        /// </summary>
        private string SanitizeParamValue(string paramValue)
        {
            return paramValue.Replace("\"", "");
        }
    }
}
