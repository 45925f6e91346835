namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// One detail (class ALFA_RUNTIME_DCT_DETAILS) of a runtime data capture template.
    /// </summary>
    public class RuntimeDataCaptureTemplateDetails : DataCaptureTemplateDetails
    {
        /// <summary>The reference string of the runtime template the detail belongs to.</summary>
        public string RuntimeDataCaptureTemplate { get; set; }
    }
}
