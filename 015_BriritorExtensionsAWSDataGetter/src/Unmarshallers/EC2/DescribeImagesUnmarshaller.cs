/*
 * Builds a DescribeImagesResponse from a parsed response dictionary. Unmarshall finds the
 * "DescribeImagesResponse" root, and GetImages walks its "imagesSet" entry. Each image dictionary
 * goes to an ImageUnmarshaller made with the region held by the EC2Unmarshaller base. The "item"
 * value may hold either an array of image dictionaries or a single dictionary, and both shapes are
 * handled.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using Briritor.Extensions.AWSDataGetter.Data.Response.EC2;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class DescribeImagesUnmarshaller : EC2Unmarshaller, IUnmarshaller<DescribeImagesResponse, IDictionary<string, object>>
    {
        public DescribeImagesUnmarshaller(string region):base(region)
        {
            
        }

        public DescribeImagesResponse Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var response = new DescribeImagesResponse();

            IList<Image> images = new List<Image>();

            object instanceObject;
            // Without the root key, the response comes back with an empty image list.
            if (sourceDictionary.TryGetValue("DescribeImagesResponse", out instanceObject))
            {
                images = GetImages(instanceObject as Dictionary<string, object>);
            }

            response.Images.AddRange(images);

            return response;
        }

        private IList<Image> GetImages(IDictionary<string, object> sourceDictionary)
        {
            IList<Image> images = new List<Image>();

            var imageUnmarshaller = new ImageUnmarshaller(Region);

            object imageSetObject;
            Dictionary<string, object> imageSet = null;
            // A missing "imagesSet", or one that is not a dictionary, gives an empty list.
            if (!sourceDictionary.TryGetValue("imagesSet", out imageSetObject))
                return images;
            imageSet = imageSetObject as Dictionary<string, object>;

            if (imageSet == null)
                return images;

            var singleOrDictionary = imageSet["item"];

            // Several images arrive as an object[], and a single image arrives as a bare
            // dictionary, which takes the else branch. For example, an "item" holding three
            // dictionaries adds three images, while a single dictionary adds one.
            var arrItems = singleOrDictionary as object[];

            if (arrItems != null)
            {
                foreach (var item in arrItems)
                {
                    images.Add(imageUnmarshaller.Unmarshall(item as Dictionary<string, object>));
                }
            }
            else
            {
                var dictionary = imageSet["item"] as Dictionary<string, object>;
                images.Add(imageUnmarshaller.Unmarshall(dictionary));
            }

            return images;

        }
    }
}
