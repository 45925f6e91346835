using System.Collections.Generic;

namespace PrideRen
{
    /// <summary>
    /// The selected items of a presentation object, in selection order.
    /// </summary>
    public partial class POSelectionArray : List<POSelection>
    {
    }
}
