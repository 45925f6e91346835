using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// One detail of a run's status: an operation (create, update, delete...) and the objects it
    /// touched.
    /// </summary>
    public class DCTStatusDetails
    {
        public AlfaReference Reference { get; set; }

        /// <summary>The status object the detail belongs to.</summary>
        public AlfaReference DCTStatusReference { get; set; }

        public string Operation { get; set; }

        public AlfaRefArray Objects { get; set; } = new AlfaRefArray();
    }
}
