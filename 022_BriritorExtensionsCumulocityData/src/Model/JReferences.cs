using System.Collections.Generic;

namespace Briritor.Extensions.CumulocityDataGetter.Model
{
    /// <summary>
    /// A reference collection of the inventory API (JSON): {"references":[{"managedObject":{...}}]}.
    /// </summary>
    public class JReferences
    {
        public List<JReference> references { get; set; }
    }
}
