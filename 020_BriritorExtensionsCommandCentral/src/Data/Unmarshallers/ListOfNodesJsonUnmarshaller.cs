/*
 * Reads a JSON file into a response whose Data list gets one Node for each object in the "node"
 * array. The public Unmarshall loads the file, wraps the text in a reader and walks it from the
 * top down. The root loop looks for the "node" property, UnmarshallNodes walks that property's
 * array, and UnmarshallNode fills one Node from an object's properties. Each level stops at the
 * closing token that sits at the depth it recorded on entry. Nodes collect in the single response
 * object the instance holds from construction.
 */
using Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Responses;
using Briritor.Extensions.CommandCentralDataImport.Interfaces;
using QuanoLix;
using System.IO;

namespace Briritor.Extensions.CommandCentralDataImport.Data.Unmarshallers
{
    public class ListOfNodesJsonUnmarshaller : IJsonUnmarshaller, IUnmarshaller<string, ICommandCentralResponse>
    {
        /// <summary>
        /// This is created once per instance and never replaced, so each call adds to the same
        /// object and returns it.
        /// </summary>
        private ICommandCentralResponse _response = new CommandCentralResponse();

        /// <summary>
        /// The whole file is read into memory before parsing, and both readers are disposed before
        /// the response is returned.
        /// </summary>
        public ICommandCentralResponse Unmarshall(string filePath)
        {
            using (StringReader stringReader = new StringReader(File.ReadAllText(filePath).CleanInvalidXmlCharsEx()))
            {
                using (AlfaJsonReader reader = new AlfaJsonReader(stringReader))
                {
                    Unmarshall(reader);
                }
            }

            return _response;
        }

        private void Unmarshall(AlfaJsonReader reader)
        {
            // The depth is taken before the first Read. The loop ends at the object end back at
            // this depth, or when Read finds no more tokens.
            int parentObjectDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == parentObjectDepth))
            {
                if (reader.IsProperty)
                {
                    // Names are lowercased with the invariant culture, so "Node" and "NODE" match
                    // as well. Other properties are read past token by token without effect.
                    string currentPropertyValue = reader.Value.ToString().ToLowerInvariant();
                    if (currentPropertyValue == "node")
                    {
                        UnmarshallNodes(reader);
                    }
                }
            }
        }

        private void UnmarshallNodes(AlfaJsonReader reader)
        {
            // The depth recorded at the property name marks where its array value ends. Each
            // object start met before that array end is one node.
            int parentPropertyDepth = reader.Depth;
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == parentPropertyDepth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallNode(reader);
                }
            }
        }

        private void UnmarshallNode(AlfaJsonReader reader)
        {
            // A new Node is made for each object and added once its closing token is reached, even
            // if none of the listed properties was present.
            int objectDepth = reader.Depth;
            Node node = new Node();
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == objectDepth))
            {
                if (reader.IsProperty)
                {
                    // Properties not listed fall through the switch. A repeated key overwrites the
                    // earlier value, and ReadAsString takes the value that follows the name.
                    string currentPropertyValue = reader.Value.ToString().ToLowerInvariant();
                    switch (currentPropertyValue)
                    {
                        case "@alias":
                            node.Alias = reader.ReadAsString();
                            break;
                        case "description":
                            node.Description = reader.ReadAsString();
                            break;
                        case "name":
                            node.Name = reader.ReadAsString();
                            break;
                        case "installdir":
                            node.InstallDir = reader.ReadAsString();
                            break;
                        case "installationtype":
                            node.InstallationType = reader.ReadAsString();
                            break;
                        case "locationid":
                            node.LocationId = reader.ReadAsString();
                            break;
                        case "nodeid":
                            node.NodeId = reader.ReadAsString();
                            break;
                        case "status":
                            node.Status = reader.ReadAsString();
                            break;
                        case "statusdescription":
                            node.StatusDescription = reader.ReadAsString();
                            break;
                        case "url":
                            node.Url = reader.ReadAsString();
                            break;
                        case "version":
                            node.Version = reader.ReadAsString();
                            break;
                    }
                }
            }
            _response.Data.Add(node);
        }
    }
}
