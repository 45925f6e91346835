/*
 * Turns one product code entry into a ProductCode; EC2Unmarshaller.GetProductCodes calls it for
 * each item of a productCodes list.
 */
using Briritor.Extensions.AWSDataGetter.Data.Models.EC2;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers.EC2
{
    public class ProductCodeUnmarshaller : IUnmarshaller<ProductCode, IDictionary<string, object>>
    {
        public ProductCode Unmarshall(IDictionary<string, object> sourceDictionary)
        {
            var result = new ProductCode();
            var dictionary = new SafeSearchDictionary<string, object>(sourceDictionary);
            
            // A null source returns null.
            if (sourceDictionary == null)
            {
                return default(ProductCode);
            }
            // The code is read from the productCode key, not from a key named code.
            result.Code =  (dictionary["productCode"] as string);
            result.Type = (dictionary["type"] as string);
            return result;
        }
    }
}
