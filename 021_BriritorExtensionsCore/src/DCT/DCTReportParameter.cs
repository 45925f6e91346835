using AlfaCore;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// One parameter value of the filter report of a data capture template, with the caption and
    /// hint of the report's control of the same name.
    /// </summary>
    public class DCTReportParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public AttributeType Type { get; set; }
        public string Caption { get; set; }
        public string Hint { get; set; }
    }
}
