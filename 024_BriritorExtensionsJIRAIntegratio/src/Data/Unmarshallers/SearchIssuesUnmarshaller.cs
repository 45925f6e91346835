/*
 * Reads a Jira issue-search result from a JSON file into a SearchIssuesResponse by streaming
 * tokens one at a time. The public Unmarshall creates the response in _response. Control then
 * descends from the top-level properties to the issues array, to each issue, to its fields object,
 * and finally to one helper per known field. Each helper either sets properties on the current
 * Issue or appends records to the lists of that shared response: issues, custom fields, sprints,
 * versions, links, components and errors. Every helper starts on a property name or an object
 * start, remembers the reader depth, and reads until the matching end token at that depth, so the
 * caller's loop can go on from there. Custom fields are decoded only when their property name is
 * in the dictionary given to the constructor, using its declared type; values of an unexpected
 * shape go into the response's error map instead of failing, while JSON read errors are rethrown
 * as IntegrationException with the issue key.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuanoLix;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration.Exceptions;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    /// <summary>
    /// An instance keeps per-call state in _response, so each public Unmarshall call starts a fresh
    /// response and hands it back. The custom-field definitions given at construction stay the same
    /// for every call on the instance.
    /// </summary>
    public class SearchIssuesUnmarshaller : IResponseUnmarshaller<SearchIssuesResponse>, IUnmarshaller<string, SearchIssuesResponse>
    {
        /// <summary>
        /// Created anew by each public Unmarshall call and filled in by every private helper; it is
        /// null until the first call. The response returned by an earlier call is a separate object
        /// and is not touched again.
        /// </summary>
        SearchIssuesResponse _response = null;
        /// <summary>
        /// Custom-field definitions, keyed by the property name exactly as it appears in the JSON.
        /// A property is decoded only if its name is found here, and the definition's Type,
        /// ArrayItem and CustomType decide how its value is read.
        /// </summary>
        IDictionary<string, JiraIssueField> _customFields;

        /// <summary>
        /// Positions in the comma-split sprint string that GetSprint reads. Position 1 is never
        /// read. The start, end and complete positions are moved by the shift GetSprint computes
        /// when the name itself contains commas.
        /// </summary>
        const int SPRINT_ID_SPLIT = 0;
        const int SPRINT_STATE_SPLIT = 2;
        const int SPRINT_NAME_SPLIT = 3;
        const int SPRINT_STARTDATE_SPLIT = 4;
        const int SPRINT_ENDDATE_SPLIT = 5;
        const int SPRINT_COMPLETEDATE_SPLIT = 6;

        /// <summary>
        /// The reference is stored as given, so later changes the caller makes to the dictionary
        /// are seen by later Unmarshall calls.
        /// </summary>
        public SearchIssuesUnmarshaller(IDictionary<string, JiraIssueField> customFields)
        {
            _customFields = customFields;
        }

        /// <summary>
        /// filePath names a file holding the search response JSON. StreamReader opens the file, so
        /// a missing file throws before any parsing starts. The using blocks dispose both readers
        /// even when parsing throws; in that case nothing is returned and the partial result stays
        /// only in _response.
        /// </summary>
        public SearchIssuesResponse Unmarshall(String filePath)
        {
            _response = new SearchIssuesResponse();
            using (var stream = new StreamReader(filePath))
            using (var jsonReader = new AlfaJsonReader(stream))
            {
                Unmarshall(jsonReader);
            }

            return _response;
        }

        /// <summary>
        /// Walks the root object. packageDepth is the depth before the first token is read, and the
        /// loop stops at the object end reported at that same depth, which is the root's closing
        /// brace. Property names are lower-cased, so "maxResults" and "MAXRESULTS" both match. Only
        /// maxResults and issues are acted on; the tokens of any other property are read through
        /// one by one and ignored.
        /// </summary>
        private void Unmarshall(AlfaJsonReader reader)
        {
            var packageDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == packageDepth)
                    break;

                if (reader.IsProperty)
                {
                    var str = reader.Value.ToString().ToLowerInvariant();
                    if(str.Equals("maxresults"))
                    {
                        _response.MaxResults = reader.ReadAsInt32();
                    }
                    else if(str.Equals("issues"))
                    {
                        // UnmarshallIssues consumes the whole issues value, so this loop resumes
                        // with the property after it.
                        UnmarshallIssues(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Called with the reader on the "issues" property name. It accepts either an array of
        /// issue objects or a single issue object. For any other value, such as null, only that one
        /// token is read and no issue is added. Example: "issues": [] reads the array start, then
        /// meets the array end at arrayDepth and adds nothing.
        /// </summary>
        private void UnmarshallIssues(AlfaJsonReader reader)
        {
            var arrayDepth = reader.Depth;
            // Moves from the property name onto the value so its kind can be tested.
            reader.Read();

            if(reader.IsArrayStart)
            {
                while(reader.Read())
                {
                    // The end has to be at the depth of the property name, because that is the
                    // depth reported for the closing bracket of this array. A bracket that belongs
                    // to a nested array does not end the list.
                    if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                        break;

                    if (reader.IsObjectStart)
                    {
                        UnmarshallIssue(reader);
                    }
                }
            }
            else if(reader.IsObjectStart)
            {
                UnmarshallIssue(reader);
            }
        }

        /// <summary>
        /// Called with the reader on an issue's object start. It fills one Issue and then appends
        /// it to the response. Child records such as custom fields, versions, links and sprint
        /// links copy issue.Id at the moment they are created inside "fields", so they carry the id
        /// only when "id" comes before "fields" in the object. In the same way, the error message
        /// built here uses whatever key has been read so far.
        /// </summary>
        private void UnmarshallIssue(AlfaJsonReader reader)
        {
            var objectDepth = reader.Depth;
            var issue = new Issue();

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {

                    // The key is lower-cased so that matching ignores case; the original name is
                    // not needed at this level.
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "id":
                            issue.Id = reader.ReadAsString();
                            break;
                        case "key":
                            issue.Key = reader.ReadAsString();
                            break;
                        case "fields":
                            // A JsonReaderException raised anywhere inside the fields, and not
                            // already converted by a deeper handler, becomes an
                            // IntegrationException naming the issue key. IntegrationExceptions
                            // raised inside pass through unchanged.
                            try
                            {
                                UnmarshallFields(reader, issue);
                            }
                            catch(JsonReaderException)
                            {
                                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.GenericJsonParsingError), issue.Key));
                            }
                            break;
                        // Expansion sections, and through the default case any unknown property,
                        // are passed over with Skip so the loop continues with the next property
                        // of the issue.
                        case "operations":
                            reader.Skip();
                            break;
                        case "versionedrepresentations":
                            reader.Skip();
                            break;
                        case "editmeta":
                            reader.Skip();
                            break;
                        case "changelog":
                            reader.Skip();
                            break;
                        case "renderedfields":
                            reader.Skip();
                            break;
                        case "properties":
                            reader.Skip();
                            break;
                        case "names":
                            reader.Skip();
                            break;
                        case "schema":
                            reader.Skip();
                            break;
                        case "transitions":
                            reader.Skip();
                            break;
                        case "fieldstoinclude":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }

            // The issue is added only after its object end is reached. If a conversion throws
            // first, the issue is not added, but records already appended for it, such as custom
            // fields, stay in the response.
            _response.Issues.Add(issue);
        }

        /// <summary>
        /// Called on the "fields" property name. objectDepth is the depth of that name, which is
        /// also the depth of the fields object's closing brace. Any property whose lower-cased name
        /// contains "customfield" goes to UnmarshallCustomField before the switch, so such a name
        /// never reaches the standard cases.
        /// </summary>
        private void UnmarshallFields(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {

                    var key = reader.Value.ToString().ToLowerInvariant();

                    if (key.Contains("customfield"))
                    {
                        UnmarshallCustomField(reader, issue);
                        // continue bypasses the switch; its default Skip would otherwise step over
                        // the property after the one the custom-field handler has just consumed.
                        continue;
                    }

                    switch (key)
                    {
                        // A parent, resolution, priority, assignee, creator or reporter given as
                        // null leaves the matching issue properties unset, because those helpers
                        // check for null first.
                        case "parent":
                            UnmarshallParent(reader, issue);
                            break;
                        case "subtasks":
                            reader.Skip();
                            break;
                        case "issuetype":
                            UnmarshallType(reader, issue);
                            break;
                        // Time values go through ReadAsLong into nullable longs, so a JSON null
                        // leaves the property null instead of zero. Example: "timespent": 7200
                        // stores 7200.
                        case "timespent":
                            issue.Timespent = ReadAsLong(reader);
                            break;
                        case "aggregatetimespent":
                            issue.AggregateTimespent = ReadAsLong(reader);
                            break;
                        case "timeestimate":
                            // The key timeestimate fills RemainingEstimate, and
                            // aggregatetimeestimate further down fills AggregateRemainingEstimate.
                            issue.RemainingEstimate = ReadAsLong(reader);
                            break;
                        case "aggregatetimeoriginalestimate":
                            issue.AggregateOriginalEstimate = ReadAsLong(reader);
                            break;
                        case "timeoriginalestimate":
                            issue.OriginalEstimate = ReadAsLong(reader);
                            break;
                        case "aggregatetimeestimate":
                            issue.AggregateRemainingEstimate = ReadAsLong(reader);
                            break;
                        case "workratio":
                            issue.Workratio = ReadAsLong(reader);
                            break;
                        case "project":
                            UnmarshallProject(reader, issue);
                            break;
                        case "resolution":
                            UnmarshallResolution(reader, issue);
                            break;
                        // Created, updated and due dates are kept as the raw strings from the
                        // JSON; no date parsing happens here.
                        case "created":
                            issue.Created = reader.ReadAsString();
                            break;
                        case "priority":
                            UnmarshallPriority(reader, issue);
                            break;
                        // Labels, versions, fix versions, issue links and components expect an
                        // array value; each helper reads up to the closing bracket at the
                        // property's depth.
                        case "labels":
                            UnmarshallLabels(reader, issue);
                            break;
                        case "versions":
                            UnmarshallAffectsVersions(reader, issue);
                            break;
                        case "fixversions":
                            UnmarshallFixVersions(reader, issue);
                            break;
                        case "issuelinks":
                            UnmarshallIssueLinks(reader, issue);
                            break;
                        case "assignee":
                            UnmarshallAssignee(reader, issue);
                            break;
                        case "updated":
                            issue.Updated = reader.ReadAsString();
                            break;
                        case "status":
                            UnmarshallStatus(reader, issue);
                            break;
                        case "components":
                            UnmarshallComponents(reader, issue);
                            break;
                        case "description":
                            // Description has its own catch so that a failure here is reported
                            // with a description-specific message rather than the generic one
                            // raised at the issue level.
                            try
                            {
                                issue.Description = reader.ReadAsString();
                            }
                            catch (JsonReaderException)
                            {
                                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.DescriptionJsonParsingError), issue.Key));
                            }
                            break;
                        case "summary":
                            issue.Summary = reader.ReadAsString();
                            break;
                        case "creator":
                            UnmarshallCreator(reader, issue);
                            break;
                        case "reporter":
                            UnmarshallReporter(reader, issue);
                            break;
                        case "aggregateprogress":
                            UnmarshallAggregateProgress(reader, issue);
                            break;
                        case "duedate":
                            issue.DueDate = reader.ReadAsString();
                            break;
                        case "progress":
                            UnmarshallProgress(reader, issue);
                            break;
                        case "votes":
                            UnmarshallVotes(reader, issue);
                            break;
                        case "watches":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves onto the value and returns null for a JSON null; any other value is converted with
        /// Convert.ToInt64. Example: a number 3600 gives 3600, and a string "3600" is parsed by
        /// Convert to 3600. Non-numeric text makes Convert throw FormatException, which is not a
        /// JsonReaderException, so the callers' catches do not convert it.
        /// </summary>
        private long? ReadAsLong(AlfaJsonReader reader)
        {
            reader.Read();
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            else
            {
                return Convert.ToInt64(reader.Value);
            }
        }

        /// <summary>
        /// Looks up the custom field by its exact property name, keeping the original case, in the
        /// field definitions passed to the constructor. Fields that are not defined there are
        /// skipped whole, so the caller continues with the next property.
        /// </summary>
        private void UnmarshallCustomField(AlfaJsonReader reader, Issue issue)
        {
            // The name is taken in its original case, because the definitions are keyed by the
            // name exactly as it appears in the JSON.
            var customFieldKey = reader.Value.ToString();

            JiraIssueField jiraField = null;
            if (!_customFields.TryGetValue(customFieldKey, out jiraField))
            {
                reader.Skip();
                return;
            }

            try
            {
                // Sprint fields are recognised by their custom type before the declared type is
                // looked at. They produce sprint and issue-sprint records instead of a
                // CustomField.
                if (jiraField.CustomType.Equals("com.pyxis.greenhopper.jira:gh-sprint"))
                {
                    UnmarshallSprintCustomField(reader, issue);
                }
                else
                {
                    // This record is used only by the scalar cases. The array branches add their
                    // own records and leave this one empty, so the check after the switch drops
                    // it.
                    var customField = new CustomField();
                    customField.IssueId = issue.Id;
                    customField.FieldName = jiraField.Name;
                    customField.FieldId = jiraField.Id;

                    switch (jiraField.Type)
                    {
                        case "array":
                            // Each array branch adds one record per element itself, with the same
                            // field id and name on every record.
                            if (jiraField.ArrayItem.Equals("string"))
                            {
                                UnmarshallStringArrayCustomField(reader, issue, jiraField);
                            }
                            else if (jiraField.ArrayItem.Equals("user"))
                            {
                                UnmarshallUserArrayCustomField(reader, issue, jiraField);
                            }
                            else if (jiraField.ArrayItem.Equals("project"))
                            {
                                UnmarshallProjectArrayCustomField(reader, issue, jiraField);
                            }
                            else if (jiraField.ArrayItem.Equals("version"))
                            {
                                UnmarshallVersionArrayCustomField(reader, issue, jiraField);
                            }
                            else if (jiraField.ArrayItem.Equals("group"))
                            {
                                UnmarshallGroupArrayCustomField(reader, issue, jiraField);
                            }
                            else if (jiraField.ArrayItem.Equals("option"))
                            {
                                UnmarshallOptionArrayCustomField(reader, issue, jiraField);
                            }
                            else
                            {
                                // Thrown for an array element type not listed above. As an
                                // IntegrationException it is not caught by the JsonReaderException
                                // handler below, so it propagates out of the whole unmarshalling.
                                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.UnsupportedCustomField), jiraField.ArrayItem));
                            }
                            break;
                        case "string":
                            customField.Type = Constants.SupportedJiraIssueFieldTypeCaptions.String;
                            ReadScalarCustomFieldValue(reader, customField);
                            break;
                        case "number":
                            customField.Type = Constants.SupportedJiraIssueFieldTypeCaptions.Number;
                            ReadScalarCustomFieldValue(reader, customField);
                            break;
                        case "datetime":
                            customField.Type = Constants.SupportedJiraIssueFieldTypeCaptions.Datetime;
                            ReadScalarCustomFieldValue(reader, customField);
                            break;
                        case "date":
                            customField.Type = Constants.SupportedJiraIssueFieldTypeCaptions.Date;
                            ReadScalarCustomFieldValue(reader, customField);
                            break;
                        case "user":
                            customField.Type = Constants.SupportedJiraIssueFieldTypeCaptions.User;
                            // A user is stored both as the value and as the reference name. A null
                            // user gives an empty string for both, and the record is then dropped
                            // by the check after the switch.
                            customField.Value = customField.RefName = UnmarshallUserCustomField(reader, true);
                            break;
                        case "project":
                            customField.Type = Constants.SupportedJiraIssueFieldTypeCaptions.Project;
                            // An empty id comes from a JSON null or from an object without an id.
                            // The break then leaves the record empty, so it is not added.
                            var projectId = UnmarshallProjectCustomField(reader);
                            if (string.IsNullOrEmpty(projectId))
                                break;

                            customField.Value = customField.RefId = projectId;
                            break;
                        case "version":
                            customField.Type = Constants.SupportedJiraIssueFieldTypeCaptions.Version;
                            // checkNullToken is true because the reader is still on the property
                            // name and has to be moved onto the value.
                            var versionId = UnmarshallVersionCustomField(reader, true);
                            if (string.IsNullOrEmpty(versionId))
                                break;

                            customField.Value = customField.RefId = versionId;
                            break;
                        case "group":
                            customField.Type = Constants.SupportedJiraIssueFieldTypeCaptions.Group;
                            customField.Value = customField.RefName = UnmarshallGroupCustomField(reader, true);
                            break;
                        case "option":
                            // The caption depends on the custom type. For example, a select field
                            // gets the Select caption, and any unlisted option type gets the
                            // generic Option caption.
                            customField.Type = GetTypeStringForOptionCustomField(jiraField.CustomType);
                            customField.Value = UnmarshallOptionCustomField(reader, true);
                            break;
                        // Of the "any" fields, only the epic link is read. Every other "any"
                        // field is skipped whole, so the caller continues with the next property.
                        case "any":
                            if (!string.IsNullOrEmpty(jiraField.CustomType) && jiraField.CustomType.Equals("com.pyxis.greenhopper.jira:gh-epic-link"))
                            {
                                customField.Type = "com.pyxis.greenhopper.jira:gh-epic-link";
                                ReadScalarCustomFieldValue(reader, customField);
                            }
                            else
                            {
                                reader.Skip();
                            }
                            break;
                        default:
                            reader.Skip();
                            break;
                    }

                    // Only records with a value, a reference name or a reference id are kept. This
                    // drops nulls, empty strings, values reported as errors and the unused record
                    // of the array branches.
                    if (!string.IsNullOrEmpty(customField.RefName) || !string.IsNullOrEmpty(customField.Value) || !string.IsNullOrEmpty(customField.RefId))
                    {
                        _response.IssueCustomFields.Add(customField);
                    }
                }

            }
            catch (JsonReaderException)
            {
                // jiraField is set whenever this is reached, because a failed lookup returns
                // before the try. The message names the field and the issue key.
                throw new IntegrationException(string.Format(ExtensionsTr.Tr(Constants.Messages.Error.CustomfieldJsonParsingError), jiraField.Name, issue.Key));
            }
        }
        /// <summary>
        /// Expects the reader on the custom field's property name; IsNullToken moves onto the
        /// value, and a null leaves Value unset. Numbers, dates and strings are stored as text, so
        /// 5 becomes "5". Any other value (an object, an array or a boolean) adds one error for the
        /// field and leaves Value unset. Object and array values are read through to their closing
        /// token at arrayDepth, so the caller resumes at the next property.
        /// </summary>
        private void ReadScalarCustomFieldValue(AlfaJsonReader reader, CustomField customField)
        {
            var arrayDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            if (
                reader.TokenType == JsonToken.Float ||
                reader.TokenType == JsonToken.Integer ||
                reader.TokenType == JsonToken.Date ||
                reader.TokenType == JsonToken.String
            )
            {
                customField.Value = reader.Value.ToString();
                return;
            }

            // The error is recorded before the value is consumed. A boolean has no closing token,
            // so nothing more is read for it.
            AddScalarCustomFieldError(customField);
            if (reader.TokenType == JsonToken.StartObject)
            {
                while (reader.Read())
                {
                    if (reader.IsObjectEnd && reader.Depth == arrayDepth)
                        break;
                }
            }
            else if (reader.TokenType == JsonToken.StartArray)
            {
                while (reader.Read())
                {
                    if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                        break;
                }
            }
            return;
        }

        /// <summary>
        /// Keeps at most one message per field id for the whole response, so a field that has a bad
        /// value on many issues is reported once.
        /// </summary>
        private void AddScalarCustomFieldError(CustomField customField) 
        {
            if(!_response.Errors.ContainsKey(customField.FieldId))
            {
                var message = string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ScalarCustomFieldError), customField.FieldName);
                _response.Errors.Add(customField.FieldId, message);
            }
        }

        /// <summary>
        /// Expects the property name; after the null check the reader is on the value. Each string
        /// token read before the closing bracket at the starting depth counts as one sprint. Its
        /// Sprint is stored once per id in Sprints, while an IssueSprint link is added for every
        /// occurrence. So two issues in the same sprint give one Sprint and two links, and a null
        /// value gives neither.
        /// </summary>
        private void UnmarshallSprintCustomField(AlfaJsonReader reader, Issue issue)
        {
            var arrayDepth = reader.Depth;

            if (!IsNullToken(reader))
            {
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.String)
                    {
                        // GetSprint expects the full sprint text; a string with fewer than seven
                        // comma-separated parts makes it throw IndexOutOfRangeException, which the
                        // JsonReaderException catches do not convert.
                        Sprint sprint = GetSprint(reader.Value.ToString());
                        if (!_response.Sprints.ContainsKey(sprint.Id))
                        {
                            _response.Sprints.Add(sprint.Id, sprint);
                        }

                        IssueSprint issueSprint = new IssueSprint() { IssueId = issue.Id, SprintId = sprint.Id, SprintName = sprint.Name };
                        _response.IssueSprints.Add(issueSprint);
                    }

                    if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                        break;

                    continue;
                }
            }
        }
        /// <summary>
        /// Parses one sprint entry given as a single text string rather than as a JSON object. The
        /// string is split on commas and each part is found by its position: part 0 carries the id,
        /// part 2 the state, part 3 the name, parts 4 to 6 the start, end and complete dates. A name
        /// containing commas spans several parts up to the "startDate=" part, which shifts the
        /// date parts by the same count. The
        /// string must have at least seven comma-separated parts, or the indexing throws. Each part
        /// keeps its text after its "key=" prefix is removed.
        /// </summary>
        private Sprint GetSprint(string jiraSprintObject)
        {
            var sprint = new Sprint();
            string[] sprintElements = jiraSprintObject.Split(',');

            // The id starts four characters after the first "[" in part 0. If there is no "[",
            // IndexOf returns -1 and the id starts at index 3.
            var _id = sprintElements[SPRINT_ID_SPLIT].IndexOf("[") + 4;
            var newId = sprintElements[SPRINT_ID_SPLIT].Substring(_id);

            sprint.Id = newId;
            // The search for "startDate=" starts at its normal position 4, so a name without
            // commas finds it there and gives a shift of 0.
            var startDateIndex = Array.FindIndex(sprintElements, SPRINT_STARTDATE_SPLIT, e => e.StartsWith("startDate="));
            // Example: the name "Sprint 1, QA" is split into parts 3 and 4, so "startDate=" is
            // found at 5 and the shift is 1. Parts 3 and 4 are joined back with "," into "Sprint
            // 1, QA", and the dates are read from parts 5, 6 and 7. If "startDate=" is not found
            // at all, the shift stays 0.
            var shift = startDateIndex < 0 ? 0 : startDateIndex - SPRINT_STARTDATE_SPLIT;
            sprint.Name = string.Join(",", sprintElements, SPRINT_NAME_SPLIT, 1 + shift).Replace("name=", "");
            // The state part comes before the name, so it is read at its fixed position without
            // the shift.
            sprint.State = sprintElements[SPRINT_STATE_SPLIT].Replace("state=", "");
            sprint.StartDate = sprintElements[SPRINT_STARTDATE_SPLIT + shift].Replace("startDate=", "");
            sprint.EndDate = sprintElements[SPRINT_ENDDATE_SPLIT + shift].Replace("endDate=", "");
            sprint.CompleteDate = sprintElements[SPRINT_COMPLETEDATE_SPLIT + shift].Replace("completeDate=", "");

            // A date given as the text <null> is stored as an empty string; every other date keeps
            // its raw text.
            if (sprint.StartDate.Equals("<null>"))
            {
                sprint.StartDate = string.Empty;
            }
            if (sprint.EndDate.Equals("<null>"))
            {
                sprint.EndDate = string.Empty;
            }
            if (sprint.CompleteDate.Equals("<null>"))
            {
                sprint.CompleteDate = string.Empty;
            }

            return sprint;
        }
        #region Unmarshall array custom fields

        /// <summary>
        /// Called on the property name. A single string gives one record. An array gives one record
        /// per string element, all with the same field id, and an empty array or a null gives none.
        /// An object value is not accepted: an error is recorded once per field, and the object is
        /// read through to its closing brace at arrayDepth.
        /// </summary>
        private void UnmarshallStringArrayCustomField(AlfaJsonReader reader, Issue issue, JiraIssueField field)
        {
            var arrayDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            if (reader.TokenType == JsonToken.String)
            {
                var customField = new CustomField() { IssueId = issue.Id, FieldName = field.Name, FieldId = field.Id, Type = "String", Value = reader.Value.ToString() };
                _response.IssueCustomFields.Add(customField);
            }
            else if (reader.TokenType == JsonToken.StartArray)
            {
                while (reader.Read())
                {
                    // Elements that are not strings, such as numbers, are passed over without a
                    // record or an error.
                    if (reader.TokenType == JsonToken.String)
                    {
                        var customField = new CustomField() { IssueId = issue.Id, FieldName = field.Name, FieldId = field.Id, Type = "String", Value = reader.Value.ToString() };
                        _response.IssueCustomFields.Add(customField);
                    }

                    if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                        break;

                    continue;
                }
            }
            else if (reader.TokenType == JsonToken.StartObject)
            {
                AddArrayCustomFieldError(field.Id, field.Name);
                while (reader.Read())
                {
                    if (reader.IsObjectEnd && reader.Depth == arrayDepth)
                        break;
                }
            }
        }

        /// <summary>
        /// Like the scalar error, this keeps one message per field id, here using the
        /// array-specific text.
        /// </summary>
        private void AddArrayCustomFieldError(string fieldId, string fieldName)
        {
            if (!_response.Errors.ContainsKey(fieldId))
            {
                var message = string.Format(ExtensionsTr.Tr(Constants.Messages.Error.ArrayCustomFieldError), fieldName);
                _response.Errors.Add(fieldId, message);
            }
        }

        /// <summary>
        /// After the null check the reader is on the array start. Each user element begins at an
        /// object start, so the per-user reader is called with checkNullToken false and does not
        /// read past that start. Each user becomes its own record, with the value equal to the
        /// reference name. Elements that are not objects are ignored.
        /// </summary>
        private void UnmarshallUserArrayCustomField(AlfaJsonReader reader, Issue issue, JiraIssueField field)
        {
            var arrayDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                    break;

                if (reader.IsObjectStart)
                {
                    var customField = new CustomField() { IssueId = issue.Id, FieldName = field.Name, FieldId = field.Id, Type = "User", RefName = UnmarshallUserCustomField(reader, false) };
                    customField.Value = customField.RefName;
                    _response.IssueCustomFields.Add(customField);
                }
            }
        }

        /// <summary>
        /// With checkNullToken true the reader is on a property name and is first moved onto the
        /// value; with false it is already on the object start. Either way, objectDepth matches the
        /// depth of the object's closing brace. "key" and "accountId" are both read into the same
        /// result, so whichever comes later in the object wins: {"key":"k1","accountId":"a1"} gives
        /// "a1". An object with neither gives an empty string.
        /// </summary>
        private string UnmarshallUserCustomField(AlfaJsonReader reader, bool checkNullToken)
        {
            var objectDepth = reader.Depth;

            if (checkNullToken && IsNullToken(reader))
            {
                return string.Empty;
            }

            var fieldValue = string.Empty;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {            
                    var key = reader.Value.ToString().ToLowerInvariant();
                    if (key.Equals("key"))
                    {
                        fieldValue = reader.ReadAsString();
                    }
                    else if (key.Equals("accountid"))
                    {
                        fieldValue = reader.ReadAsString();
                    }
                }
            }
            return fieldValue;
        }

        /// <summary>
        /// Each project element is read from its object start; its id becomes both RefId and Value.
        /// An empty array adds nothing.
        /// </summary>
        private void UnmarshallProjectArrayCustomField(AlfaJsonReader reader, Issue issue, JiraIssueField field)
        {
            var arrayDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                    break;

                if (reader.IsObjectStart)
                {
                    var customField = new CustomField() { IssueId = issue.Id, FieldName = field.Name, FieldId = field.Id, Type = "Project", RefId = UnmarshallProjectCustomField(reader) };
                    customField.Value = customField.RefId;
                    _response.IssueCustomFields.Add(customField);
                }
            }
        }

        /// <summary>
        /// This moves onto the value first unless the reader is already on an object start, as it
        /// is for each element of an array. Because of that, it can be called both for a single
        /// field and for each element of an array.
        /// </summary>
        private string UnmarshallProjectCustomField(AlfaJsonReader reader)
        {
            var objectDepth = reader.Depth;

            if (!reader.IsObjectStart && IsNullToken(reader))
            {
                return string.Empty;
            }

            var fieldValue = string.Empty;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {

                    // Only the project id is kept, as text. Every other property is skipped whole,
                    // so ids inside nested objects are never reached.
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "id":
                            fieldValue = reader.ReadAsString();
                            break;
                        case "avatarurls":
                            reader.Skip();
                            break;
                        case "projectcategory":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }

            return fieldValue;
        }

        /// <summary>
        /// Same pattern as the user array: each version object adds a record whose RefId and Value
        /// are the version id.
        /// </summary>
        private void UnmarshallVersionArrayCustomField(AlfaJsonReader reader, Issue issue, JiraIssueField field)
        {
            var arrayDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                    break;

                if (reader.IsObjectStart)
                {
                    var customField = new CustomField() { IssueId = issue.Id, FieldName = field.Name, FieldId = field.Id, Type = "Version", RefId = UnmarshallVersionCustomField(reader, false) };
                    customField.Value = customField.RefId;
                    _response.IssueCustomFields.Add(customField);
                }
            }
        }

        /// <summary>
        /// Returns the "id" property of a version object as text. A null, or an object without an
        /// id, gives an empty string, which the single-field caller treats as no value.
        /// </summary>
        private string UnmarshallVersionCustomField(AlfaJsonReader reader, bool checkNullToken)
        {
            var objectDepth = reader.Depth;

            if (checkNullToken && IsNullToken(reader))
            {
                return string.Empty;
            }

            var fieldValue = string.Empty;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    if (key.Equals("id"))
                    {
                        fieldValue = reader.ReadAsString();
                    }
                }
            }
            return fieldValue;
        }

        /// <summary>
        /// Same pattern as the user array: each group object adds a record whose RefName and Value
        /// are the group name.
        /// </summary>
        private void UnmarshallGroupArrayCustomField(AlfaJsonReader reader, Issue issue, JiraIssueField field)
        {
            var arrayDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                    break;

                if (reader.IsObjectStart)
                {
                    var customField = new CustomField() { IssueId = issue.Id, FieldName = field.Name, FieldId = field.Id, Type = "Group", RefName = UnmarshallGroupCustomField(reader, false) };
                    customField.Value = customField.RefName;
                    _response.IssueCustomFields.Add(customField);
                }
            }
        }

        /// <summary>
        /// Returns the group's name. Every name read, for single fields and array fields alike, is
        /// also added to the response's GroupNames.
        /// </summary>
        private string UnmarshallGroupCustomField(AlfaJsonReader reader, bool checkNullToken)
        {
            var objectDepth = reader.Depth;

            if (checkNullToken && IsNullToken(reader))
            {
                return string.Empty;
            }

            var fieldValue = string.Empty;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    if (key.Equals("name"))
                    {
                        fieldValue = reader.ReadAsString();
                        _response.GroupNames.Add(fieldValue);
                    }
                }
            }
            return fieldValue;
        }

        /// <summary>
        /// Each option object adds a record whose caption comes from the field's custom type and
        /// whose value is the option's text.
        /// </summary>
        private void UnmarshallOptionArrayCustomField(AlfaJsonReader reader, Issue issue, JiraIssueField field)
        {
            var arrayDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                    break;

                if (reader.IsObjectStart)
                {
                    var customField = new CustomField() { IssueId = issue.Id, FieldName = field.Name, FieldId = field.Id, Type = GetTypeStringForOptionCustomField(field.CustomType), Value = UnmarshallOptionCustomField(reader, false) };
                    _response.IssueCustomFields.Add(customField);
                }
            }
        }

        /// <summary>
        /// Returns the "value" property of an option object, or an empty string for a null or for
        /// an object without it.
        /// </summary>
        private string UnmarshallOptionCustomField(AlfaJsonReader reader, bool checkNullToken)
        {
            var objectDepth = reader.Depth;

            if (checkNullToken && IsNullToken(reader))
            {
                return string.Empty;
            }

            var fieldValue = string.Empty;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    if (key.Equals("value"))
                    {
                        fieldValue = reader.ReadAsString();
                    }
                }
            }
            return fieldValue;
        }

        /// <summary>
        /// Maps the field's custom type to the caption stored on option records. A null or unlisted
        /// type falls through to the default and gets the generic Option caption.
        /// </summary>
        private string GetTypeStringForOptionCustomField(string customFieldType) 
        {
            string result;
            switch (customFieldType)
            {
                case "com.atlassian.jira.plugin.system.customfieldtypes:radiobuttons":
                    result = Constants.SupportedJiraIssueFieldTypeCaptions.RadioButtonGroup;
                    break;
                case "com.atlassian.jira.plugin.system.customfieldtypes:select":
                    result = Constants.SupportedJiraIssueFieldTypeCaptions.Select;
                    break;
                case "com.atlassian.jira.plugin.system.customfieldtypes:multiselect":
                    result = Constants.SupportedJiraIssueFieldTypeCaptions.MultiSelect;
                    break;
                case "com.atlassian.jira.plugin.system.customfieldtypes:multicheckboxes":
                    result = Constants.SupportedJiraIssueFieldTypeCaptions.Checkbox;
                    break;
                default:
                    result = Constants.SupportedJiraIssueFieldTypeCaptions.Option;
                    break;
            }
            return result;
        }
        #endregion Unmarshall array custom fields

        /// <summary>
        /// Called on the issuetype property name. The type id is read as an integer, unlike the
        /// text ids kept for versions and components; every other property is skipped.
        /// </summary>
        private void UnmarshallType(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "id":
                            issue.TypeId = reader.ReadAsInt32();
                            break;
                        case "name":
                            issue.TypeName = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A null parent leaves ParentId unset. The parent's id is read as an integer; every other
        /// property, including its own fields object, is skipped whole.
        /// </summary>
        private void UnmarshallParent(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "id":
                            issue.ParentId = reader.ReadAsInt32();
                            break;
                        case "fields":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads id, key and name only when they sit directly inside the project object, one level
        /// below objectDepth. Everything else, such as the project category, is skipped whole by
        /// the default case.
        /// </summary>
        private void UnmarshallProject(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "id":
                            if (reader.Depth == objectDepth + 1)
                                issue.ProjectId = reader.ReadAsInt32();
                            break;
                        case "key":
                            if (reader.Depth == objectDepth + 1)
                                issue.ProjectKey = reader.ReadAsString();
                            break;
                        case "name":
                            if (reader.Depth == objectDepth + 1)
                                issue.ProjectName = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A null resolution leaves its id and name unset; otherwise the id is read as an integer
        /// and the name as text.
        /// </summary>
        private void UnmarshallResolution(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "id":
                            issue.ResolutionId = reader.ReadAsInt32();
                            break;
                        case "name":
                            issue.ResolutionName = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A null priority leaves its id and name unset; otherwise the id is read as an integer and
        /// the name as text.
        /// </summary>
        private void UnmarshallPriority(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "id":
                            issue.PriorityId = reader.ReadAsInt32();
                            break;
                        case "name":
                            issue.PriorityName = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Joins the string elements with commas. Example: ["a","b"] builds "a,b," and the trailing
        /// comma is then removed, giving "a,b". An empty array leaves Labels as it was, since
        /// nothing is appended.
        /// </summary>
        private void UnmarshallLabels(AlfaJsonReader reader, Issue issue)
        {
            var arrayDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                    break;

                if (reader.TokenType == JsonToken.String)
                {
                    issue.Labels += reader.Value.ToString() + ",";
                }
            }

            if (!string.IsNullOrEmpty(issue.Labels) && issue.Labels.EndsWith(","))
            {
                issue.Labels = issue.Labels.Remove(issue.Labels.Length - 1);
            }
        }

        /// <summary>
        /// Each element becomes an IssueVersion in the affects-versions list. Fix versions use the
        /// same element reader but a separate list.
        /// </summary>
        private void UnmarshallAffectsVersions(AlfaJsonReader reader, Issue issue)
        {
            var arrayDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                    break;

                if (reader.IsObjectStart)
                {
                    var version = UnmarshallIssueVersion(reader, issue);
                    _response.IssueAffectsVersions.Add(version);
                }
            }
        }

        /// <summary>
        /// Called on a version object's start. The record keeps the owning issue's id and the
        /// version's id as text; the version name and other properties are not kept.
        /// </summary>
        private IssueVersion UnmarshallIssueVersion(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;
            var version = new IssueVersion();
            version.IssueId = issue.Id;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                {
                    break;
                }

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    if (key.Equals("id"))
                    {
                        version.ProjectVersionId = reader.ReadAsString();
                    }
                }
            }
            return version;
        }

        private void UnmarshallFixVersions(AlfaJsonReader reader, Issue issue)
        {
            var arrayDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                    break;

                if (reader.IsObjectStart)
                {
                    var version = UnmarshallIssueVersion(reader, issue);
                    _response.IssueFixVersions.Add(version);
                }
            }
        }

        /// <summary>
        /// Each link object becomes one IssueLink through UnmarshallIssueLink; an empty array adds
        /// none.
        /// </summary>
        private void UnmarshallIssueLinks(AlfaJsonReader reader, Issue issue)
        {
            var arrayDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                    break;

                if (reader.IsObjectStart)
                {
                    UnmarshallIssueLink(reader, issue);
                }
            }
        }

        /// <summary>
        /// Called on a link object's start. FromIssueId is the current issue. Name is copied from
        /// the outward or inward phrase when the linked issue is met, so it is set only if "type"
        /// comes earlier in the same object. A link that holds neither side is still added, with
        /// ToIssueId unset.
        /// </summary>
        private void UnmarshallIssueLink(AlfaJsonReader reader, Issue issue)
        {
            var arrayDepth = reader.Depth;
            var issueLink = new IssueLink();
            issueLink.FromIssueId = issue.Id;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == arrayDepth)
                    break;


                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "type":
                            UnmarshallIssueLinkType(reader, issueLink);
                            break;
                        case "outwardissue":
                            issueLink.Name = issueLink.OutwardLinkName;
                            UnmarshallLinkedIssue(reader, issueLink);
                            break;
                        case "inwardissue":
                            issueLink.Name = issueLink.InwardLinkName;
                            UnmarshallLinkedIssue(reader, issueLink);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }

            _response.IssueLinks.Add(issueLink);
        }

        /// <summary>
        /// Stores both the inward and the outward phrase of the link type; UnmarshallIssueLink
        /// later picks one of them as the link's Name.
        /// </summary>
        private void UnmarshallIssueLinkType(AlfaJsonReader reader, IssueLink il)
        {
            var dataDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == dataDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "inward":
                            il.InwardLinkName = reader.ReadAsString();
                            break;
                        case "outward":
                            il.OutwardLinkName = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the linked issue's id, as text. Its fields object and all other properties
        /// are skipped whole.
        /// </summary>
        private void UnmarshallLinkedIssue(AlfaJsonReader reader, IssueLink il)
        {
            var dataDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == dataDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "id":
                            il.ToIssueId = reader.ReadAsString();
                            break;
                        case "fields":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A null assignee leaves all three properties unset. Only the email address, display name
        /// and account id are kept; everything else is skipped.
        /// </summary>
        private void UnmarshallAssignee(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "emailaddress":
                            issue.AssigneeEmail = reader.ReadAsString();
                            break;
                        case "displayname":
                            issue.AssigneeDisplayName = reader.ReadAsString();
                            break;
                        case "accountid":
                            issue.AssigneeAccountId = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads id and name only when they are direct children of the status object. The status
        /// category is handed to AddStatusCategoryDetails, which consumes it up to its closing
        /// brace, so its own id and name never reach this switch.
        /// </summary>
        private void UnmarshallStatus(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "id":
                            if (reader.Depth == objectDepth + 1)
                            {
                                issue.StatusId = reader.ReadAsInt32();
                            }
                            break;
                        case "name":
                            if (reader.Depth == objectDepth + 1)
                                issue.StatusName = reader.ReadAsString();
                            break;
                        case "statuscategory":
                            AddStatusCategoryDetails(reader, issue);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Called on the statusCategory property name. Only the category id is stored, as an
        /// integer; every property inside is walked through but not skipped.
        /// </summary>
        private void AddStatusCategoryDetails(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;
            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    if (key.Equals("id"))
                    {
                        issue.StatusCategoryId = reader.ReadAsInt32();
                    }
                }
            }
        }

        /// <summary>
        /// Each component object becomes one IssueComponent appended to the response; an empty
        /// array adds none.
        /// </summary>
        private void UnmarshallComponents(AlfaJsonReader reader, Issue issue)
        {
            var arrayDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == arrayDepth)
                    break;

                if (reader.IsObjectStart)
                {
                    UnmarshallComponent(reader, issue);
                }
            }
        }

        /// <summary>
        /// Keeps the owning issue's id together with the component's id and name as text.
        /// </summary>
        private void UnmarshallComponent(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;
            var ic = new IssueComponent();
            ic.IssueId = issue.Id;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "id":
                            ic.ProjectComponentId = reader.ReadAsString();
                            break;
                        case "name":
                            ic.ProjectComponentName = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }

            _response.IssueComponents.Add(ic);
        }

        /// <summary>
        /// Same shape as the assignee: a null leaves the creator properties unset, and only the
        /// email address, display name and account id are kept.
        /// </summary>
        private void UnmarshallCreator(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "emailaddress":
                            issue.CreatorEmail = reader.ReadAsString();
                            break;
                        case "displayname":
                            issue.CreatorDisplayName = reader.ReadAsString();
                            break;
                        case "accountid":
                            issue.CreatorAccountId = reader.ReadAsString();
                            break;
                        case "avatarurls":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Same shape as the assignee and creator, filling the reporter properties instead.
        /// </summary>
        private void UnmarshallReporter(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            if (IsNullToken(reader))
            {
                return;
            }

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "emailaddress":
                            issue.ReporterEmail = reader.ReadAsString();
                            break;
                        case "displayname":
                            issue.ReporterDisplayName = reader.ReadAsString();
                            break;
                        case "accountid":
                            issue.ReporterAccountId = reader.ReadAsString();
                            break;
                        case "avatarurls":
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// progress and total are nullable longs read through ReadAsLong; percent is read as a
        /// 32-bit integer. Properties that are absent leave their issue values unchanged.
        /// </summary>
        private void UnmarshallAggregateProgress(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "progress":
                            issue.AggregateProgress = ReadAsLong(reader);
                            break;
                        case "total":
                            issue.TotalAggregateProgress = ReadAsLong(reader);
                            break;
                        case "percent":
                            issue.AggregateProgressPercentage = reader.ReadAsInt32();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Same keys as the aggregate progress, but stored in the issue's non-aggregate progress
        /// properties.
        /// </summary>
        private void UnmarshallProgress(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    switch (key)
                    {
                        case "progress":
                            issue.Progress = ReadAsLong(reader);
                            break;
                        case "total":
                            issue.TotalProgress = ReadAsLong(reader);
                            break;
                        case "percent":
                            issue.ProgressPercentage = reader.ReadAsInt32();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Called on the outer "votes" property of the fields. Inside its object the count sits
        /// under a property with the same name, and that count is what gets stored; other
        /// properties are walked through.
        /// </summary>
        private void UnmarshallVotes(AlfaJsonReader reader, Issue issue)
        {
            var objectDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == objectDepth)
                    break;

                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString().ToLowerInvariant();
                    if (key.Equals("votes"))
                    {
                        issue.Votes = reader.ReadAsInt32();                       
                    }
                }
            }
        }

        /// <summary>
        /// Advances exactly one token before testing. Callers use it both as the null check and as
        /// the step from a property name onto its value; when it returns false, the reader is on
        /// the value's first token, such as an object start. It must not be called when the reader
        /// is already on the value, or it would step past that value.
        /// </summary>
        private bool IsNullToken(AlfaJsonReader reader)
        {
            reader.Read();
            return (reader.TokenType == JsonToken.Null);
        }

    }
}
