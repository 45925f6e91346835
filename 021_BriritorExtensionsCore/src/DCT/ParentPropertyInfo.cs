using AlfaCore;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A template column that names an object's parent (or, for a value arc, its head and tail),
    /// with the image data set of the objects it may name.
    /// </summary>
    public class ParentPropertyInfo
    {
        public RuntimeDataCaptureTemplateDetails property { get; set; }

        public RuntimeDataCaptureTemplateDetails parent { get; set; }

        public RuntimeDataCaptureTemplateDetails child { get; set; }

        public AlfaDataSet dsImage { get; set; }
    }
}
