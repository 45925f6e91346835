/*
 * Response part naming a content area by ID and listing the item button IDs to fetch from it.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response.ContentArea
{
    public class ContentAreaFetchItemsRequestModel : ResponseModelPart
    {
        public string ContentAreaID { get; set; }
        public IList<string> ItemButtonIDsToFetch { get; set;}
    }
}
