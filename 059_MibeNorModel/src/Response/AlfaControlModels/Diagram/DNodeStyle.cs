/*
 * Style values for a diagram node shape. Default builds a new instance on every read, so a caller
 * can change the returned object without affecting later reads. It sets Shadow off, BoxForm 0,
 * RoundSize 3.0, DoubleBorderSize 1.0, ArrowLen 0.0 and EdgeDir 1.
 */
namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    public class DNodeStyle
    {
        public bool? Shadow { get; set; }
        public int? BoxForm { get; set; }
        public double? RoundSize { get; set; }
        public double? DoubleBorderSize { get; set; }
        public double? ArrowLen { get; set; }
        public int? EdgeDir { get; set; }

        public static DNodeStyle Default { get {
            return new DNodeStyle {
                Shadow = false,
                BoxForm = 0,
                RoundSize = 3.0,
                DoubleBorderSize = 1.0,
                ArrowLen = 0.0,
                EdgeDir = 1
            };
        } }
    }
}
