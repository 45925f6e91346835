using System;

namespace PrideRen.PresentationDataSet
{
    /// <summary>
    /// A column of an AlfaDataSetImplementation: name, value type, caption and default value
    /// (parameter meaning inferred from the call new AlfaDataSetColumn(colName, typeof(string), "", null)
    /// in AlfaDataWorkbench.CreateOrApplyFilters).
    /// </summary>
    public class AlfaDataSetColumn
    {
        public AlfaDataSetColumn(string name, Type dataType, string caption, object defaultValue)
        {
            Name = name;
            DataType = dataType ?? typeof(object);
            Caption = caption;
            DefaultValue = defaultValue;
        }

        public string Name { get; }

        public Type DataType { get; }

        public string Caption { get; }

        public object DefaultValue { get; }
    }
}
