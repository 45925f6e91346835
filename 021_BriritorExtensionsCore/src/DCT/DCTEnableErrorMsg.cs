using System.Collections.Generic;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The result of checking a template against the current meta-model (ValidateDCTEnable): the
    /// error, and the template columns (names and details) whose property is no longer enabled for
    /// data capture, so that they can be removed from the template.
    /// </summary>
    public class DCTEnableErrorMsg : ErrorMsg
    {
        public List<string> Columns { get; set; } = new List<string>();

        public List<DataCaptureTemplateDetails> DCTDetails { get; set; } = new List<DataCaptureTemplateDetails>();
    }
}
