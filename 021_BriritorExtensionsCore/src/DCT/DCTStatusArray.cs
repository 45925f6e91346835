using System.Collections.Generic;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A list of status objects of data capture template runs.
    /// </summary>
    public class DCTStatusArray : List<DCTStatus>
    {
    }
}
