#region

using System.Collections.Generic;

#endregion

namespace Briritor.Extensions.AWSDataGetter.Unmarshallers
{
    /// <summary>
    /// Converts a service response into a string-keyed dictionary of values.
    /// </summary>
    public interface IAmazonServiceResponseUnmarshaller
    {
        IDictionary<string, object> Unmarshall();
    }
}
