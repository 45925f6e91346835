using System.Collections.Generic;

namespace Briritor.Extensions.Helpers
{
    /// <summary>
    /// A list of ExReport entries.
    /// </summary>
    public class ExReportArray : List<ExReport>
    {
    }
}
