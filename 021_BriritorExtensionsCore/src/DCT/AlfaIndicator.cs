namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// An indicator of an object as the data capture reads it: its value and semantic value, the
    /// indicator and evaluation types (references as text, with their names), the object and the
    /// indicator's own reference, all as text.
    /// </summary>
    public class AlfaIndicator
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string SemanticValue { get; set; }

        public string IndicatorType { get; set; }

        public string EvaluationType { get; set; }

        public string EvaluationTypeName { get; set; }

        public string Object { get; set; }

        public string RefStr { get; set; }
    }
}
