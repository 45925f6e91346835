/*
 * Declares an empty FilterManager class and the field-list interface that Filter and FilterField
 * implement.
 */
using System.Collections.Generic;

namespace AlfaCore.Filtering
{
    public class FilterManager
    {
    }

    public interface IFilterFieldContainer
    {
        List<FilterField> Fields { get; }
    }
}
