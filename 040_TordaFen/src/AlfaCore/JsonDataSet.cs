/*
 * Plain containers for a data set in JSON form: column names, and rows keyed by name, each with an
 * ID and typed values.
 */
using System.Collections.Generic;

using QuanoLix;

namespace AlfaCore {
    public class JsonDataSet {

        public List<string> Columns = new List<string>();
        public List<JsonDataSetRow> Rows = new List<JsonDataSetRow>();

    }

    public class JsonDataSetRow : Dictionary<string, JsonDataSetVaiue> {
        public string ID = "";
    }

    public class JsonDataSetVaiue {
        public string Name = "";
        public AlfaValueType Type;
        public object Value = "";
    }
}
