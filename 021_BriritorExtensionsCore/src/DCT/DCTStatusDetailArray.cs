using System.Collections.Generic;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The details of a run's status.
    /// </summary>
    public class DCTStatusDetailArray : List<DCTStatusDetails>
    {
    }
}
