/*
 * Turns a saved Command Central environments response file into CCEnvironment objects collected in
 * one response. The public Unmarshall reads the file and walks its JSON tokens through a chain of
 * methods. The top-level loop finds the environment property, UnmarshallEnvironments visits each
 * object in its array, UnmarshallEnvironment fills one CCEnvironment, and AddNodeAliases collects
 * aliases from either a string or an array. Each method records the reader depth on entry and
 * stops at the end token of that same depth, leaving the reader there for its caller to continue.
 */
using System.IO;
using Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.CommandCentralDataImport.Data.Unmarshallers
{
    public class ListOfEnvironmentsJsonUnmarshaller : IJsonUnmarshaller
    {
        /// <summary>
        /// There is one response per unmarshaller instance: each environment parsed is appended to
        /// its Data, and every call returns this same object, so a second call adds to the first
        /// call's results.
        /// </summary>
        private ICommandCentralResponse _response = new CommandCentralResponse();

        public ICommandCentralResponse Unmarshall(string filePath)
        {
            // The whole file is read into memory and passed through CleanInvalidXmlCharsEx before
            // parsing; File.ReadAllText throws if the file is missing.
            var content = File.ReadAllText(filePath).CleanInvalidXmlCharsEx();
            using (var textReader = new StringReader(content))
            using (var reader = new AlfaJsonReader(textReader))
            {
                Unmarshall(reader);
            }

            return _response;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            // Before the first Read the reader is at depth 0, so this loop ends at the root
            // object's closing brace.
            var ownerObjDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == ownerObjDepth)
                {
                    break;
                }

                // Names are lowered with ToLowerInvariant, so "Environment" matches as well as
                // "environment".
                if (!reader.IsProperty ||
                    reader.Value.ToString()
                        .ToLowerInvariant() != "environment")
                {
                    continue;
                }

                UnmarshallEnvironments(reader);
            }
        }

        private void UnmarshallEnvironments(AlfaJsonReader reader)
        {
            // The depth is recorded on the property token, and its array's closing bracket reports
            // the same depth, so brackets closing arrays nested inside an environment do not end
            // this loop.
            var ownerObjDepth = reader.Depth;

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == ownerObjDepth)
                {
                    break;
                }

                if (reader.IsObjectStart)
                {
                    UnmarshallEnvironment(reader);
                }
            }
        }

        private void UnmarshallEnvironment(AlfaJsonReader reader)
        {
            var ownerObjDepth = reader.Depth;
            var environment = new CCEnvironment();

            while (reader.Read())
            {
                if (reader.IsObjectEnd && reader.Depth == ownerObjDepth)
                {
                    break;
                }

                if (!reader.IsProperty)
                {
                    continue;
                }

                // ReadAsString moves the reader onto the value and returns it as text; properties
                // not listed here are passed over.
                switch (reader.Value.ToString().ToLowerInvariant())
                {
                    case "@alias":
                        environment.Alias = reader.ReadAsString();
                        break;
                    case "description":
                        environment.Description = reader.ReadAsString();
                        break;
                    case "name":
                        environment.Name = reader.ReadAsString();
                        break;
                    case "nodealias":
                        AddNodeAliases(reader, environment);
                        break;
                }
            }

            // The environment is added even when no listed property was found, so an empty object
            // still yields an environment with unset fields.
            _response.Data.Add(environment);
        }

        private void AddNodeAliases(AlfaJsonReader reader, CCEnvironment environment)
        {
            var ownerObjDepth = reader.Depth;

            // This moves the reader onto the value. For example, "nodeAlias": "n1" adds n1 and
            // returns, while ["n1", "", "n2"] adds n1 and n2 and drops the empty entry.
            reader.Read();
            if (!reader.IsArrayStart)
            {
                if (reader.TokenType == JsonToken.String)
                {
                    environment.NodeAliases.Add(reader.Value.ToString());
                }

                return;
            }

            while (reader.Read())
            {
                if (reader.IsArrayEnd && reader.Depth == ownerObjDepth)
                {
                    break;
                }

                if (reader.TokenType == JsonToken.String)
                {
                    var nodeAlias = reader.Value.ToString();
                    if (!string.IsNullOrEmpty(nodeAlias))
                    {
                        environment.NodeAliases.Add(nodeAlias);
                    }
                }
            }
        }
    }
}
