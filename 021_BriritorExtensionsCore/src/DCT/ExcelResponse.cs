using Briritor.Extensions.Helpers;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The result of creating or importing a data capture sheet: the file's path, whether it runs
    /// asynchronously, the runtime template created for it and the error, if any.
    /// </summary>
    public class ExcelResponse
    {
        public string path { get; set; }

        public bool Async { get; set; }

        public AlfaReference RDCT { get; set; } = new AlfaReference();

        public ErrorMsg ErrorMsg { get; set; }
    }
}
