namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    /// <summary>
    /// Position of a label along a connection. Every value is nullable, so the client fills in any
    /// that are missing.
    /// </summary>
    public class DLabelConnnectionInfo
    {
        /// <summary>
        /// angle of attribute on relative circle. 0 &lt; 360
        /// </summary>
        public double? ReAngle { get; set; }

        public double? Angle { get; set; }

        public double? Ratio { get; set; }

        public double? Distance { get; set; }

        /// <summary>
        /// Paired with FromStart to choose which end positions are measured from.
        /// </summary>
        public int? OwnerPosition { get; set; }

        public bool? FromStart { get; set; }
    }
}
