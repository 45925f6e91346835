/*
 * Reads a JSON file whose root is an array of project categories and fills
 * GetProjectCategoriesResponse.ProjectCategories with one ProjectCategory per object. Each
 * category keeps its id, name and description, and any other property is skipped. No wrapper
 * object is expected, and no first token is checked: the file-level call goes straight to the
 * array loop.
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
    public class GetProjectCategoriesUnmarshaller : IResponseUnmarshaller<GetProjectCategoriesResponse>, IUnmarshaller<string, GetProjectCategoriesResponse>
    {
        private GetProjectCategoriesResponse _response;

        public GetProjectCategoriesResponse Unmarshall(string filePath)
        {
            _response = new GetProjectCategoriesResponse();

            using (StreamReader streamReader = new StreamReader(filePath))
            using (AlfaJsonReader alfaJsonReader = new AlfaJsonReader(streamReader))
                UnmarshallProjectCategories(alfaJsonReader);

            return _response;
        }

        void UnmarshallProjectCategories(AlfaJsonReader reader)
        {
            // Depth is recorded before the first Read, and the loop stops at an array end
            // reporting this depth or when input runs out.
            int initialDepth = reader.Depth;

            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != initialDepth))
            {
                // Each object start inside the array begins one category.
                if (reader.IsObjectStart)
                {
                    UnmarshallProjectCategory(reader);
                }
            }
        }

        void UnmarshallProjectCategory(AlfaJsonReader reader)
        {
            int initialDepth = reader.Depth;

            var projectCategory = new ProjectCategory();
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != initialDepth))
            {
                if (reader.IsProperty)
                {
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "id":
                            projectCategory.Id = reader.ReadAsString();
                            continue;

                        case "description":
                            projectCategory.Description = reader.ReadAsString();
                            continue;

                        case "name":
                            projectCategory.Name = reader.ReadAsString();
                            continue;

                        default:
                            // Skip consumes an unknown value whole, including nested objects or
                            // arrays, so their keys cannot match id, name or description.
                            reader.Skip();
                            continue;
                    }
                }
            }
            // The category is appended after its closing token, even if some of the three
            // properties were absent.
            _response.ProjectCategories.Add(projectCategory);
        }
    }
}
