/*
 * One filter field with name, caption, value and property. It can hold child fields, reachable
 * only through IFilterFieldContainer, so fields can form a tree.
 */
using System.Collections.Generic;

namespace AlfaCore.Filtering;

public class FilterField : IFilterFieldContainer
{
    readonly List<FilterField> _fields = [];

    public string Name { get; set; } = string.Empty;
    public string Caption { get; set; } = string.Empty;

    public AlfaValue Value { get; set; }
    public AlfaProperty Property { get; set; }
    List<FilterField> IFilterFieldContainer.Fields => _fields;
}
