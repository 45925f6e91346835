/*
 * Works out a bucket's region name from a parsed location reply dictionary, falling back to the
 * endpoint in an Error reply; when neither key exists, the location stays an empty string.
 */
using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.S3;
using Briritor.Extensions.AWSDataGetter.Data.Response.S3;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.S3;

public class GetBucketLocationUnmarshaller : IUnmarshaller<GetBucketLocationResponse, IDictionary<string, object>>
{
    public GetBucketLocationResponse Unmarshall(IDictionary<string, object> sourceDictionary)
    {
        var location = string.Empty;
        var response = new GetBucketLocationResponse();

        if (sourceDictionary.TryGetValue("LocationConstraint", out var locationConstraint))
        {
            // A LocationConstraint without #text maps to us-east-1, and the text EU maps to
            // eu-west-1; any other text is used as it is.
            if ((locationConstraint as Dictionary<string, object>).TryGetValue("#text", out var locationText))
            {
                if (locationText.ToString().Equals("EU"))
                    location = "eu-west-1";
                else
                    location = locationText as string;
            }
            else
                location = "us-east-1";
        }
        else if (sourceDictionary.TryGetValue("Error", out var error))
        {
            var endpoint = (error as Dictionary<string, object>)["Endpoint"] as string;
            location = GetLocationFromEndpoint(endpoint);
        }

        response.Location = location;
        return response;
    }

    /// <summary>
    /// Takes the second dot-separated part and drops its first three characters: for
    /// "bucket.s3-region1.host" that is "s3-region1", then "region1". An endpoint with no dot
    /// throws IndexOutOfRangeException.
    /// </summary>
    private string GetLocationFromEndpoint(string endpoint)
    {
        var s = endpoint.Split('.')[1];
        return s.Substring(3);
    }
}
