using System.Collections.Generic;
using Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning;

namespace Briritor.Extensions.AWSDataGetter.Data.Response.MachineLearning
{
    /// <summary>
    /// One page of ML models; NextToken names the next page and is null on the last one.
    /// </summary>
    public class DescribeMLModelsResponse : DataGetterResponse
    {
        public List<MLModel> MLModels { get; set; } = new List<MLModel>();

        public string NextToken { get; set; }
    }
}
