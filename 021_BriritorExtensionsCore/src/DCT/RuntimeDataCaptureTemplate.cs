using System.Collections.Generic;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The runtime copy (class ALFA_RUNTIME_DCT) of a data capture template that an export or an
    /// import works with, and its runtime details.
    /// </summary>
    public class RuntimeDataCaptureTemplate : DataCaptureTemplate
    {
        /// <summary>The reference string of the template it was made from.</summary>
        public string DataCaptureTemplate { get; set; }

        /// <summary>The details (ALFA_RUNTIME_DCT_DETAILS) of the runtime template.</summary>
        public List<RuntimeDataCaptureTemplateDetails> RuntimeDataCaptureTemplateDetails { get; set; } = new List<RuntimeDataCaptureTemplateDetails>();
    }
}
