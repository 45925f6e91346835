/*
 * Reads a search-results JSON file into a BulkCreateSearchIssueResponse, keeping the page size,
 * each issue's id and key, and the value of one configured field per issue. The public Unmarshall
 * resets the shared _response, opens the file, and hands the reader down a chain of private
 * methods: root object, then the "issues" value, then each issue, then its "fields" object. Each
 * level records the reader depth where it starts and stops at the matching object end, leaving the
 * reader positioned for its caller.
 */
using System.IO;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class BulkCreateSearchIssuesUnmarshaller : IResponseUnmarshaller<BulkCreateSearchIssueResponse>, IUnmarshaller<string, BulkCreateSearchIssueResponse>
    {
        /// <summary>
        /// Replaced at every public Unmarshall call; the private methods only fill it, so they
        /// depend on that call having created it first.
        /// </summary>
        private BulkCreateSearchIssueResponse _response;
        /// <summary>
        /// Compared with lowercased property names, so only a lowercase id can ever match.
        /// </summary>
        private string _jiraFieldId;

        public BulkCreateSearchIssuesUnmarshaller(string jiraFieldId)
        {
            _jiraFieldId = jiraFieldId;
        }
        public BulkCreateSearchIssueResponse Unmarshall(string filePath)
        {
            _response = new BulkCreateSearchIssueResponse();
            using (var streamReader = new StreamReader(filePath))
            using (var reader = new AlfaJsonReader(streamReader))
            {
                Unmarshall(reader);
            }
            
            return _response;
        }

        /// <summary>
        /// Walks the root object, reacting only to the maxresults and issues properties, in any
        /// letter case; all other properties are read past without being kept.
        /// </summary>
        private void Unmarshall(AlfaJsonReader reader)
        {
            var parentDepth = reader.Depth;

            // The loop stops at the object end at the starting depth; nested objects end at
            // greater depths and so do not stop it.
            while (reader.Read() && !(reader.IsObjectEnd && (reader.Depth == parentDepth)))
            {
                if (reader.IsProperty)
                {
                    var propertyName = reader.Value.ToString().ToLowerInvariant();
                    if (propertyName.Equals("maxresults"))
                    {
                        _response.MaxResults = reader.ReadAsInt32();
                    }
                    else if (propertyName.Equals("issues"))
                    {
                        UnmarshallIssues(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Entered with the reader on the "issues" property name; accepts either an array of issue
        /// objects or a single issue object.
        /// </summary>
        private void UnmarshallIssues(AlfaJsonReader reader)
        {
            var parentDepth = reader.Depth;
            // Moves from the property name onto its value, the array or object start.
            reader.Read();
            if (reader.IsArrayStart)
            {
                // Non-object array elements are read past without producing issues.
                while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == parentDepth))
                {
                    if (reader.IsObjectStart)
                    {
                        UnmarshallIssue(reader);
                    }
                }
            }
            else if (reader.IsObjectStart)
            {
                UnmarshallIssue(reader);
            }
        }

        private void UnmarshallIssue(AlfaJsonReader reader)
        {
            var parentDepth = reader.Depth;

            var bulkCreateIssue = new BulkCreateIssue();
            // Properties are read in document order, so Key is only set here if "key" comes before
            // "fields".
            while (reader.Read() && !(reader.IsObjectEnd && (reader.Depth == parentDepth)))
            {
                if (reader.IsProperty)
                {
                    var propName = reader.Value.ToString().ToLowerInvariant();
                    switch (propName)
                    {
                        case "id":
                            bulkCreateIssue.Id = reader.ReadAsString();
                            break;
                        case "key":
                            bulkCreateIssue.Key = reader.ReadAsString();
                            break;
                        case "fields":
                            try
                            {
                                UnmarshallFields(reader, bulkCreateIssue);
                            }
                            catch (Newtonsoft.Json.JsonReaderException)
                            {
                                // The message is formatted with whatever Key holds at that moment,
                                // which is null when "fields" precedes "key".
                                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.GenericJsonParsingError), bulkCreateIssue.Key));
                            }
                            break;
                    }
                }
            }
            // Added even when none of id, key or fields was present, so every issue object yields
            // one entry.
            _response.BulkCreateIssues.Add(bulkCreateIssue);
        }

        private void UnmarshallFields(AlfaJsonReader reader, BulkCreateIssue issue)
        {
            var parentDepth = reader.Depth;

            while (reader.Read() && !(reader.IsObjectEnd && (reader.Depth == parentDepth)))
            {
                if (reader.IsProperty)
                {
                    var propName = reader.Value.ToString().ToLowerInvariant();

                    // Only the configured field is stored; with duplicates, the last value read
                    // wins.
                    if (propName.Equals(_jiraFieldId))
                    {
                        issue.AlfaId = reader.ReadAsString();
                    }
                }
            }
        }
    }
}
