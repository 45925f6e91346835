/*
 * Response carrying a list of MLModel items; the list exists from construction and, with no
 * setter, only its contents can change.
 */
using Briritor.Extensions.AWSDataGetter.Data.Response;
using QuanoLix;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Data.Models.MachineLearning
{
    public class DescribeMLModelsData : DataGetterResponse
    {
        #region Instance collection

        private List<MLModel> _mlModels = new List<MLModel>();

        public List<MLModel> MLModels
        {
            get { return _mlModels; }
        }
        #endregion
    }
}
