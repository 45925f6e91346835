using System.Collections.Generic;

namespace QuanoLix
{
    /// <summary>
    /// The active areas of a rendered diagram or graphic, in the order they were added (later
    /// areas lie over earlier ones, so hit tests search from the end).
    /// </summary>
    public class AlfaItemActiveAreaArray : List<AlfaItemActiveArea>
    {
        public AlfaItemActiveAreaArray()
        {
        }
    }
}
