/*
 * Top-level filter whose field list is reachable only through IFilterFieldContainer.
 */
using System.Collections.Generic;

namespace AlfaCore.Filtering;

public class Filter : IFilterFieldContainer
{
    readonly List<FilterField> _fields = [];

    List<FilterField> IFilterFieldContainer.Fields => _fields;
}
