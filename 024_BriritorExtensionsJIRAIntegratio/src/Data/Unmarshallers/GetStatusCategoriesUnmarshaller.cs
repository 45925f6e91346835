/*
 * Reads a JSON file of status categories into a GetStatusCategoriesResponse. Unmarshall opens the
 * file, puts a fresh response in the _response field and hands the reader to
 * UnmarshallStatusCategories. That method walks the array and passes each object to
 * UnmarshallStatusCategory, which builds one StatusCategory and appends it to
 * _response.StatusCategories. The helpers write only through the field, so it has to be set before
 * they run.
 */
using Briritor.Extensions.JIRAIntegration.Data.Responses;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using QuanoLix;
using Newtonsoft.Json;
using Briritor.Extensions.JIRAIntegration.Data.Models;

namespace Briritor.Extensions.JIRAIntegration.Data.Unmarshallers
{
    public class GetStatusCategoriesUnmarshaller : IResponseUnmarshaller<GetStatusCategoriesResponse>
    {
        /// <summary>
        /// Holds the response being filled during one Unmarshall call; each call assigns a new
        /// object, so a response already returned is not changed by later calls.
        /// </summary>
        private GetStatusCategoriesResponse _response;

        public GetStatusCategoriesResponse Unmarshall(string filePath)
        {
            this._response = new GetStatusCategoriesResponse();
            using (var file = new System.IO.StreamReader(filePath))
            using (AlfaJsonReader reader = new AlfaJsonReader(file))
            {
                UnmarshallStatusCategories(reader);
            }
            return this._response;
        }

        private void UnmarshallStatusCategories(AlfaJsonReader reader)
        {
            // No token has been read yet, so this is the starting depth; the loop ends at the
            // first array end back at this depth, while objects nested deeper end their own loops.
            int depth = reader.Depth;

            // Iterate array.
            while (reader.Read() && (!reader.IsArrayEnd || reader.Depth != depth))
            {
                if (reader.IsObjectStart)
                {
                    UnmarshallStatusCategory(reader);
                }
            }
        }

        private void UnmarshallStatusCategory(AlfaJsonReader reader)
        {
            int depth = reader.Depth;
            StatusCategory statusCategory = new StatusCategory();

            // Iterate Category Details
            while (reader.Read() && (!reader.IsObjectEnd || reader.Depth != depth))
            {
                if (reader.IsProperty)
                {
                    // Property names are lowercased, so "Key" and "key" match alike; for
                    // {"id":"2","key":"new","name":"To Do","colorName":"x"} the category gets Id
                    // "2", Key "new" and Name "To Do", and colorName is skipped along with its
                    // value.
                    string property = reader.Value.ToString().ToLowerInvariant();
                    switch (property)
                    {
                        case "id":
                            statusCategory.Id = reader.ReadAsString();
                            break;
                        case "key":
                            statusCategory.Key = reader.ReadAsString();
                            break;
                        case "name":
                            statusCategory.Name = reader.ReadAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
            // The category is added once its closing brace is reached, even if none of the three
            // properties appeared, in which case those members stay as the new StatusCategory had
            // them.
            _response.StatusCategories.Add(statusCategory);
        }
    }
}
