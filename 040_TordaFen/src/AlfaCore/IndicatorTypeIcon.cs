using QuanoLix;

namespace AlfaCore {
    /// <summary>
    /// Bounds default open, so an unset limit does not restrict the range.
    /// </summary>
    public class IndicatorTypeIcon {
        public string caption = ""; //"Low efficient building","Efficient building", "High efficient building" 
        public string picture = "";
        public double minVal = double.MinValue;
        public double maxVal = double.MaxValue;

        public IndicatorTypeIcon() {
        }
    }
}
