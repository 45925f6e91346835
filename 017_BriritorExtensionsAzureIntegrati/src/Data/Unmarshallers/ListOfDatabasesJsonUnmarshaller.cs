/*
 * Reads a JSON listing of SQL databases from disk into a ListOfDatabasesResponse. The public
 * Unmarshall loads the whole text, passes it through CleanInvalidXmlCharsEx and walks it token by
 * token with an AlfaJsonReader. The root scan finds the value array, and each object in that array
 * becomes a SqlDatabase through UnmarshallDatabase, which hands nested objects and arrays to
 * helpers; each helper fills a child model and attaches it to its parent. Every helper records
 * reader.Depth on entry and reads until the matching end token at that depth, so the reader is
 * left where its caller's loop can go on. Finished databases collect in the thread-static
 * _response, so the private helpers only work inside a call to the public Unmarshall.
 */
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using QuanoLix;
using System;
using System.Globalization;
using System.IO;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    /// <summary>
    /// A singleton. The private constructor makes Instance the only object, and that object holds
    /// no per-call state of its own, so sharing it across threads depends on _response being
    /// thread-static.
    /// </summary>
    public class ListOfDatabasesJsonUnmarshaller : AzureUnmarshaller<ListOfDatabasesResponse>
    {
        /// <summary>
        /// Holds the result of the call in progress. Each public Unmarshall call replaces it; it is
        /// kept per thread, as every caller shares the one instance exposed by Instance.
        /// </summary>
        [ThreadStatic]
        private static ListOfDatabasesResponse _response;

        public static ListOfDatabasesJsonUnmarshaller Instance { get { return _instance; } }
        /// <summary>
        /// Created once, when the type is initialized.
        /// </summary>
        private static readonly ListOfDatabasesJsonUnmarshaller _instance = new ListOfDatabasesJsonUnmarshaller();

        /// <summary>
        /// Private, so that callers can only reach the unmarshaller through Instance.
        /// </summary>
        private ListOfDatabasesJsonUnmarshaller()
        {
        }

        /// <summary>
        /// Returns a new response on each call. A missing or unreadable path throws from
        /// File.ReadAllText before any parsing. If the JSON has no value property, the response
        /// comes back with no databases added.
        /// </summary>
        public override ListOfDatabasesResponse Unmarshall(string filePath)
        {
            // Must come before parsing, because UnmarshallDatabase adds into _response.Databases.
            // Any response left on this thread by an earlier call is dropped here.
            _response = new ListOfDatabasesResponse();
            // The whole text is loaded at once so that it can be cleaned before the reader sees
            // it.
            string json = File.ReadAllText(filePath);
            json = json.CleanInvalidXmlCharsEx();

            // Both readers are disposed whether parsing ends normally or throws. _response is
            // returned only when parsing completes.
            using (StringReader reader = new StringReader(json))
            using (AlfaJsonReader jsonReader = new AlfaJsonReader(reader))
            {
                Unmarshall(jsonReader);
            }

            return _response;
        }

        /// <summary>
        /// Scans the root object. Property names are lower-cased before matching, so Value and
        /// VALUE match as well. Only value is handled. The tokens of other properties, including
        /// any objects nested inside them, are read one by one and passed over.
        /// </summary>
        private void Unmarshall(AlfaJsonReader reader)
        {
            int currentDepth = reader.Depth;
            // Depth is taken before the first Read. The loop goes on while tokens remain and the
            // current token is not an object end at that starting depth. Ends of nested objects
            // sit at other depths and do not stop it.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    // The reader is still on the property name here, so UnmarshallDatabases
                    // records that depth and then reads the array that follows.
                    if (reader.Value!.ToString()!.ToLowerInvariant() == "value")
                    {
                        UnmarshallDatabases(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the array after the value name until the array end at the entry depth. Each object
        /// start is handed to UnmarshallDatabase, which consumes the object through its closing
        /// brace, so this loop never sees that object's properties. Array items that are not
        /// objects are skipped, and an empty array adds nothing.
        /// </summary>
        private void UnmarshallDatabases(AlfaJsonReader reader)
        {
            int currentDepth = reader.Depth;
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != currentDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallDatabase(reader);
                }
            }
        }

        /// <summary>
        /// Builds one SqlDatabase from the object the reader has just entered. Unknown properties
        /// fall to the default case and are passed over. A property that appears twice is assigned
        /// twice, so the later value wins.
        /// </summary>
        private void UnmarshallDatabase(AlfaJsonReader reader)
        {
            int currentDepth = reader.Depth;
            SqlDatabase db = new SqlDatabase();

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value!.ToString()!.ToLowerInvariant())
                    {
                        // ResourceGroup is derived from the id at once by GetResourceGroupFromId,
                        // so it is only set when an id property is present.
                        case "id":
                            db.Id = reader.ReadAsString();
                            db.ResourceGroup = GetResourceGroupFromId(db.Id);
                            break;
                        case "name":
                            db.Name = reader.ReadAsString();
                            break;
                        case "type":
                            db.Type = reader.ReadAsString();
                            break;
                        case "kind":
                            db.Kind = reader.ReadAsString();
                            break;
                        case "collation":
                            db.Collation = reader.ReadAsString();
                            break;
                        // Dates here and below are stored as the strings the reader returns,
                        // without parsing.
                        case "creationdate":
                            db.CreationDate = reader.ReadAsString();
                            break;
                        // Convert.ToInt64 turns a null string into 0. Text that is not a whole
                        // number throws FormatException, which aborts the whole Unmarshall call.
                        case "containmentstate":
                            db.ContainmentState = Convert.ToInt64(reader.ReadAsString());
                            break;
                        case "currentserviceobjectiveid":
                            db.CurrentServiceObjectiveId = reader.ReadAsString();
                            break;
                        case "databaseid":
                            db.DatabaseId = reader.ReadAsString();
                            break;
                        case "earliestrestoredate":
                            db.EarliestRestoreDate = reader.ReadAsString();
                            break;
                        case "createmode":
                            db.CreateMode = reader.ReadAsString();
                            break;
                        case "sourcedatabaseid":
                            db.SourceDatabaseId = reader.ReadAsString();
                            break;
                        case "sourcedatabasedeletiondate":
                            db.SourceDatabaseDeletionDate = reader.ReadAsString();
                            break;
                        case "restorepointintime":
                            db.RestorePointInTime = reader.ReadAsString();
                            break;
                        case "recoveryservicesrecoverypointresourceid":
                            db.RecoveryServicesRecoveryPointResourceId = reader.ReadAsString();
                            break;
                        case "edition":
                            db.Edition = reader.ReadAsString();
                            break;
                        // The size is stored as the text read, with no numeric conversion.
                        case "maxsizebytes":
                            db.MaxSizeBytes = reader.ReadAsString();
                            break;
                        case "requestedserviceobjectiveid":
                            db.RequestedServiceObjectiveId = reader.ReadAsString();
                            break;
                        case "requestedserviceobjectivename":
                            db.RequestedServiceObjectiveName = reader.ReadAsString();
                            break;
                        case "servicelevelobjective":
                            db.ServiceLevelObjective = reader.ReadAsString();
                            break;
                        case "status":
                            db.Status = reader.ReadAsString();
                            break;
                        case "elasticpoolname":
                            db.ElasticPoolName = reader.ReadAsString();
                            break;
                        case "defaultsecondarylocation":
                            db.DefaultSecondaryLocation = reader.ReadAsString();
                            break;
                        // Nested objects go to helpers that read through their closing brace and
                        // assign the result to db. This loop then resumes after that brace.
                        case "servicetieradvisors":
                            UnmarshallServiceTierAdvisors(reader, db);
                            break;
                        case "transparentdataencryption":
                            UnmarshallTransparentDataEncryption(reader, db);
                            break;
                        case "recommendedindex":
                            UnmarshallRecommendedIndex(reader, db);
                            break;
                        case "failovergroupid":
                            db.FailoverGroupId = reader.ReadAsString();
                            break;
                        case "readscale":
                            db.ReadScale = reader.ReadAsString();
                            break;
                        case "samplename":
                            db.SampleName = reader.ReadAsString();
                            break;
                        case "location":
                            db.Location = reader.ReadAsString();
                            break;
                        // Tags copy db.Name and db.ResourceGroup as they stand at this moment.
                        // Those fields are filled only if name and id came earlier in the same
                        // object. For example, with the order id, tags, name, each tag gets the
                        // resource group but not the name.
                        case "tags":
                            UnmarshallTags(reader, db);
                            break;
                        default:
                            break;
                    }
                }
            }

            // Runs once the loop has ended, either at the closing brace or when input runs out. In
            // both cases the object built so far is added.
            _response.Databases.Add(db);
        }

        /// <summary>
        /// Called with the reader on the servicetieradvisors name. Reads the object that follows,
        /// up to its end at that depth, into a new ServiceTierAdvisors and attaches it to db,
        /// replacing any earlier one.
        /// </summary>
        private void UnmarshallServiceTierAdvisors(AlfaJsonReader reader, SqlDatabase db)
        {
            int currentDepth = reader.Depth;
            ServiceTierAdvisors sta = new ServiceTierAdvisors();

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value!.ToString()!.ToLowerInvariant())
                    {
                        case "id":
                            sta.Id = reader.ReadAsString();
                            break;
                        case "name":
                            sta.Name = reader.ReadAsString();
                            break;
                        case "observationperiodstart":
                            sta.ObservationPeriodStart = reader.ReadAsString();
                            break;
                        case "observationperiodend":
                            sta.ObservationPeriodEnd = reader.ReadAsString();
                            break;
                        // Numeric fields are read as strings and parsed with the invariant
                        // culture, so "0.75" becomes 0.75 whatever the machine's locale. A null
                        // value becomes 0, and non-numeric text throws FormatException.
                        case "activetimeratio":
                            sta.ActiveTimeRatio = Convert.ToDouble(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                        case "mindtu":
                            sta.MinDtu = Convert.ToDouble(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                        case "avgdtu":
                            sta.AvgDtu = Convert.ToDouble(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                        case "maxdtu":
                            sta.MaxDtu = Convert.ToDouble(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                        case "maxsizeingb":
                            sta.MaxSizeInGB = Convert.ToDouble(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                        // A nested object, read by its own helper through its closing brace.
                        case "servicelevelobjectiveusagemetrics":
                            UnmarshallServiceLevelObjectiveUsageMetrics(reader, sta);
                            break;
                        case "currentservicelevelobjective":
                            sta.CurrentServiceLevelObjective = reader.ReadAsString();
                            break;
                        case "currentservicelevelobjectiveid":
                            sta.CurrentServiceLevelObjectiveId = reader.ReadAsString();
                            break;
                        case "usagebasedrecommendationservicelevelobjective":
                            sta.UsageBasedRecommendationServiceLevelObjective = reader.ReadAsString();
                            break;
                        case "usagebasedrecommendationservicelevelobjectiveid":
                            sta.UsageBasedRecommendationServiceLevelObjectiveId = reader.ReadAsString();
                            break;
                        case "databasesizebasedrecommendationservicelevelobjective":
                            sta.DatabaseSizeBasedRecommendationServiceLevelObjective = reader.ReadAsString();
                            break;
                        case "databasesizebasedrecommendationservicelevelobjectiveid":
                            sta.DatabaseSizeBasedRecommendationServiceLevelObjectiveId = reader.ReadAsString();
                            break;
                        case "disasterplanbasedrecommendationservicelevelobjective":
                            sta.DisasterPlanBasedRecommendationServiceLevelObjective = reader.ReadAsString();
                            break;
                        case "disasterplanbasedrecommendationservicelevelobjectiveid":
                            sta.DisasterPlanBasedRecommendationServiceLevelObjectiveId = reader.ReadAsString();
                            break;
                        case "overallrecommendationservicelevelobjective":
                            sta.OverallRecommendationServiceLevelObjective = reader.ReadAsString();
                            break;
                        case "overallrecommendationservicelevelobjectiveid":
                            sta.OverallRecommendationServiceLevelObjectiveId = reader.ReadAsString();
                            break;
                        case "confidence":
                            sta.Confidence = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }

            db.ServiceTierAdvisors = sta;
        }

        /// <summary>
        /// Fills one ServiceLevelObjectiveUsageMetrics from the object after the property name and
        /// keeps three of its properties. A later occurrence of the property replaces the earlier
        /// result on sta.
        /// </summary>
        private void UnmarshallServiceLevelObjectiveUsageMetrics(AlfaJsonReader reader, ServiceTierAdvisors sta)
        {
            int currentDepth = reader.Depth;
            ServiceLevelObjectiveUsageMetrics slo = new ServiceLevelObjectiveUsageMetrics();

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value!.ToString()!.ToLowerInvariant())
                    {
                        case "servicelevelobjective":
                            slo.ServiceLevelObjective = reader.ReadAsString();
                            break;
                        case "servicelevelobjectiveid":
                            slo.ServiceLevelObjectiveId = reader.ReadAsString();
                            break;
                        case "inrangetimeratio":
                            slo.InRangeTimeRatio = Convert.ToDouble(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                        default:
                            break;
                    }
                }
            }

            sta.ServiceLevelObjectiveUsageMetrics = slo;
        }

        /// <summary>
        /// Keeps status, name and id from the nested object and assigns a new
        /// TransparentDataEncryption to db, replacing any earlier one.
        /// </summary>
        private void UnmarshallTransparentDataEncryption(AlfaJsonReader reader, SqlDatabase db)
        {
            int currentDepth = reader.Depth;
            TransparentDataEncryption tde = new TransparentDataEncryption();
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value!.ToString()!.ToLowerInvariant())
                    {
                        case "status":
                            tde.Status = reader.ReadAsString();
                            break;
                        case "name":
                            tde.Name = reader.ReadAsString();
                            break;
                        case "id":
                            tde.Id = reader.ReadAsString();
                            break;
                        default:
                            break;
                    }
                }
            }

            db.TransparentDataEncryption = tde;
        }

        /// <summary>
        /// Builds one RecommendedIndex. Column lists and impacts are read by helpers, and the
        /// remaining properties are stored as strings.
        /// </summary>
        private void UnmarshallRecommendedIndex(AlfaJsonReader reader, SqlDatabase db)
        {
            int currentDepth = reader.Depth;
            RecommendedIndex ri = new RecommendedIndex();

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value!.ToString()!.ToLowerInvariant())
                    {
                        case "action":
                            ri.Action = reader.ReadAsString();
                            break;
                        case "state":
                            ri.State = reader.ReadAsString();
                            break;
                        case "created":
                            ri.Created = reader.ReadAsString();
                            break;
                        case "lastmodified":
                            ri.LastModified = reader.ReadAsString();
                            break;
                        case "indextype":
                            ri.IndexType = reader.ReadAsString();
                            break;
                        case "schema":
                            ri.Schema = reader.ReadAsString();
                            break;
                        case "table":
                            ri.Table = reader.ReadAsString();
                            break;
                        // The columns value is an array, so this helper stops at an array end
                        // rather than an object end.
                        case "columns":
                            UnmarshallColumns(reader, ri);
                            break;
                        case "includedcolumns":
                            UnmarshallIncludedColumns(reader, ri);
                            break;
                        case "indexscript":
                            ri.IndexScript = reader.ReadAsString();
                            break;
                        // Both impacts use the same helper. Each call returns a new Impact, so the
                        // estimated and reported values never share an object.
                        case "estimatedimpact":
                            ri.EstimatedImpact = UnmarshallImpact(reader);
                            break;
                        case "reportedimpact":
                            ri.ReportedImpact = UnmarshallImpact(reader);
                            break;
                        default:
                            break;
                    }
                }
            }

            db.RecommendedIndex = ri;
        }

        /// <summary>
        /// Adds a Column for each non-empty string in the array and skips other token types. For
        /// ["a", "", "b"], two columns, a and b, are appended after any already in ri.Columns.
        /// </summary>
        private void UnmarshallColumns(AlfaJsonReader reader, RecommendedIndex ri)
        {
            int currentDepth = reader.Depth;
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != currentDepth))
            {
                // columns are json tokens
                if (reader.TokenType == Newtonsoft.Json.JsonToken.String)
                {
                    string? colValue = reader.Value!.ToString();
                    if (!string.IsNullOrEmpty(colValue))
                    {
                        Column col = new Column { Value = colValue };
                        ri.Columns.Add(col);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rule as UnmarshallColumns, but fills ri.IncludedColumns with
        /// IncludedColumn entries.
        /// </summary>
        private void UnmarshallIncludedColumns(AlfaJsonReader reader, RecommendedIndex ri)
        {
            int currentDepth = reader.Depth;
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != currentDepth))
            {
                // columns are json tokens
                if (reader.TokenType == Newtonsoft.Json.JsonToken.String)
                {
                    string? colValue = reader.Value!.ToString();
                    if (!string.IsNullOrEmpty(colValue))
                    {
                        IncludedColumn col = new IncludedColumn { Value = colValue };
                        ri.IncludedColumns.Add(col);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Impact instead of assigning it, so the caller decides which field receives
        /// it. Both change values are parsed with the invariant culture, and a null becomes 0.
        /// </summary>
        private Impact UnmarshallImpact(AlfaJsonReader reader)
        {
            int currentDepth = reader.Depth;
            Impact imp = new Impact();

            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    switch (reader.Value!.ToString()!.ToLowerInvariant())
                    {
                        case "name":
                            imp.Name = reader.ReadAsString();
                            break;
                        case "unit":
                            imp.Unit = reader.ReadAsString();
                            break;
                        case "changevalueabsolute":
                            imp.ChangeValueAbsolute = Convert.ToDouble(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                        case "changevaluerelative":
                            imp.ChangeValueRelative = Convert.ToDouble(reader.ReadAsString(), CultureInfo.InvariantCulture);
                            break;
                        default:
                            break;
                    }
                }
            }

            return imp;
        }

        /// <summary>
        /// Turns each property of the tags object into a Tag, with the name as Key and the
        /// following value, read as a string, as Value. The resource fields come from db at call
        /// time, and ResourceType is always the fixed text SqlDatabase. Duplicate keys give
        /// duplicate tags, and an empty object adds none.
        /// </summary>
        private void UnmarshallTags(AlfaJsonReader reader, SqlDatabase db)
        {
            int currentDepth = reader.Depth;
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != currentDepth))
            {
                if (reader.IsProperty)
                {
                    string? tagKey = reader.Value!.ToString();
                    Tag tag = new Tag();
                    tag.Key = tagKey;
                    tag.Value = reader.ReadAsString();
                    tag.ResourceName = db.Name;
                    tag.ResourceType = "SqlDatabase";
                    tag.ResourceGroup = db.ResourceGroup;

                    db.Tags.Add(tag);
                }
            }
        }
    }
}
