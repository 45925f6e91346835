/*
 * Turns a JSON listing of resource groups into a ListOfResourceGroupsResponse with its groups,
 * their tags and the next-page link. The public Unmarshall reads the whole file, passes it through
 * StringExtensions.CleanInvalidXmlCharsEx and walks it with an AlfaJsonReader. Each private method
 * records the reader's depth on entry and reads until the matching object or array end at that
 * depth. The path runs through the "value" array into each group object, then into its tags.
 * Results accumulate in the per-thread _response, which the public method replaces before parsing
 * and returns afterwards.
 */
using System.IO;
using Briritor.Extensions.AzureIntegration.Data.Models;
using Briritor.Extensions.AzureIntegration.Data.Responses;
using QuanoLix;
using Newtonsoft.Json;

namespace Briritor.Extensions.AzureIntegration.Data.Unmarshallers
{
    /// <summary>
    /// Response Unmarshaller for  ListOfResourceGroups operation.
    /// </summary>
    public class ListOfResourceGroupsJsonUnmarshaller : AzureUnmarshaller<ListOfResourceGroupsResponse>
    {
        /// <summary>
        /// One shared instance serves every caller; the response field is kept per thread, so
        /// concurrent calls on it do not overlap.
        /// </summary>
        private static readonly ListOfResourceGroupsJsonUnmarshaller _instance = new();

        [System.ThreadStatic]
        private static ListOfResourceGroupsResponse _response;

        private ListOfResourceGroupsJsonUnmarshaller() { }

        /// <summary>
        /// Returns instance.
        /// </summary>
        public static ListOfResourceGroupsJsonUnmarshaller Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Unmarshaller operation.
        /// </summary>
        public override ListOfResourceGroupsResponse Unmarshall(string filePath)
        {
            // Replaced before parsing because the helpers add groups to _response instead of
            // returning them.
            _response = new ListOfResourceGroupsResponse();
            using (var stringReader = new StringReader(StringExtensions.CleanInvalidXmlCharsEx(File.ReadAllText(filePath))))
            using (var reader = new AlfaJsonReader(stringReader))
                Unmarshall(reader);
            return _response;
        }

        /// <summary>
        /// Unmarshall operation.
        /// </summary>
        private void Unmarshall(AlfaJsonReader reader)
        {
            var originalDepth = reader.Depth;
            // Ends at the outer object's closing brace at the starting depth, or when input runs
            // out. Property names are lowercased, so "nextLink" and "nextlink" both match.
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty)
                {
                    var element = reader.Value.ToString().ToLowerInvariant();
                    switch (element)
                    {
                        case "value":
                            UnmarshallResourceGroups(reader);
                            break;
                        case "nextlink":
                            // ReadAsString moves the reader onto the property's value and returns
                            // it as a string.
                            _response.NextPageLink = reader.ReadAsString();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Unmarshall response.
        /// </summary>
        private void UnmarshallResourceGroups(AlfaJsonReader reader)
        {
            // Depth is taken while the reader is on the "value" property name. Arrays inside a
            // group never reach this loop, because UnmarshallResourceGroup reads each group object
            // through its own closing brace.
            var originalDepth = reader.Depth;
            while (reader.Read() && !(reader.IsArrayEnd && reader.Depth == originalDepth))
            {
                if (reader.IsObjectStart)
                    UnmarshallResourceGroup(reader);
            }
        }

        /// <summary>
        /// Unmarshall response.
        /// </summary>
        private void UnmarshallResourceGroup(AlfaJsonReader reader)
        {
            var originalDepth = reader.Depth;
            var resourceGroup = new ResourceGroup();
            // Every property inside the group reaches the switch, at any depth. A field such as
            // provisioningState is therefore picked up even inside a nested object, and a later
            // property with the same name overwrites an earlier one.
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty)
                {
                    var element = reader.Value.ToString().ToLowerInvariant();
                    switch (element)
                    {
                        case "name":
                            resourceGroup.Name = reader.ReadAsString();
                            break;
                        case "id":
                            resourceGroup.Id = reader.ReadAsString();
                            break;
                        case "provisioningstate":
                            resourceGroup.ProvisioningState = reader.ReadAsString();
                            break;
                        case "location":
                            resourceGroup.Location = reader.ReadAsString();
                            break;
                        case "managedby":
                            resourceGroup.ManagedBy = reader.ReadAsString();
                            break;
                        case "tags":
                            UnmarshallTags(reader, resourceGroup);
                            break;
                    }
                }
            }
            // Added once the loop ends, whether it stopped at the group's closing brace or at the
            // end of input.
            _response.ResourceGroups.Add(resourceGroup);
        }

        /// <summary>
        /// Each property of the tags object becomes one Tag keyed by its original-case name.
        /// ResourceName copies the group's Name as read so far, so it is filled only when "name"
        /// comes before "tags" in the group object.
        /// </summary>
        private void UnmarshallTags(AlfaJsonReader reader, ResourceGroup vn)
        {
            var originalDepth = reader.Depth;
            while (reader.Read() && !(reader.IsObjectEnd && reader.Depth == originalDepth))
            {
                if (reader.IsProperty)
                {
                    var key = reader.Value.ToString();
                    var tag = new Tag();
                    tag.Key = key;
                    tag.Value = reader.ReadAsString();
                    tag.ResourceName = vn.Name;
                    tag.ResourceType = "ResourceGroup";
                    vn.Tags.Add(tag);
                }
            }
        }
    }
}
