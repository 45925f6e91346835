/*
 * Pairs a filter name with its list of values. The parameterless constructor starts with an empty
 * list. The other constructor keeps the caller's own list, so later changes to that list show
 * through Values, and a null list makes Values null.
 */
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.AWS.Data
{
    public class Filter
    {
        private String _name;
        private List<String> _values = new List<String>();

        public Filter() { }

        public Filter(String name, List<String> values)
        {
            _name = name;
            _values = values;
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public List<String> Values
        {
            get { return _values; }
        }
    }
}
