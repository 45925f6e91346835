using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// One cell of a spreadsheet row: the column it was read from (index and caption), its text,
    /// the reference it stands for where it names an object, and the template detail (property
    /// name and type) of the column.
    /// </summary>
    public class ExcelDataRowValue
    {
        public int ColIndex { get; set; } = -1;
        public string ColumnName { get; set; }
        public string ColumnValue { get; set; }
        public AlfaReference REFSTR { get; set; }
        public string PropertyName { get; set; }
        public SupportedPropertyType PropertyType { get; set; }
    }
}
