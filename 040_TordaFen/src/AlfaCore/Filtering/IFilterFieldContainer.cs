/*
 * Contract for anything that exposes a list of filter fields.
 */
using System.Collections.Generic;

namespace AlfaCore.Filtering
{
    public interface IFilterFieldContainer
    {
        List<FilterField> Fields {get;}
        
    }
}
