/*
 * Reads issue field metadata from a JSON reader into IssueFieldMeta objects. UnmarshallFieldsMeta
 * walks an object whose property names are field ids, creates an IssueFieldMeta for each one
 * tagged with the caller's FieldMetaType, and hands the reader to UnmarshallFieldMeta to fill it.
 * That method in turn calls UnmarshallSchema and UnmarshallOperations for the nested schema object
 * and operations array. Each method stops on the closing token of the value it was given, so the
 * caller's loop resumes on the next property.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class JiraIssueMetaUnmarshaller
    {
        public List<IssueFieldMeta> UnmarshallFieldsMeta(AlfaJsonReader reader, FieldMetaType metaType)
        {
            // What this method effectively does is unmarshall the individual name for the object
            // and send it to the unmarshall field to process.
            var depth = reader.Depth;
            // Fields come out in the order their properties appear.
            List<IssueFieldMeta> issueFieldsMeta = new List<IssueFieldMeta>();
            // Iterate array.
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    // The name keeps its original case as FieldId, unlike the lowercased names
                    // matched elsewhere; a property "summary" becomes FieldId "summary".
                    string property = reader.Value.ToString();
                    IssueFieldMeta fieldMeta = new IssueFieldMeta();
                    fieldMeta.FieldId = property;
                    fieldMeta.Type = metaType;
                    // This must run before the next loop step: it consumes the whole value object,
                    // so the next Read lands on the following field id rather than inside this
                    // field's attributes.
                    UnmarshallFieldMeta(reader, fieldMeta);
                    issueFieldsMeta.Add(fieldMeta);
                }
            }
            return issueFieldsMeta;
        }

        public void UnmarshallFieldMeta(AlfaJsonReader reader, IssueFieldMeta fieldMeta)
        {
            // Called with the reader on a property name; the value object's closing token is
            // expected at this same depth, which ends the loop.
            var depth = reader.Depth;

            // Iterate Issue Attributes
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "required":
                            // Convert.ToBoolean accepts "true" or "false" in any case and gives
                            // false for a null string; any other text throws a FormatException.
                            fieldMeta.Required = Convert.ToBoolean(reader.ReadAsString());
                            if (!fieldMeta.Required.HasValue)
                                fieldMeta.Required = false;
                            break;
                        case "schema":
                            UnmarshallSchema(reader, fieldMeta);
                            break;
                        case "name":
                            fieldMeta.FieldName = reader.ReadAsString();
                            break;
                        case "operations":
                            UnmarshallOperations(reader, fieldMeta);
                            break;
                        case "allowedvalues":
                            // Allowed values are passed over whole, nested arrays and objects
                            // included, so none of them reach fieldMeta.
                            reader.Skip();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        private void UnmarshallSchema(AlfaJsonReader reader, IssueFieldMeta fieldMeta)
        {
            var depth = reader.Depth;

            //Iterate schema
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "type":
                            // For schema {"type":"array","items":"string","custom":"x"} this sets
                            // JiraType "array", JiraArrayItem "string" and JiraCustomType "x".
                            fieldMeta.JiraType = reader.ReadAsString();
                            break;
                        case "items":
                            fieldMeta.JiraArrayItem = reader.ReadAsString();
                            break;
                        case "custom":
                            fieldMeta.JiraCustomType = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
        }

        private void UnmarshallOperations(AlfaJsonReader reader, IssueFieldMeta fieldMeta)
        {
            // Taken on the "operations" property name; string tokens inside are added to
            // fieldMeta.Operations in order, so ["set","add"] adds "set" then "add", and tokens of
            // other types are ignored.
            var depth = reader.Depth;

            // Iterate Operations
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth))
            {
                if (reader.TokenType == JsonToken.String)
                {
                    fieldMeta.Operations.Add(reader.Value.ToString());
                }
            }
        }
    }
}
