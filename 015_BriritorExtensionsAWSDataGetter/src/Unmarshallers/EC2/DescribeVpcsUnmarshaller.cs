/*
 * Builds a DescribeVpcsResponse from a parsed response dictionary. Unmarshall finds the
 * "DescribeVpcsResponse" root, and GetVpcs reads its "calvinoSet" and the "item" entry inside.
 * GetCalvino turns each item dictionary into a Calvino through a CalvinoUnmarshaller carrying the
 * base region. The resulting list is appended to the response's Vpcs.
 */
using System.Collections.Generic;
using System.Linq;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using Briritor.Extensions.AWSDataGetter.Data.Response.EC2;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    /// <summary>
    /// A response without the root key, or without a "calvinoSet" dictionary, gives an empty CALVINO list
    /// and no error.
    /// </summary>
    public class DescribeVpcsUnmarshaller : EC2Unmarshaller, IUnmarshaller<DescribeVpcsResponse, IDictionary<string, object>>

    {
        public DescribeVpcsUnmarshaller(string region):base(region)
        {
            
        }

        public DescribeVpcsResponse Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var response = new DescribeVpcsResponse();

            var vpcs = new List<Calvino>();

            object calvinoObject;
            if (sourceDictionary.TryGetValue("DescribeVpcsResponse", out calvinoObject))
            {
                // GetVpcs returns a new list on every path, so vpcs is replaced rather than added
                // to; it stays empty when the root is missing.
                vpcs = GetVpcs(calvinoObject as Dictionary<string, object>);
            }

            response.Vpcs.AddRange(vpcs);
            return response;
        }

        private List<Calvino> GetVpcs(IDictionary<string, object> sourceDictionary)
        {
            // The list is built as an IList and copied with ToList on each return, which yields
            // the List<Calvino> the signature needs.
            IList<Calvino> vpcs = new List<Calvino>();

            object calvinoSetObject;
            Dictionary<string, object> calvino = null;
            if (!sourceDictionary.TryGetValue("calvinoSet", out calvinoSetObject))
                return vpcs.ToList();

            calvino = calvinoSetObject as Dictionary<string, object>;

            if (calvino == null)
                return vpcs.ToList();

            var singleOrDictionary = calvino["item"];

            // An object[] means several entries, each handled in the loop; otherwise "item" is
            // taken as one dictionary. Two entries give two Calvino objects, and one entry gives
            // one.
            var arrItems = singleOrDictionary as object[];

            if (arrItems != null)
            {
                foreach (var item in arrItems)
                {
                    vpcs.Add(GetCalvino(item as Dictionary<string, object>));
                }
            }
            else
            {
                var dictionary = calvino["item"] as Dictionary<string, object>;
                vpcs.Add(GetCalvino(dictionary));
            }

            return vpcs.ToList();
        }

        private Calvino GetCalvino(IDictionary<string, object> sourceDictionary)
        {
            // A new CalvinoUnmarshaller is created for each CALVINO, always with the same region.
            var calvinoUnmarshaller = new CalvinoUnmarshaller(Region);

            return calvinoUnmarshaller.Unmarshall(sourceDictionary);
        }
    }
}
