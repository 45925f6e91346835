/*
 * A keyed group of list rows for grouped generic list display.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class GenericListGroup : AlfaControlModelBase
    {
        public string Key { get; set; }

        public List<GenericListRowModel> Rows { get; set; }

    }
}
