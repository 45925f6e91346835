using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A runtime data capture template created from a template: the runtime template object and
    /// the runtime detail objects created with it.
    /// </summary>
    public class RDCTReference
    {
        public AlfaReference RDCT { get; set; } = new AlfaReference();

        public AlfaRefArray RDCTD { get; set; } = new AlfaRefArray();
    }
}
